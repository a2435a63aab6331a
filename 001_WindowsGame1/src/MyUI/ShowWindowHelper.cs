using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.MyUI
{
    /// <summary>
    /// Opens the property dialog for an object. The dialog edits copies; when it is closed, the
    /// changes go to the game as commands, so each edit becomes one undoable history entry.
    /// </summary>
    public static class ShowWindowHelper
    {
        /// <summary>
        /// Picks the dialog by the object's kind; other objects, such as vehicles, have none.
        /// </summary>
        public static void ShowAuto(Editable o, Game1 game)
        {
            if (o is RoadSeg seg)
                ShowRoadWindow(seg, game);
            else if (o is Portal p)
                ShowPortalWindow(p, game);
            else if (o is CrossingInfo cr)
                ShowCrossingWindow(cr, game);
            else if (o is Intersection i)
                ShowIntersectionWindow(i, game);
        }

        public static void ShowRoadWindow(RoadSeg seg, Game1 game)
        {
            var f = MyUIManager.Instance.NewFormRoad();
            f.Attributes = seg.Attributes.Clone();
            show(f, () => game.EventInput.Add(new ChangeRoadAttrCmd(seg.ID.Value, f.Attributes)));
        }

        /// <summary>
        /// A portal with its own destination list is edited in manual mode, starting from its
        /// list plus any exits added since; otherwise the default split is shown.
        /// </summary>
        public static void ShowPortalWindow(Portal p, Game1 game)
        {
            var f = MyUIManager.Instance.NewFormPortal();
            f.Attributes = p.Attributes.Clone();
            f.DestModeManual = p.Destinations != null;
            f.Destinations = f.DestModeManual ? Destination.CloneAllAndAddOthers(p) : Destination.GetDefaultFor(p);
            f.NumLanesForColorCode = p.GeneratorOutput?.LaneSegments.Count;
            show(f, () =>
            {
                if (f.DestModeManual)
                    Destination.RecalculatePortions(f.Destinations);
                game.EventInput.Add(new ChangePortalAttrCmd(p.ID.Value, f.Attributes, f.DestModeManual ? f.Destinations : null));
            });
        }

        /// <summary>
        /// Filter and mapping changes apply live while the dialog is open; closing it records
        /// them, against the settings it opened with, as one history entry.
        /// </summary>
        public static void ShowCrossingWindow(CrossingInfo cr, Game1 game)
        {
            var originalSrc = cr.SrcFilter;
            var originalDest = cr.DestFilter;
            var originalMapping = cr.MappingMethod;

            var f = MyUIManager.Instance.NewFormCrossing();
            // The form calls these as soon as its selections change, so they are set before the
            // crossing.
            f.SrcFilterChanged = x => game.EventInput.Add(new ChangeCrossingSrcFilterCmd(cr.ID.Value, x));
            f.DestFilterChanged = x => game.EventInput.Add(new ChangeCrossingDestFilterCmd(cr.ID.Value, x));
            f.MappingMethodChanged = x => game.EventInput.Add(new ChangeCrossingMappingMethodCmd(cr.ID.Value, x));
            f.Crossing = cr;
            show(f, () => game.EventInput.Add(new CreateCrossingChangeHistoryEntryCmd(cr.ID.Value, originalSrc, originalDest, originalMapping)));
        }

        /// <summary>
        /// The stage count is sent only when something about the controller or its stages
        /// changed, because any stage count sent is taken as a change.
        /// </summary>
        public static void ShowIntersectionWindow(Intersection i, Game1 game)
        {
            var originalType = i.Controller?.GetType();
            int? originalStageCount = i.Controller?.Stages.Count;
            int? originalTimeGreenSec = (int?)i.Controller?.Stages.FirstOrDefault()?.TimeGreen.TotalSeconds;

            var f = MyUIManager.Instance.NewFormIntersection();
            f.ControllerType = i.Controller;
            f.StageCount = originalStageCount;
            f.TimeGreenSec = originalTimeGreenSec;
            show(f, () =>
            {
                bool changed = f.ControllerType?.GetType() != originalType || f.StageCount != originalStageCount || f.TimeGreenSec != originalTimeGreenSec;
                game.EventInput.Add(new SetIntersectionControllerCmd(i.ID.Value, f.ControllerType?.GetType().Name, changed ? f.StageCount : null, f.ControllerType == null ? null : f.TimeGreenSec));
            });
        }

        private static void show(IMyForm f, System.Action closed)
        {
            MyUIManager.Instance.ShowDialog?.Invoke(new ShowDialogRequest { Form = f, Closed = x => closed() });
        }
    }
}
