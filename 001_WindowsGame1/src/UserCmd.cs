/*
 * Defines the commands that carry user actions as plain objects, each stamped with an ID from a
 * static counter in construction order, starting at 0. Commands deriving from
 * UserCmdWithCityProcessor or UserCmdWithModeProcessor have their own Process method that applies
 * them to a City or GameMode; the rest carry only data. Most data-bearing commands have a
 * parameterless constructor next to one that fills their properties. Among the city processors,
 * some change the city directly and others wrap the change in a HistoryAction whose Redo and Undo
 * closures hold the before and after values for History.
 */
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.Modes;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using System.Xml.Linq;

namespace WindowsGame1 {
	public abstract class UserCmd {
		/// <summary>
		/// The counter is shared by every UserCmd subclass, so IDs are unique across command types,
		/// not per type.
		/// </summary>
		static int nextID;
		public UserCmd() {
			ID = nextID;
			nextID++;
		}
		public int ID { get; private set; }


		public override string ToString() {
			// Yields the concrete class name, for example ExitCmd for an ExitCmd.
			return GetType().Name;
		}
	}
	public abstract class UserCmdWithCityProcessor : UserCmd {
		public abstract void Process(City city);
	}
	public abstract class UserCmdWithModeProcessor : UserCmd {
		public abstract void Process(GameMode mode);
	}

	public class ExitCmd : UserCmd { }

	public class TreeSelectionCmd : UserCmd {
		public TreeSelectionCmd() { }
		public TreeSelectionCmd(object nodeTag) {
			// The tag is cast with as and dereferenced at once, so it must be an Editable whose ID
			// has a value.
			var editable = nodeTag as Editable;
			TypeName = editable.GetType().Name;
			EditableID = editable.ID.Value;
		}
		public string TypeName { get; set; }
		public int EditableID { get; set; }
	}
	public class TreeDeselectionCmd : UserCmd {
		public TreeDeselectionCmd() { }
		public TreeDeselectionCmd(object nodeTag) {
			var editable = nodeTag as Editable;
			TypeName = editable.GetType().Name;
			EditableID = editable.ID.Value;
		}
		public string TypeName { get; set; }
		public int EditableID { get; set; }
	}

	public class SetControllerStageCmd : UserCmdWithCityProcessor {
		public SetControllerStageCmd() { }
		public SetControllerStageCmd(object nodeTag, object parentNodeTag) {
			Stage stage = nodeTag as Stage;
			// The stage is stored by its display number and the intersection by its ID, taken from
			// the controller in the parent node, so Process can find both again in the city.
			Intersection intersection = (parentNodeTag as TrafficController).Intersection;
			DisplayNumber = stage.DisplayNumber;
			IntersectionID = intersection.ID.Value;
		}

		public int IntersectionID { get; set; }
		public int DisplayNumber { get; set; }

		public override void Process(City city) {
			// First throws when no intersection has the stored ID.
			var intersection = city.Intersections.First(i => i.ID == IntersectionID);
			intersection.Controller.SetStageManual(DisplayNumber);
		}
	}
	public class UnsetControllerStageCmd : UserCmdWithCityProcessor {
		public UnsetControllerStageCmd() { }
		public UnsetControllerStageCmd(object nodeTag, object parentNodeTag) {
			Stage stage = nodeTag as Stage;
			Intersection intersection = (parentNodeTag as TrafficController).Intersection;
			DisplayNumber = stage.DisplayNumber;
			IntersectionID = intersection.ID.Value;
		}

		public int IntersectionID { get; set; }
		public int DisplayNumber { get; set; }

		public override void Process(City city) {
			var intersection = city.Intersections.First(i => i.ID == IntersectionID);
			// Passing null to SetStageManual is what separates this from SetControllerStageCmd.
			intersection.Controller.SetStageManual(null);
		}
	}

	/// <summary>
	/// These input commands carry no data beyond their ID.
	/// </summary>
	public class ClickCmd : UserCmd { }
	public class DoubleClickCmd : UserCmd { }
	public class MouseDownCmd : UserCmd { }
	public class MouseUpCmd : UserCmd { }
	public class RightClickCmd : UserCmd { }
	public class ScrollDeltaCmd : UserCmd {
		public ScrollDeltaCmd() { }
		public ScrollDeltaCmd(int delta) {
			Delta = delta;
		}
		public int Delta { get; set; }
	}
	public class SpeedScaleCmd : UserCmd {
		public SpeedScaleCmd() { }
		public SpeedScaleCmd(float scale) {
			Scale = scale;
		}
		public float Scale { get; set; }
	}
	public class StartInputLoggingCmd : UserCmd {
		public StartInputLoggingCmd() { }
		public StartInputLoggingCmd(string fileName) {
			FileName = fileName;
		}
		public string FileName { get; set; }
	}
	public class StopInputLoggingCmd : UserCmd { }

