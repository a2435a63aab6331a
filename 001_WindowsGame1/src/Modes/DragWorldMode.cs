/*
 * Pans the camera by dragging. StartDrag sets Active, each Drag moves the camera opposite to the
 * pointer's motion, and EndDrag clears Active and reports whether a drag was running.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.Modes
{
    internal class DragWorldMode : GameMode
    {
        Camera2d cam;

        public DragWorldMode(CityXaml_1_0_7.City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys) { }

        public bool Active { get; private set; }

        public override bool StartDrag(Vector2 location, Keys[] keys)
        {
            Active = true;
            return true;
        }

        public override bool Drag(Vector2 prevLocation, Vector2 newLocation, Keys[] keys)
        {
            // Moving the pointer from (100, 0) to (110, 0) shifts cam.Pos by (-10, 0). SetCamera
            // must have supplied the camera before this runs.
            if (Active)
                cam.Pos += prevLocation - newLocation;
            return Active;
        }

        public override bool EndDrag(Vector2 newLocation, Keys[] keys)
        {
            bool ret = Active;
            Active = false;
            return ret;
        }

        internal void SetCamera(Camera2d cam)
        {
            this.cam = cam;
        }
    }
}
