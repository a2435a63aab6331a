/*
 * Handles the top-down display mode. It turns scroll-wheel and held-key input into camera zoom,
 * pan, tilt and simulation-speed changes, and it builds vertex lists for drawing the city. Static
 * geometry (ground, road and intersection segments, portals) is rebuilt in DrawStatic only when
 * objects wait to be undrawn, an object is flagged NeedsRedraw, or the display mode changed.
 * DrawChanging refills the per-frame vertices for vehicles, intersection markings, signal phases
 * and the active mode. DrawHoveredAndAddContextMenus draws hover and selection highlights and
 * gathers context items. Zoom limits, recentering and the graphics manager come from the base
 * Display class.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.Modes;
using WindowsGame1.MyUI;
using WindowsGame1.Stats;

namespace WindowsGame1
{
    public class AerialDisplay : Display
    {
        internal override void HandleScrollWheel(int scrollDelta, Camera2d cam, Vector2 worldMousePos)
        {
            // The wheel delta is divided by 60 to give a zoom exponent. For example, a delta of
            // 120 gives zoomAmt 2, so zoom is multiplied by 1.1^2 ≈ 1.21, and the view then shifts
            // toward the mouse.
            float zoomAmt = scrollDelta / 60.0f;
            zoomAndRecenter(zoomAmt, worldMousePos, cam);
        }

        /// <summary>
        /// This runs with the keys currently held. Zoom, pan and speed amounts scale with elapsedMs
        /// so their rate does not depend on frame length. Plus and minus are checked separately, so
        /// holding both applies both changes in the same frame. Control switches plus and minus to
        /// simulation speed, and Up and Down to tilt.
        /// </summary>
        internal override void HandleKeys_MoveZoomAndTime(Microsoft.Xna.Framework.Input.Keys[] keys, City City, Camera2d cam, double elapsedMs, Vector2 worldMousePos)
        {
            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.OemPlus) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.Add))
            {
                if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftControl) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.RightControl))
                {
                    // Speed rises by elapsedMs/200, so a 16 ms frame adds 0.08. No bound is
                    // applied here.
                    City.SpeedScaleFactor += (float)(elapsedMs / 200.0);
                }
                else
                {
                    // A 16 ms frame gives zoomAmt 0.32, so zoom is multiplied by 1.1^0.32 ≈ 1.031.
                    float zoomAmt = (float)elapsedMs / 50;
                    zoomAndRecenter(zoomAmt, worldMousePos, cam);
                }
            }

            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.OemMinus) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.Subtract))
            {
                if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftControl) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.RightControl))
                {
                    City.SpeedScaleFactor -= (float)(elapsedMs / 200.0);
                }
                else
                {
                    // The negative divisor makes zoomAmt negative, which zooms out and moves the
                    // view away from the mouse point.
                    float zoomAmt = (float)elapsedMs / -50;
                    zoomAndRecenter(zoomAmt, worldMousePos, cam);
                }
            }

            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.NumPad0))
            {
                // Only the zoom level is reset. Position, rotation and tilt are left as they are.
                cam.Zoom = 1.0f;
            }
            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.Home) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.BrowserHome))
            {
                // The view is fitted to the city using the preferred back-buffer size, which needs
                // SetGraphics to have been called first.
                var bounds = ZoomManager.ZoomFitBounds(City);
                cam.InitView(bounds, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            }

            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.Down))
            {
                if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftControl) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.RightControl))
                {
                    // Tilt moves by a fixed tiltChangeFactor (0.001) per frame without elapsedMs
                    // scaling, so the tilt rate depends on frame rate, unlike panning.
                    cam.Tilt -= tiltChangeFactor;
                }
                else
                {
                    // The pan direction follows camera rotation along (sin r, cos r), and distance
                    // is elapsedMs divided by zoom. For example, at zoom 2 and rotation 0, a 16 ms
                    // frame moves Pos.Y by -8.
                    float moveRight = (-moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(cam.Rotation));
                    float moveUp = (-moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(cam.Rotation));
                    cam.Pos = new Vector2(cam.Pos.X + moveRight, cam.Pos.Y + moveUp);
                }
            }
            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.Up))
            {
                if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.LeftControl) || keys.Contains(Microsoft.Xna.Framework.Input.Keys.RightControl))
                {
                    cam.Tilt += tiltChangeFactor;
                }
                else
                {
                    float moveRight = (moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(cam.Rotation));
                    float moveUp = (moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(cam.Rotation));
                    cam.Pos = new Vector2(cam.Pos.X + moveRight, cam.Pos.Y + moveUp);
                }
            }
            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.Left))
            {
                // Left and Right use (cos(-r), sin(-r)), which is perpendicular to the Up/Down
                // direction (sin r, cos r), so the two pan axes stay at right angles whatever the
                // rotation.
                float moveRight = (-moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(-cam.Rotation));
                float moveUp = (-moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(-cam.Rotation));
                cam.Pos = new Vector2(cam.Pos.X + moveRight, cam.Pos.Y + moveUp);
            }
            if (keys.Contains(Microsoft.Xna.Framework.Input.Keys.Right))
            {
                float moveRight = (moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(-cam.Rotation));
                float moveUp = (moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(-cam.Rotation));
                cam.Pos = new Vector2(cam.Pos.X + moveRight, cam.Pos.Y + moveUp);
            }
        }

        /// <summary>
        /// A fresh ClosestObjectFinder is created on every call and all picking is left to it.
        /// </summary>
        internal override Editable GetClosestHoveredObject(Ray ray, City city, Performance perf)
        {
            return new ClosestObjectFinder().GetClosestHoveredObject(city, ray, perf);
        }

        protected override Dictionary<Type, ITreeNode> getRootNodes()
        {
            // Each editable type maps to its tree root. If MyUIManager.Instance is null, every
            // node value is null.
            return new Dictionary<Type, ITreeNode>
                {
                    { typeof(RoadSeg), MyUIManager.Instance?.NewTreeNode("Road segs") },
                    { typeof(Intersection), MyUIManager.Instance?.NewTreeNode("Intersections") },
                    { typeof(Portal), MyUIManager.Instance?.NewTreeNode("Entry/Exits") }
                };
        }

        internal override void DrawStatic(City city, VertexManager staticVertices, NonNullHashSet<Editable> requiresUndraw, bool displayModeChanged, Performance perf)
        {
            // A rebuild happens when undraws are pending, any non-car editable needs redraw, or
            // the mode changed. Otherwise the static vertices from earlier frames are kept as they
            // are.
            if ((requiresUndraw.Count > 0 || city.EditableNonCarObjects.Count(ied => ied.NeedsRedraw) > 0) | displayModeChanged)
            {
                perf.RecordStopwatchEvent(Performance.TimedFunction.Draw_GenerateVertices_StaticCity, Performance.FunctionStartOrEnd.Start);
                drawStaticCity(city, staticVertices, requiresUndraw, displayModeChanged);
                perf.RecordStopwatchEvent(Performance.TimedFunction.Draw_GenerateVertices_StaticCity, Performance.FunctionStartOrEnd.End);
            }
        }

        private void drawStaticCity(City city, VertexManager staticVertices, NonNullHashSet<Editable> requiresUndraw, bool displayModeChanged)
        {
            // After a mode change everything is cleared, the ground is added again, and forceAll
            // redraws every segment and portal. Otherwise only the pending objects' vertices are
            // removed, and only flagged objects are drawn again.
            if (displayModeChanged)
            {
                staticVertices.Clear();
                drawGround(city, staticVertices);
            }
            else
            {
                foreach (var item in requiresUndraw)
                {
                    staticVertices.Remove(item);
                }
            }

            drawRoads(city, staticVertices, displayModeChanged);
            drawPortals(city, staticVertices, displayModeChanged);

            // Flags are cleared after drawing so the next DrawStatic check does not rebuild the
            // same objects. Clearing them before drawRoads and drawPortals would stop flagged
            // objects from being drawn.
            requiresUndraw.Clear();
            foreach (var item in city.EditableNonCarObjects)
            {
                item.NeedsRedraw = false;
            }
        }

        private void drawGround(City city, VertexManager staticVertices)
        {
            // The ground is a LightGray square from -100000 to 100000 on both axes. It is added
            // only when the display mode changes.
            float wd = 100000;
            Vector2 tr = new Vector2(wd, -wd);
            Vector2 br = new Vector2(wd, wd);
            Vector2 bl = new Vector2(-wd, wd);
            Vector2 tl = new Vector2(-wd, -wd);
            staticVertices.Add(ShapeHelper.Quad(tl, bl, br, tr, Microsoft.Xna.Framework.Color.LightGray, -0.1f));
        }
        private void drawPortals(City city, VertexManager staticVertices, bool forceAll)
        {
            foreach (var p in city.Portals)
            {
                if (p.NeedsRedraw || forceAll)
                {
                    p.Draw(staticVertices);
                }
            }
        }

        private void drawRoads(City city, VertexManager staticVertices, bool forceAll)
        {
            foreach (var r in city.Roads)
            {
                // Roads and intersections are both drawn through IVehicleRouter.SegmentsToDraw,
                // and each segment's own NeedsRedraw flag decides whether it is redrawn.
                foreach (var seg in ((IVehicleRouter)r).SegmentsToDraw)
                {
                    if (seg.NeedsRedraw || forceAll)
                    {
                        seg.DrawInRoad(staticVertices);
                    }
                }
            }
            foreach (var r in city.Intersections)
            {
                foreach (var seg in ((IVehicleRouter)r).SegmentsToDraw)
                {
                    if (seg.NeedsRedraw || forceAll)
                    {
                        seg.DrawInRoad(staticVertices);
                    }
                }
            }
        }
        internal override Tuple<string, List<IContextItem>> DrawHoveredAndAddContextMenus(City city, VertexManager userVertices, GameMode activeMode)
        {
            string cursorText = "";
            List<IContextItem> contextMenus = new List<IContextItem>();

            // The active mode may narrow the set of objects. If there is no mode, or its filter
            // returns null, every editable is considered.
            var editableObjectsToDisplay = activeMode?.FilterEditableObjects(city.EditableObjects) ?? city.EditableObjects;

            foreach (Editable e in editableObjectsToDisplay)
            {
                // Hover takes precedence over selection, so a hovered object that is also selected
                // is drawn only as hovered. cursorText stays empty when nothing matches
                // ClosestHoveredObject.
                bool hover = city.ClosestHoveredObject == e;
                bool select = e.IsSelected;
                if (hover)
                {
                    cursorText = e.CursorText;
                    e.DrawHovered(userVertices);
                }
                if (!hover && select)
                {
                    e.DrawSelected(userVertices);
                }
                if (hover || select)
                {
                    // Context items from hovered or selected objects come first, in iteration
                    // order, and the mode's own items are appended after them at the end.
                    foreach (var item in e.ContextItems ?? new List<IContextItem>())
                    {
                        contextMenus.Add(item);
                    }
                }
            }
            var modeItems = activeMode?.ContextItems ?? new List<IContextItem>();
            foreach (var item in modeItems)
            {
                contextMenus.Add(item);
            }
            return new Tuple<string, List<IContextItem>>(cursorText, contextMenus);
        }

        internal override void DrawChanging(City city, CarManager carMgr, VertexManager userVertices, Microsoft.Xna.Framework.Input.Keys[] keys, bool drawAccelMarker, GameMode activeMode, Performance perf, Vector2 worldMousePos)
        {
            // The instance buffer is sized to the vehicle count before vehicles are drawn into it,
            // and it is bound only after they have all been written.
            carMgr.CreateInstanceBuffer(city.VehiclesCount);

            city.TrafficUpdater.DrawVehicles(carMgr, userVertices, perf, drawAccelMarker);

            carMgr.BindInstanceBuffer();

            perf.RecordStopwatchEvent(Performance.TimedFunction.Draw_GenerateVertices_SignalPhases, Performance.FunctionStartOrEnd.Start);
            // Pavement markings and then signal phases are drawn for each intersection, and both
            // are timed together as one signal-phase event.
            foreach (var ix in city.Intersections)
            {
                ix.DrawPavementMarkings(userVertices);
                ix.DrawSignalPhases(userVertices);
            }
            perf.RecordStopwatchEvent(Performance.TimedFunction.Draw_GenerateVertices_SignalPhases, Performance.FunctionStartOrEnd.End);

            perf.RecordStopwatchEvent(Performance.TimedFunction.Draw_GenerateVertices_ModeSpecific, Performance.FunctionStartOrEnd.Start);
            activeMode?.ModeSpecificDraw(userVertices, keys);
            perf.RecordStopwatchEvent(Performance.TimedFunction.Draw_GenerateVertices_ModeSpecific, Performance.FunctionStartOrEnd.End);
        }
    }
}