	public class LoadGameCmd : UserCmd {
		public LoadGameCmd() { }
		public LoadGameCmd(City city) {
			City = city;
		}
		public City City { get; set; }
	}
	public class RunCmd : UserCmd { }
	public class StopCmd : UserCmd { }
	public class DoSingleTimestepCmd : UserCmd { }
	public class VsyncCmd : UserCmd {
		public VsyncCmd() { }
		public VsyncCmd(bool value) {
			Value = value;
		}
		public bool Value { get; set; }
	}
	public class SetDepthBiasCmd : UserCmd {
		public SetDepthBiasCmd() { }
		public SetDepthBiasCmd(float depthBias) {
			Value = depthBias;
		}
		public float Value { get; set; }
	}
	public class ShowAccelerationCmd : UserCmd {
		public ShowAccelerationCmd() { }
		public ShowAccelerationCmd(bool value) {
			Value = value;
		}
		public bool Value { get; set; }
	}
	public class NumThreadsCmd : UserCmdWithCityProcessor {
		public NumThreadsCmd() { }
		public NumThreadsCmd(int? numThreads) {
			NumThreads = numThreads;
		}
		public int? NumThreads { get; set; }

		public override void Process(City city) {
			// Example: NumThreads 4 gives 3 workers, 0 or 1 gives 0, and null on an 8-processor
			// machine gives 7.
			ParallelRunnerHelper.WorkerCount = NumThreads.HasValue ? Math.Max(0, NumThreads.Value - 1) : Environment.ProcessorCount - 1;
		}
	}
	public class ModeCmd : UserCmd {
		public ModeCmd() { }
		public ModeCmd(GameMode mode) {
			// Only the mode's Type is kept, not the mode instance.
			Mode = mode.GetType();
		}
		public Type Mode { get; set; }
		public override string ToString() {
			return base.ToString() + " " + Mode.Name;
		}
	}
	public class SetAbsoluteZoomCmd : UserCmd {
		public SetAbsoluteZoomCmd() { }
		public SetAbsoluteZoomCmd(float level) {
			Level = level;
		}
		public float Level { get; set; }
	}
	public class UndoCmd : UserCmdWithCityProcessor {
		public UndoCmd() { }
		public UndoCmd(int count) {
			Count = count;
		}
		public int Count { get; set; }
		public override void Process(City city) {
			city.History.UndoClicked(Count);
		}
	}
	public class RedoCmd : UserCmdWithCityProcessor {
		public RedoCmd() { }
		public RedoCmd(int count) {
			Count = count;
		}
		public int Count { get; set; }
		public override void Process(City city) {
			city.History.RedoClicked(Count);
		}
	}
	public class SetRoadCreationAttrCmd : UserCmd {
		public SetRoadCreationAttrCmd() { }
		public SetRoadCreationAttrCmd(RoadAttributes attr) {
			Attributes = attr;
		}
		public RoadAttributes Attributes { get; set; }
	}
	public class ChangeRoadAttrCmd : UserCmdWithCityProcessor {
		public ChangeRoadAttrCmd() { }
		public ChangeRoadAttrCmd(int roadSegID, RoadAttributes attr) {
			RoadSegID = roadSegID;
			Attributes = attr;
		}
		public int RoadSegID { get; set; }
		public RoadAttributes Attributes { get; set; }

		public override void Process(City city) {
			RoadSeg seg = city.GetAllRoadSegs().FirstOrDefault(rs => rs.ID == RoadSegID);
			// When the attributes already match, no history entry is made.
			if (Attributes.Equals(seg.Attributes))
				return;

			// The new and previous values are held in locals before TakeAction, so the closures
			// keep the values seen now even if the command's properties are reassigned later.
			var tempAttr = Attributes;
			var prevAttr = seg.Attributes;

			city.History.TakeAction(new HistoryAction {
				Description = $"Change attributes of road seg {RoadSegID}",
				Redo = () => {
					seg.UpdateAttributesAndRecalcGeom(tempAttr);
					// Both directions add the segment to RoadChanges.ModifiedRoadSegs, so an undo
					// is reported there just like the original change.
					city.RoadChanges.ModifiedRoadSegs.Add(seg);
				},
				Undo = () => {
					seg.UpdateAttributesAndRecalcGeom(prevAttr);
					city.RoadChanges.ModifiedRoadSegs.Add(seg);
				}
			});
		}
	}

