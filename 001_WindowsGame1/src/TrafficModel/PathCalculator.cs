/*
 * Ranks lane segments by how they lead to an exit portal, walking breadth-first backwards from the
 * exit's FinalizerInput2 lanes along each lane's PrevList. Each reached lane records a
 * reachability level and the curve-compensated distance remaining to the exit. Other lanes running
 * the same direction on a predecessor's road segment are marked as able to change lanes onto the
 * path. A final pass scales that mark by the index distance to the nearest lane with a
 * non-negative reachability, or sets NoPath.
 */
using WindowsGame1.CityXaml_1_0_7;
using System.Linq;
using System.Collections.Generic;

namespace WindowsGame1.TrafficModel {
	public class PathCalculator {
		public static PlanRankings CalculateRankings(Portal exit) {
			var rankings = new PlanRankings();
			var queue = new Queue<LaneSeg>();
			// Null, not an empty ranking, is returned when there is no exit or exit input.
			if(exit == null || exit.FinalizerInput2 == null) return null;

			foreach(var ls in exit.FinalizerInput2.LaneSegments) {
				rankings.Add(ls, new RankingInfo(RankingInfo.DirectPath, 0));
				queue.Enqueue(ls);
			}

			while(queue.Count > 0) {
				var ls = queue.Dequeue();
				// Distances add up backwards: an exit lane of length 50 at distance 0 gives its
				// predecessors 50, and a 30-long predecessor passes 80 further back.
				var distAfterThisLs = ls.CurveCompensatedLength + rankings[ls].DistAfterThisLs;
				foreach(var ls2 in ls.PrevList) {
					RankingInfo fromPassedInto = null;
					if(rankings.ContainsKey(ls2)) fromPassedInto = rankings[ls2];

					RankingInfo SelfRankingCopy = null;
					// A lane reached only by changing lanes passes IndirectPath, not its own
					// level, to its predecessors.
					if(rankings[ls].Reachability == RankingInfo.DirectPath) {
						SelfRankingCopy = new RankingInfo(RankingInfo.DirectPath, distAfterThisLs);
					} else if(rankings[ls].Reachability == RankingInfo.IndirectPath) {
						SelfRankingCopy = new RankingInfo(RankingInfo.IndirectPath, distAfterThisLs);
					} else if(rankings[ls].Reachability == RankingInfo.CanChangeLanesToDesiredPath) {
						SelfRankingCopy = new RankingInfo(RankingInfo.IndirectPath, distAfterThisLs);
					}
					if(fromPassedInto != null) {
						// A lane already ranked keeps the higher reachability, but its distance is
						// left unchanged and it is not queued again.
						rankings[ls2].Reachability = System.Math.Max(fromPassedInto.Reachability, SelfRankingCopy.Reachability);
					} else {
						rankings.Add(ls2, SelfRankingCopy);

						queue.Enqueue(ls2);
					}

					var otherLsList = ls2.RoadSeg.LaneSegments.Where(ls3 => ls3.Info.Direction == ls2.Info.Direction);
					foreach(var ls3 in otherLsList) {
						if(ls3 == ls2) continue;
						if(rankings.ContainsKey(ls3)) {
							if(rankings[ls3].Reachability < RankingInfo.CanChangeLanesToDesiredPath) {
								rankings[ls3].Reachability = RankingInfo.CanChangeLanesToDesiredPath;
							}
						} else {
							rankings.Add(ls3, new RankingInfo(RankingInfo.CanChangeLanesToDesiredPath, distAfterThisLs));

							queue.Enqueue(ls3);
						}
					}
				}
			}

			foreach(var pair in rankings) {
				if(pair.Value.Reachability == RankingInfo.CanChangeLanesToDesiredPath) {
					// For example, a lane at Index 3 whose nearest qualifying lane has Index 1
					// gets twice CanChangeLanesToDesiredPath.
					var pathLanes = pair.Key.RoadSeg.LaneSegments.Where(ls => rankings.ContainsKey(ls) && !(rankings[ls].Reachability < 0));
					if(pathLanes.Count() > 0) {
						var idx = pathLanes.Min(ls => System.Math.Abs(ls.Index - pair.Key.Index));
						pair.Value.Reachability = RankingInfo.CanChangeLanesToDesiredPath * idx;
					} else {
						pair.Value.Reachability = RankingInfo.NoPath;
					}
				}
			}

			return rankings;
		}


	}
}
