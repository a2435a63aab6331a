/*
 * A Display that shows a Performance recording as a timeline the user can pan and zoom. The
 * constructor asks perf to build its spans, then copies the TimelineSpan objects and frames it
 * holds at that moment. Keys and the scroll wheel move or zoom the camera. Alt with Left or Right
 * jumps the camera to the neighbouring frame's span. The static timeline is redrawn only when perf
 * reports changes or the display mode has just switched. The hovered span draws its highlight and
 * supplies the cursor text and context items.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.Modes;

using WindowsGame1.MyUI;
using WindowsGame1.Stats;
using static WindowsGame1.EdVertexBuffer;

namespace WindowsGame1
{
    public class TimelineDisplay : Display
    {
        /// <summary>
        /// Copies taken at construction. They stay null when perf is null.
        /// </summary>
        private List<TimelineSpan> spans;
        private List<Performance.Frame> frames;
        /// <summary>
        /// Whether an arrow key was held on the previous call. Alt+arrow uses it to step only on a
        /// fresh press.
        /// </summary>
        private bool prevContainsArrow;

        public TimelineDisplay(Performance perf)
        {
            if (perf != null)
            {
                perf.GenerateSpans();
                spans = (from o in perf.EditableObjects where o is TimelineSpan select o).Cast<TimelineSpan>().ToList();
                frames = perf.Frames.ToList();
            }
        }


        override internal Editable GetClosestHoveredObject(Ray ray, City city, Performance perf)
        {
            return perf.GetClosestHoveredObject(ray);
        }

        override protected Dictionary<Type, ITreeNode> getRootNodes()
        {
            return new Dictionary<Type, ITreeNode>()
            {{typeof(FrameTimelineSpan), MyUIManager.Instance?.NewTreeNode("Frames")}};
        }

        override internal void HandleScrollWheel(int scrollDelta, Camera2d cam, Vector2 worldMousePos)
        {
            // A wheel delta of 120 gives a zoom step of 2.
            float zoomDelta = scrollDelta / 60f;
            zoomAndRecenter(zoomDelta, worldMousePos, cam);
        }

        override internal void HandleKeys_MoveZoomAndTime(Keys[] keys, City City, Camera2d cam, double elapsedMs, Vector2 worldMousePos)
        {
            if (keys.Contains(Keys.OemPlus) || keys.Contains(Keys.Add))
            {
                // The zoom amount is proportional to elapsed time, so zoom speed does not depend
                // on frame rate. A 16 ms frame zooms by 0.32.
                zoomAndRecenter((float)(elapsedMs / 50), worldMousePos, cam);
            }

            if (keys.Contains(Keys.OemMinus) || keys.Contains(Keys.Subtract))
            {
                zoomAndRecenter((float)(-elapsedMs / 50), worldMousePos, cam);
            }

            if (keys.Contains(Keys.NumPad0))
            {
                cam.Zoom = 1f;
            }

            if (keys.Contains(Keys.Home) || keys.Contains(Keys.BrowserHome))
            {
                // Fits every span into the back-buffer size.
                var zoomBounds = ZoomManager.ZoomFitBounds(spans);
                cam.InitView(zoomBounds,
                    graphics.PreferredBackBufferWidth,
                    graphics.PreferredBackBufferHeight);
            }

            if (keys.Contains(Keys.Down))
            {
                // Up and Down move along the camera's rotated vertical axis. At rotation 0, dx is
                // 0 and Down lowers Pos.Y by moveFactor × elapsedMs.
                float dx = -moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(cam.Rotation);
                float dy = -moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(cam.Rotation);
                cam.Pos = new Vector2(cam.Pos.X + dx, cam.Pos.Y + dy);
            }

            if (keys.Contains(Keys.Up))
            {
                float dx = moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(cam.Rotation);
                float dy = moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(cam.Rotation);
                cam.Pos = new Vector2(cam.Pos.X + dx, cam.Pos.Y + dy);
            }


            bool alt = keys.Contains(Keys.LeftAlt) || keys.Contains(Keys.RightAlt);
            if (keys.Contains(Keys.Left))
            {
                if (alt)
                {
                    // Steps only on the first call with an arrow held, so holding Alt+Left moves
                    // one frame rather than one per update.
                    if (!prevContainsArrow)
                    {
                        changeFrame(-1, cam);
                    }
                }
                else
                {
                    // Left and Right pan along the rotated horizontal axis. At rotation 0, Left
                    // lowers Pos.X by moveFactor × elapsedMs.
                    float dx = -moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(-cam.Rotation);
                    float dy = -moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(-cam.Rotation);
                    cam.Pos = new Vector2(cam.Pos.X + dx, cam.Pos.Y + dy);
                }
            }

            if (keys.Contains(Keys.Right))
            {
                if (alt)
                {
                    if (!prevContainsArrow)
                    {
                        changeFrame(1, cam);
                    }
                }
                else
                {
                    float dx = moveFactor(cam) * (float)elapsedMs * (float)Math.Cos(-cam.Rotation);
                    float dy = moveFactor(cam) * (float)elapsedMs * (float)Math.Sin(-cam.Rotation);
                    cam.Pos = new Vector2(cam.Pos.X + dx, cam.Pos.Y + dy);
                }
            }

            // Recorded after handling, whether or not Alt is held. While one arrow stays down,
            // pressing the other does not step.
            prevContainsArrow = keys.Contains(Keys.Left) || keys.Contains(Keys.Right);
        }

        /// <summary>
        /// Finds the frame span whose center is nearest the camera. It then looks up the frame with
        /// that span's index plus direction and centers the camera on the span tagged with that
        /// frame. For example, with the nearest span at index 5 and direction -1, it seeks index 4.
        /// </summary>
        private void changeFrame(int direction, Camera2d cam)
        {
            float minDist = float.MaxValue;
            TimelineSpan minSpan = null;
            var frameSpans = from eo in spans where eo is FrameTimelineSpan select eo;
            foreach (var span in frameSpans)
            {
                float dist = Vector2.Distance(span.Center, cam.Pos);
                if (dist < minDist)
                {
                    minDist = dist;
                    minSpan = span;
                }
            }
            if (minSpan == null)
                return;
            // Null when no frame has that index. The camera then moves only if some span's Tag
            // equals null.
            var newFrame = frames.FirstOrDefault(f => f.Index == minSpan.Tag.Index + direction);
            foreach (var span in frameSpans)
            {
                if (span.Tag == newFrame)
                {
                    cam.Pos = span.Center;
                    return;
                }
            }
        }


        override internal void DrawStatic(City city, VertexManager staticVertices, NonNullHashSet<Editable> requiresUndraw, bool displayModeChanged, Performance perf)
        {
            // Rebuilds the whole static timeline only on changes or a mode switch. Resetting the
            // count makes later frames skip the rebuild.
            if (perf.NumChanges > 0 | displayModeChanged)
            {
                staticVertices.Clear();
                perf.DrawStaticTimeline(staticVertices);
                perf.ResetChangeCount();
            }
        }

        override internal Tuple<string, List<MyUI.IContextItem>> DrawHoveredAndAddContextMenus(City city, VertexManager userVertices, GameMode activeMode)
        {
            string cursorText = "";
            var contextItems = new List<MyUI.IContextItem>();
            foreach (var editable in spans)
            {
                // Only the span equal to the city's closest hovered object contributes. Null
                // ContextItems are treated as an empty list.
                if (city.ClosestHoveredObject == editable)
                {
                    cursorText = editable.CursorText;
                    editable.DrawHovered(userVertices);
                    foreach (var contextItem in editable.ContextItems ?? new List<IContextItem>())
                    {
                        contextItems.Add(contextItem);
                    }
                }
            }

            return new Tuple<string, List<MyUI.IContextItem>>(cursorText, contextItems);
        }

        override internal void DrawChanging(City city, CarManager carMgr, VertexManager userVertices, Keys[] keys, bool drawAccelMarker, GameMode activeMode, Performance perf, Vector2 worldMousePos)
        {
            // All drawing of moving timeline parts is left to perf.
            perf.DrawChangingTimeline(userVertices, carMgr, worldMousePos);
        }


    }
}