	public class ChangePortalAttrCmd : UserCmdWithCityProcessor {
		public ChangePortalAttrCmd() { }
		public ChangePortalAttrCmd(int portalID, PortalAttributes attr, List<Destination> destinations) {
			PortalID = portalID;
			Attributes = attr;
			Destinations = destinations;
		}
		public int PortalID { get; set; }
		public PortalAttributes Attributes { get; set; }
		public List<Destination> Destinations { get; set; }

		public override void Process(City city) {
			Portal portal = city.Portals.FirstOrDefault(p => p.ID == PortalID);
			bool sameAttr = Attributes.Equals(portal.Attributes);
			// Null and empty destination lists count as equal; otherwise both must be non-null and
			// match element by element with SequenceEqual. Example: portal null and command empty
			// gives true; portal [A] and command null gives false.
			bool sameDests = ((portal.Destinations == null || portal.Destinations.Count == 0) && (Destinations == null || Destinations.Count == 0))
				|| (Destinations != null && portal.Destinations != null && Destinations.SequenceEqual(portal.Destinations));
			if (sameAttr && sameDests)
				return;
			var tempAttr = Attributes;
			var tempDest = Destinations;
			var prevAttr = portal.Attributes;
			var prevDest = portal.Destinations;
			city.History.TakeAction(new HistoryAction {
				Description = $"Change traffic volume of Entry/Exit {PortalID}",
				Redo = () => {
					portal.Attributes = tempAttr;
					portal.Destinations = tempDest;
				},
				Undo = () => {
					portal.Attributes = prevAttr;
					portal.Destinations = prevDest;
				}
			});
		}
	}

	public class ChangeCrossingSrcFilterCmd : UserCmdWithCityProcessor {
		public ChangeCrossingSrcFilterCmd() { }
		public ChangeCrossingSrcFilterCmd(int crossingID, LaneFilter filter) {
			CrossingID = crossingID;
			Filter = filter;
		}
		public int CrossingID { get; set; }
		public LaneFilter Filter { get; set; }

		public override void Process(City city) {
			// First throws when no crossing has the ID, and again when no intersection contains
			// that crossing.
			var crInfo = city.GetAllCrossings().Where(cr => cr.ID == CrossingID).First();
			var intersection = city.Intersections.First(i1 => i1.Crossings.Contains(crInfo));
			// The filter is set before AssociateRoads so the crossing is re-associated using the
			// new value; no history entry is made here.
			crInfo.SrcFilter = Filter;
			intersection.AssociateRoads(crInfo);
		}
	}
	public class ChangeCrossingDestFilterCmd : UserCmdWithCityProcessor {
		public ChangeCrossingDestFilterCmd() { }
		public ChangeCrossingDestFilterCmd(int crossingID, LaneFilter filter) {
			CrossingID = crossingID;
			Filter = filter;
		}
		public int CrossingID { get; set; }
		public LaneFilter Filter { get; set; }

		public override void Process(City city) {
			var crInfo = city.GetAllCrossings().Where(cr => cr.ID == CrossingID).First();
			var intersection = city.Intersections.First(i1 => i1.Crossings.Contains(crInfo));
			crInfo.DestFilter = Filter;
			intersection.AssociateRoads(crInfo);
		}
	}
	public class ChangeCrossingMappingMethodCmd : UserCmdWithCityProcessor {
		public ChangeCrossingMappingMethodCmd() { }
		public ChangeCrossingMappingMethodCmd(int crossingID, LaneMappingMethod method) {
			CrossingID = crossingID;
			MappingMethod = method;
		}
		public int CrossingID { get; set; }
		public LaneMappingMethod MappingMethod { get; set; }

		public override void Process(City city) {
			var crInfo = city.GetAllCrossings().Where(cr => cr.ID == CrossingID).First();
			var intersection = city.Intersections.First(i1 => i1.Crossings.Contains(crInfo));
			// Same order as the filter commands: change the value, then run AssociateRoads.
			crInfo.MappingMethod = MappingMethod;
			intersection.AssociateRoads(crInfo);
		}
	}

	public class CreateCrossingChangeHistoryEntryCmd : UserCmdWithCityProcessor {
		public CreateCrossingChangeHistoryEntryCmd() { }
		public CreateCrossingChangeHistoryEntryCmd(int crossingID, LaneFilter originalSrcFilter, LaneFilter originalDestFilter, LaneMappingMethod originalMappingMethod) {
			CrossingID = crossingID;
			OriginalSrcFilter = originalSrcFilter;
			OriginalDestFilter = originalDestFilter;
			OriginalMappingMethod = originalMappingMethod;
		}
		public int CrossingID { get; set; }
		public LaneFilter OriginalSrcFilter { get; set; }
		public LaneFilter OriginalDestFilter { get; set; }
		public LaneMappingMethod OriginalMappingMethod { get; set; }

