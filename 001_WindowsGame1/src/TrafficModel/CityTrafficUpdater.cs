/*
 * Advances a city's traffic by one step in a fixed order: every lane segment first gathers its
 * relevant vehicles in parallel, then each road segment's traffic is updated in parallel through a
 * RouterTrafficUpdater, then portals generate and finalize vehicles, and last the deferred
 * per-vehicle actions gathered during the segment pass are processed one by one. Parallel passes
 * share a pool of road segments that worker loops drain through getNext. Drawing reuses the same
 * worker pattern, and signal controllers are advanced separately against the city's WorldTime.
 */
using WindowsGame1.CityXaml_1_0_7;
using System.Collections.Generic;
using WindowsGame1.Stats;
using System.Linq;

namespace WindowsGame1.TrafficModel {
	public class CityTrafficUpdater {
		public CityTrafficUpdater(City city) {
			this.city = city;
			routerUpdater = new RouterTrafficUpdater(city);
		}
		private City city { get; }
		private RouterTrafficUpdater routerUpdater { get; }

		public void UpdateTraffic(Performance perf) {
			// Keyed by vehicle, so each vehicle holds at most one deferred action; the segment
			// workers fill it and it is processed only after every segment and portal has been
			// updated.
			var afterUpdateTrafficActions = new Dictionary<Vehicle, IAfterUpdateTrafficAction>();
			calcNearbyVehicles(perf);
			updateSegTraffic(perf, afterUpdateTrafficActions);
			perf?.RecordStopwatchEvent(Performance.TimedFunction.Update_GenerateAndFinalizeVehicles, Performance.FunctionStartOrEnd.Start);
			// Portals run after the segment pass and before the deferred actions.
			foreach(var portal in city.Portals) {
				portal.GenerateTraffic();
				portal.FinalizeTraffic();
			}
			perf?.RecordStopwatchEvent(Performance.TimedFunction.Update_GenerateAndFinalizeVehicles, Performance.FunctionStartOrEnd.End);
			perf?.RecordStopwatchEvent(Performance.TimedFunction.Update_ProcessAfterActions, Performance.FunctionStartOrEnd.Start);
			foreach(var kvp in afterUpdateTrafficActions) {
				kvp.Value.Process();
			}
			perf?.RecordStopwatchEvent(Performance.TimedFunction.Update_ProcessAfterActions, Performance.FunctionStartOrEnd.End);
		}



		/// <summary>
		/// Intersections with no controller are skipped.
		/// </summary>
		public void UpdateTrafficControllers(bool running, Performance perf) {
			foreach(var intxn in city.Intersections) {
				intxn.Controller?.UpdateTrafficSignals(city.WorldTime, running);
			}
		}

		private void calcNearbyVehicles(Performance perf) {
			new ParallelRunner<RoadSeg> {
				// Each worker keeps pulling segments until getNext returns null, so workers split
				// the segments among themselves rather than taking fixed shares.
				Worker = (input_, getNext) => {
					while(true) {
						var rs = getNext();
						if(rs == null) break;
						foreach(var ls in rs.LaneSegments) {
							ls.CalcRelevantVehicles_Unordered();
						}
					}
					return new ParallelRunner<RoadSeg>.Result();
				}
			}.RunWorkers(city.GetAllDrawableRoadSegs(), perf, Performance.TimedFunction.Update_CalculateNearbyVehicles, null);
		}

		private void updateSegTraffic(Performance perf, Dictionary<Vehicle, IAfterUpdateTrafficAction> afterUpdateTrafficActions) {
			// Segments are handed out busiest first, by descending vehicle count; drawing uses the
			// same order.
			new ParallelRunner<RoadSeg> {
				Worker = (input_, getNext) => {
					while(true) {
						var rs = getNext();
						if(rs == null) break;
						routerUpdater.UpdateRoadSegTraffic(rs, afterUpdateTrafficActions);
					}
					return new ParallelRunner<RoadSeg>.Result();
				}
			}.RunWorkers(city.GetAllDrawableRoadSegs().OrderByDescending(rs => rs.LaneSegments.VehicleCount), perf, Performance.TimedFunction.Update_Traffic, null);
		}

		internal void DrawVehicles(CarManager carMgr, VertexManager userVertices, Performance perf, bool drawAccelMarker) {
			new ParallelRunner<RoadSeg> {
				Worker = (input_, getNext) => {
					while(true) {
						var rs = getNext();
						if(rs == null) break;

						rs.DrawVehicles(userVertices, carMgr, drawAccelMarker);
					}
					return new ParallelRunner<RoadSeg>.Result();
				}
			}.RunWorkers(city.GetAllDrawableRoadSegs().OrderByDescending(rs=>rs.LaneSegments.VehicleCount), perf, Performance.TimedFunction.Draw_GenerateVertices_Vehicles, null);
		}
	}
}
