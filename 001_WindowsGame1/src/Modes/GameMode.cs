using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;

namespace WindowsGame1.Modes
{
    /// <summary>
    /// What the user's mouse does to the city. Game1 activates one mode at a time and hands it
    /// the mouse events; a drag the mode does not take pans the world instead.
    /// </summary>
    public abstract class GameMode
    {
        protected Game1 game;

        protected GameMode() : this(null) { }

        protected GameMode(City c)
        {
            City = c;
        }

        public City City { get; set; }

        /// <summary>
        /// Called by Game1 when the mode becomes the active one.
        /// </summary>
        public void Activate(Game1 game)
        {
            this.game = game;
            Start();
        }

        protected virtual void Start() { }

        public virtual void End() { }

        public abstract void Hover(Vector2 location, Keys[] keys);

        public virtual void SingleClick(Vector2 location, Keys[] keys) { }

        /// <summary>
        /// Selects the hovered object alone; with Shift or Ctrl, toggles it and keeps the rest of the selection.
        /// </summary>
        protected void selectHoveredObject(Keys[] keys)
        {
            if (keys.Contains(Keys.LeftShift) || keys.Contains(Keys.RightShift) ||
                keys.Contains(Keys.LeftControl) || keys.Contains(Keys.RightControl))
            {
                if (City.ClosestHoveredObject != null)
                    City.ClosestHoveredObject.IsSelected = !City.ClosestHoveredObject.IsSelected;
            }
            else
                foreach (Editable e in City.EditableObjects)
                    e.IsSelected = City.ClosestHoveredObject == e;
        }

        public virtual void RightClick(Vector2 location, Keys[] keys) { }

        public virtual void DoubleClick(Vector2 location, Keys[] keys) { }

        /// <summary>
        /// Returns whether the mode takes the drag; otherwise the world is panned.
        /// </summary>
        public virtual bool StartDrag(Vector2 location, Keys[] keys) { return false; }

        public virtual bool Drag(Vector2 prevLocation, Vector2 newLocation, Keys[] keys) { return false; }

        public virtual bool EndDrag(Vector2 newLocation, Keys[] keys) { return false; }

        public virtual void ModeSpecificDraw(VertexManager vertices, Keys[] keys) { }

        /// <summary>
        /// The objects the display highlights while this mode is active.
        /// </summary>
        public virtual IEnumerable<Editable> FilterEditableObjects(IEnumerable<Editable> editableObjects)
        {
            return editableObjects;
        }

        public virtual IEnumerable<IContextItem> ContextItems
        {
            get { return null; }
        }

        /// <summary>
        /// The portal is unhooked from its roads and taken out of the city; undo hooks it back.
        /// </summary>
        protected void takeAction_DeletePortal(Portal p)
        {
            var generatorOutput = p.GeneratorOutput;
            var finalizerInput = p.FinalizerInput2;

            var ha = new HistoryAction();
            ha.Description = String.Format("Deleting entry/exit, ID {0}", p.ID);
            ha.Redo = () =>
            {
                p.IsSelected = false;
                if (generatorOutput != null && generatorOutput.EndpointA == p)
                    generatorOutput.EndpointA = null;
                if (finalizerInput != null && finalizerInput.EndpointB == p)
                    finalizerInput.EndpointB = null;
                City.Portals.Remove(p);
            };
            ha.Undo = () =>
            {
                if (generatorOutput != null)
                    generatorOutput.EndpointA = p;
                if (finalizerInput != null)
                    finalizerInput.EndpointB = p;
                City.Portals.Add(p);
            };
            City.History.TakeAction(ha);
        }

        /// <summary>
        /// The crossing leaves its intersection, which stays even with no crossings left.
        /// </summary>
        protected void takeAction_DeleteCrossing(CrossingInfo c)
        {
            var i = City.Intersections.First(x => x.Crossings.Contains(c));

            var ha = new HistoryAction();
            ha.Description = String.Format("Deleting crossing, ID {0}", c.ID);
            ha.Redo = () =>
            {
                c.IsSelected = false;
                i.Crossings.Remove(c);
                i.Recalc();
            };
            ha.Undo = () =>
            {
                i.Crossings.Add(c);
                i.Recalc();
            };
            City.History.TakeAction(ha);
        }

        /// <summary>
        /// The intersection leaves the city with its crossings, and the roads that ended or
        /// started at it are left loose; undo puts it back between them.
        /// </summary>
        protected void takeAction_DeleteIntersection(Intersection i)
        {
            var crossings = i.Crossings.ToList();

            var ha = new HistoryAction();
            ha.Description = String.Format("Deleting intersection, ID {0}", i.ID);
            ha.Redo = () =>
            {
                i.IsSelected = false;
                foreach (var c in crossings)
                {
                    c.IsSelected = false;
                    if (c.Src.EndpointB == i)
                        c.Src.EndpointB = null;
                    if (c.Dest.EndpointA == i)
                        c.Dest.EndpointA = null;
                }
                City.Intersections.Remove(i);
            };
            ha.Undo = () =>
            {
                City.Intersections.Add(i);
                foreach (var c in crossings)
                {
                    c.Src.EndpointB = i;
                    c.Dest.EndpointA = i;
                }
            };
            City.History.TakeAction(ha);
        }

        /// <summary>
        /// Each segment leaves its road (which records the change for relinking, redrawing and the
        /// tree), its ends are told of the deletion, and a road left with no segments leaves the
        /// city; vehicles on a segment go with it. Undo runs backwards.
        /// </summary>
        protected void takeAction_DeleteRoadSegs(List<Tuple<Road, RoadSeg>> roadsSegs)
        {
            var entries = roadsSegs.ToList();
            // Filled by each Redo with one step per segment that puts it back; Undo runs them backwards.
            var restore = new List<Action>();

            var ha = new HistoryAction();
            ha.Description = String.Format("Deleting road segs, IDs {0}", String.Join(", ", entries.Select(e => e.Item2.ID)));
            ha.Redo = () =>
            {
                restore.Clear();
                foreach (var entry in entries)
                {
                    var road = entry.Item1;
                    var seg = entry.Item2;

                    seg.IsSelected = false;
                    road.Segments.Remove(seg);
                    Action undoA = null;
                    Action undoB = null;
                    seg.EndpointA?.NotifyOfDeletion(seg, ref undoA);
                    seg.EndpointB?.NotifyOfDeletion(seg, ref undoB);

                    bool roadRemoved = road.Segments.Count == 0;
                    if (roadRemoved)
                        City.Roads.Remove(road);

                    restore.Add(() =>
                    {
                        if (roadRemoved)
                            City.Roads.Add(road);
                        road.Segments.Add(seg);
                        undoB?.Invoke();
                        undoA?.Invoke();
                    });
                }
            };
            ha.Undo = () =>
            {
                for (int k = restore.Count - 1; k >= 0; k--)
                    restore[k]();
            };
            City.History.TakeAction(ha);
        }
    }
}