		public override void Process(City city) {
			var crInfo = city.GetAllCrossings().Where(cr => cr.ID == CrossingID).First();
			var intersection = city.Intersections.First(i1 => i1.Crossings.Contains(crInfo));

			// The crossing's current settings become the redo state and the constructor's original
			// values the undo state, so changes already applied through the crossing commands
			// above, which record no history, end up as one entry.
			var finalSrcFilter = crInfo.SrcFilter;
			var finalDestFilter = crInfo.DestFilter;
			var finalMappingMethod = crInfo.MappingMethod;

			city.History.UserTookAction(new HistoryAction {
				Description = $"Modify crossing {crInfo.ID} (the one from seg {crInfo.Src.ID} to {crInfo.Dest.ID})",
				Redo = () => {
					crInfo.SrcFilter = finalSrcFilter;
					crInfo.DestFilter = finalDestFilter;
					crInfo.MappingMethod = finalMappingMethod;
					intersection.AssociateRoads(crInfo);
				},
				Undo = () => {
					// Undo reads this command's properties when it runs, while Redo uses the
					// locals taken at Process time.
					crInfo.SrcFilter = this.OriginalSrcFilter;
					crInfo.DestFilter = this.OriginalDestFilter;
					crInfo.MappingMethod = this.OriginalMappingMethod;
					intersection.AssociateRoads(crInfo);
				}
			});
		}
	}
	public class SetIntersectionControllerCmd : UserCmdWithCityProcessor {
		public SetIntersectionControllerCmd() { }
		public SetIntersectionControllerCmd(int intersectionID, string controllerTypeName, int? stageCount, int? timeGreenSec) {
			IntersectionID = intersectionID;
			ControllerTypeName = controllerTypeName;
			StageCount = stageCount;
			TimeGreenSec = timeGreenSec;
		}
		public int IntersectionID { get; set; }
		public string ControllerTypeName { get; set; }
		public int? StageCount { get; set; }
		public int? TimeGreenSec { get; set; }

		public override void Process(City city) {
			var intersection = city.Intersections.First(i => i.ID == IntersectionID);
			// FirstOrDefault leaves ctrl null when no listed controller has that type name.
			var ctrl = TrafficController.GetList().FirstOrDefault(c => c.GetType().Name == ControllerTypeName);
			var originalCtrl = intersection.Controller;
			int? originalStageCount = intersection.Controller?.Stages.Count;
			// Green times are saved only when there is a controller with at least one stage;
			// otherwise the snapshot is null.
			var originalTimeGreen = (intersection.Controller ==null || intersection.Controller.Stages == null || intersection.Controller.Stages.Count == 0) ? null : intersection.Controller.Stages.Select(s => s.TimeGreen).ToArray();
			// Example: null to null gives false; null to a controller, or one controller type to
			// another, gives true; the same type gives false even if the instance differs.
			bool typeChanged = !(originalCtrl == null && ctrl == null) && (originalCtrl?.GetType() != ctrl?.GetType());
			// Any StageCount given counts as a change, even one equal to the current count. A
			// TimeGreenSec on its own, with no type or count change, returns here without effect.
			bool stageCountChanged = StageCount != null;
			if (!typeChanged && !stageCountChanged)
				return;
			city.History.TakeAction(new HistoryAction {
				Description = $"Change controller for intersection {IntersectionID} to {ControllerTypeName}, {StageCount} stages",
				Redo = () => {
					// The controller is swapped before SetStageCount so the count applies to the
					// new controller.
					if (typeChanged)
						intersection.Controller = ctrl;
					if (stageCountChanged)
						intersection.Controller.SetStageCount(StageCount.Value);
					if (TimeGreenSec != null) {
						// Each stage gets the same green time, for example TimeGreenSec 30 gives
						// every stage 30 seconds.
						foreach (var stage in intersection.Controller.Stages)
							stage.TimeGreen = TimeSpan.FromSeconds(TimeGreenSec.Value);
					}
				},
				Undo = () => {
					if (typeChanged)
						intersection.Controller = originalCtrl;
					// The stage count is put back only when there was a controller before and its
					// count differs now.
					if (intersection.Controller != null && intersection.Controller.Stages.Count != originalStageCount && originalStageCount != null) {
						intersection.Controller.SetStageCount(originalStageCount.Value);
					}
					// The per-stage green times are restored by index from the snapshot taken
					// before the change, when there was a controller with stages.
					if (TimeGreenSec != null && originalTimeGreen != null) {
						for (int i = 0; i < intersection.Controller.Stages.Count; i++) {
							intersection.Controller.Stages[i].TimeGreen = originalTimeGreen[i];
						}
					}
				}
			});
		}
	}
}
