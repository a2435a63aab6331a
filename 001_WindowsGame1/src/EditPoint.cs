/*
 * A draggable handle shown as a small circle at a world position. It counts as hovered when the
 * mouse is within 3 units of it. StartMove stores the offset between the mouse and the handle.
 * Update then reports NewLocation minus that offset through LocationChanged, so the handle does
 * not jump onto the cursor. NewLocation must be set before Update is called, and Update leaves
 * OriginalLocation unchanged.
 */
using Microsoft.Xna.Framework;
using System;

namespace WindowsGame1
{
    public class EditPoint
    {
        public Vector2 OriginalLocation;
        public Vector2 NewLocation;
        /// <summary>
        /// Mouse-to-handle offset captured by StartMove. For example, a handle at (10,10) grabbed
        /// with the mouse at (12,10) gives (2,0). A NewLocation of (20,10) is then reported as
        /// (18,10).
        /// </summary>
        private Vector2 offset;

        public EditPoint(Vector2 location, EventHandler<EditPointEventArgs> handler)
        {
            OriginalLocation = location;
            LocationChanged += handler;
            Visible = true;
            // Default hit test. It can be replaced through the internal setter.
            HoverTest = () => Vector2.Distance(Game1.WorldMousePos, OriginalLocation) < 3;
            Priority = default;
            Color = Color.Red;
        }

        public bool Visible { get; internal set; }

        public Func<bool> HoverTest { get; internal set; }

        /// <summary>
        /// If two edit points overlap, the higher priority one wins
        /// </summary>
        public int Priority { get; internal set; }

        public Color Color { get; internal set; }

        public event EventHandler<EditPointEventArgs> LocationChanged;

        public event Action MoveStarted;

        public event EventHandler<EditPointEndMoveEventArgs> MoveEnded;

        public void Update()
        {
            LocationChanged?.Invoke(this, new EditPointEventArgs(NewLocation - offset));
        }

        internal void StartMove()
        {
            offset = Game1.WorldMousePos - OriginalLocation;
            MoveStarted?.Invoke();
        }

        internal void EndMove()
        {
            // Always reports the end of a move as user-requested.
            MoveEnded?.Invoke(this, new EditPointEndMoveEventArgs(true));
        }

        public void Draw(VertexManager vertices)
        {
            vertices.Add(ShapeHelper.Circle(OriginalLocation, radius: 3, color: Color, width: 1f, elevation: 2));
        }
    }

    public class EditPointEndMoveEventArgs : EventArgs
    {
        public EditPointEndMoveEventArgs(bool userRequested)
        {
            UserRequested = userRequested;
        }

        public bool UserRequested { get; }
    }

    public class EditPointEventArgs : EventArgs
    {
        public Vector2 NewLocation;

        public EditPointEventArgs(Vector2 newLoc)
        {
            NewLocation = newLoc;
        }
    }
}
