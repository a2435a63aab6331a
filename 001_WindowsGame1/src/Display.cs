/*
 * Serves as the base for display modes and holds the camera logic they share. That logic covers
 * exponential zoom by ZoomFactor with limits, recentering toward the mouse after a zoom,
 * mouse-drag rotation and tilt, and the tree root nodes. Subclasses supply key and wheel handling,
 * hover picking and drawing. SetGraphics must be called before recentering, and RootNodes stays
 * null until InitTreeRoot runs.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.Modes;
using WindowsGame1.MyUI;
using WindowsGame1.Stats;

namespace WindowsGame1
{
    public abstract class Display
    {
        protected GraphicsDeviceManager graphics;
        protected MyMouseState prevMouseState;
        protected double tiltChangeFactor = 0.001;
        protected double rotationChangeFactor = 0.001;
        protected float recenterSensitivity = 8f;
        private Dictionary<Type, ITreeNode> rootNodes;

        public float ZoomFactor => 1.1f;
        public void SetZoomWithTrackBar(float level, Camera2d cam)
        {
            cam.SuppressZoomChangedEvents = true;
            // The track-bar level is used as an exponent, so level 10 gives zoom 1.1^10 ≈ 2.59.
            cam.Zoom = (float)Math.Pow(ZoomFactor, level);
            cam.SuppressZoomChangedEvents = false;
        }
        protected bool zoomAndRecenter(float zoomAmt, Vector2 worldMousePos, Camera2d cam)
        {
            // The view recenters only if the zoom was accepted, so the camera does not drift while
            // zoom sits at a limit.
            var result = zoom(zoomAmt, cam);
            if (result)
            {
                recenter(zoomAmt, worldMousePos, cam);
            }
            return result;
        }
        private bool zoom(float zoomAmt, Camera2d cam)
        {
            float newVal = cam.Zoom * (float)Math.Pow(ZoomFactor, zoomAmt);
            // A step is refused only when it moves further past a limit (above 100 when zooming
            // in, below 0.1 when zooming out), and it is not clamped. For example, 95 × 1.1 =
            // 104.5 is refused entirely.
            if ((newVal > 100 && zoomAmt > 0) || (newVal < 0.1f && zoomAmt < 0))
            {
                return false;
            }
            cam.Zoom = newVal;
            return true;
        }

        private void recenter(float zoomAmt, Vector2 worldMousePos, Camera2d cam)
        {
            Vector2 worldMousePosOnZ = worldMousePos;
            // The viewport centre is cast onto the plane at height 0. For example, with zoomAmt 2
            // and the mouse 40 units right of that centre, Pos moves 10 units right.
            Vector2 worldCenterPosOnZ = Camera2d.GetLocationOnHorizPlane(cam.GetMouseRay(new Vector2(graphics.GraphicsDevice.Viewport.Width / 2, graphics.GraphicsDevice.Viewport.Height / 2)), 0);
            Vector2 diff = worldMousePosOnZ - worldCenterPosOnZ;
            cam.Pos += zoomAmt * diff / recenterSensitivity;
        }

        /// <summary>
        /// Pan distance shrinks as zoom grows.
        /// </summary>
        protected float moveFactor(Camera2d cam) => 1 / cam.Zoom;

        internal abstract Editable GetClosestHoveredObject(Ray ray, City city, Performance perf);
        internal abstract void HandleKeys_MoveZoomAndTime(Microsoft.Xna.Framework.Input.Keys[] keys, City City, Camera2d cam, double elapsedMs, Vector2 worldMousePos);
        internal abstract void HandleScrollWheel(int scrollDelta, Camera2d cam, Vector2 worldMousePos);
        internal void SetGraphics(GraphicsDeviceManager graphics)
        {
            this.graphics = graphics;
        }
        internal void HandleRotation(MyMouseState currentMouseState, Camera2d cam, bool middleButtonPressed)
        {
            if (middleButtonPressed)
            {
                // Rotation and tilt follow the pixel movement since the last call. Dragging 100 px
                // right lowers Rotation by 0.1.
                float diffX = (currentMouseState.X - prevMouseState.X);
                float diffY = (currentMouseState.Y - prevMouseState.Y);
                cam.Rotation -= diffX * rotationChangeFactor;
                cam.Tilt += diffY * tiltChangeFactor;
            }
            // The previous mouse state is updated even when the button is not held, so the first
            // frame of a drag measures only its own movement.
            prevMouseState = currentMouseState;
        }

        internal abstract void DrawStatic(City city, VertexManager staticVertices, NonNullHashSet<Editable> requiresUndraw, bool displayModeChanged, Performance perf);
        internal abstract Tuple<string, List<IContextItem>> DrawHoveredAndAddContextMenus(City city, VertexManager userVertices, GameMode activeMode);
        internal abstract void DrawChanging(City city, CarManager carMgr, VertexManager userVertices, Microsoft.Xna.Framework.Input.Keys[] keys, bool drawAccelMarker, GameMode activeMode, Performance perf, Vector2 worldMousePos);

        public void InitTreeRoot()
        {
            rootNodes = getRootNodes();
        }
        public Dictionary<Type, ITreeNode> RootNodes => rootNodes;
        protected abstract Dictionary<Type, ITreeNode> getRootNodes();
    }
}
