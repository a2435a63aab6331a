/*
 * Drives a perspective camera that looks down on the xy ground plane from a height of 1000/Zoom,
 * turned by Rotation about the vertical axis and tipped forward by Tilt. View, Projection and the
 * identity World feed GetMouseRay, and GetLocationOnHorizPlane intersects the resulting rays with
 * a horizontal plane. InitView uses both to fit a bounds box on screen. StartTransition runs
 * InitView only to learn the target pose and then puts the old pose back; repeated
 * ContinueTransition calls then ease toward that target.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Linq;

namespace WindowsGame1
{
    public class Camera2d
    {
        const float initZoom = 1f;
        const float initRotation = 0f;
        const double initTilt = 0;
        private Vector2 initLocation = Vector2.Zero;
        /// <summary>
        /// How fast the zoom and rotation will transition (0-1)
        /// </summary>
        private float transitionSpeed = .001f;
        /// <summary>
        /// Current zoom value for the camera
        /// </summary>
        private float _zoom = 1.0f;
        GraphicsDevice graphicsDevice;

        private struct Position
        {
            public Vector2 Location;
            public float Zoom;
            public double Rotation;
            public double Tilt;

            /// <summary>
            /// Eases out: the raw fraction goes through sin(raw·π/2), so raw 0.5 gives about 0.707
            /// of the way, and motion is fastest at the start and slows to a stop at 1. Rotation
            /// moves straight between the two numbers, not the shorter way round the circle.
            /// </summary>
            internal static Position SineLerp(Position value1, Position value2, float amountRaw)
            {
                float amount = (float)Math.Sin(amountRaw * MathHelper.PiOver2);
                return new Position()
                {
                    Location = Vector2.Lerp(value1.Location, value2.Location, amount),
                    Zoom = MathHelper.Lerp(value1.Zoom, value2.Zoom, amount),
                    Rotation = MathHelper.Lerp((float)value1.Rotation, (float)value2.Rotation, amount),
                    Tilt = MathHelper.Lerp((float)value1.Tilt, (float)value2.Tilt, amount),
                };
            }
        }
        /// <summary>
        /// Transition endpoints. transitionAmount is null when no transition runs; otherwise it
        /// holds raw progress from 0 to 1.
        /// </summary>
        Position transitionStartPos;
        Position transitionEndPos;
        float? transitionAmount = null;


        public bool TransitionInProgress
        {
            get { return transitionAmount.HasValue; }
        }
        /// <summary>
        /// Applying InitView is how the target is computed; restoring the start pose keeps the
        /// visible camera from jumping. Each Zoom assignment along the way, in InitView's loop and
        /// in the restore, raises ZoomChanged unless it is suppressed.
        /// </summary>
        internal void StartTransition(ZoomManager.ZoomBounds bounds, int widthPixels, int heightPixels)
        {
            transitionStartPos = storePosHelper();
            InitView(bounds, widthPixels, heightPixels);
            transitionEndPos = storePosHelper();

            restorePosHelper(transitionStartPos);
            transitionAmount = 0;
        }

        /// <summary>
        /// Call only while TransitionInProgress: when transitionAmount is null the sum stays null
        /// and .Value throws. At the .001 speed, 16 ms frames add 0.016 each, about 63 frames to
        /// finish. Overshoot is clamped to 1, so the last pose is exactly the target.
        /// </summary>
        internal void ContinueTransition(float elapsedMs)
        {
            var finishedTransition = false;

            transitionAmount += elapsedMs * transitionSpeed;
            if (transitionAmount > 1)
            {
                transitionAmount = 1;
                finishedTransition = true;
            }

            var newPos = Position.SineLerp(transitionStartPos, transitionEndPos, transitionAmount.Value);
            restorePosHelper(newPos);

            if (finishedTransition)
            {
                transitionAmount = null;
            }
        }


        private void restorePosHelper(Position value)
        {
            Pos = value.Location;
            Zoom = value.Zoom;
            Rotation = value.Rotation;
            Tilt = value.Tilt;
        }


        private Position storePosHelper()
        {
            return new Position()
            {
                Rotation = Rotation,
                Location = Pos,
                Tilt = Tilt,
                Zoom = Zoom
            };
        }


        /// <summary>
        /// Centers on the box, then zooms out from 10 in 5% steps until the visible ground is 50
        /// units wider and 50 units taller than the box.
        /// </summary>
        internal void InitView(ZoomManager.ZoomBounds bounds, int widthPixels, int heightPixels)
        {
            var center = new Vector2(
                (bounds.MinX + bounds.MaxX) / 2,
                (bounds.MinY + bounds.MaxY) / 2
                );

            var unitSizeXPixels = (bounds.MaxX - bounds.MinX) / widthPixels;
            var unitSizeYPixels = (bounds.MaxY - bounds.MinY) / heightPixels;

            Tilt = initTilt;

            // A zero quotient means an axis with no extent, as in the constructor's MinX = MaxX;
            // the default pose is used instead.
            if (unitSizeXPixels == 0 || unitSizeYPixels == 0)
            {
                Zoom = initZoom;
                Rotation = initRotation;
                Pos = initLocation;
                return;
            }
            else
            {
                Rotation = 0;
                Pos = center;
                // Zoom 10 puts the camera at height 100, and each .95 step raises it by about
                // 5.3%.
                Zoom = 10f;

                var targetX = bounds.MaxX - bounds.MinX + 50;
                var targetY = bounds.MaxY - bounds.MinY + 50;

                // The loops rely on Tilt and Rotation being 0 here, so the view is straight down
                // and axis-aligned. The y loop only zooms further out, which keeps the x condition
                // met.
                var zoomRange = getActualZoomRange(widthPixels, heightPixels);
                while (zoomRange.Item1 < targetX) // x minX
                {
                    Zoom *= .95f;
                    zoomRange = getActualZoomRange(widthPixels, heightPixels);
                }
                while (zoomRange.Item2 < targetY) // y maxY
                {
                    Zoom *= .95f;
                    zoomRange = getActualZoomRange(widthPixels, heightPixels);
                }

            }
        }

        /// <summary>
        /// Casts rays through the top-left and bottom-right pixels onto z = 0. At rotation 0 the
        /// top of the screen faces +y, so the bottom-right corner has the smaller y; that is why
        /// Item2 is negated to a positive height.
        /// </summary>
        private Tuple<double, double> getActualZoomRange(int widthPixels, int heightPixels)
        {
            var cornerO = GetLocationOnHorizPlane(
                GetMouseRay(new Vector2(0, 0)),
                0);
            var cornerMax = GetLocationOnHorizPlane(
                GetMouseRay(new Vector2(widthPixels, heightPixels)),
                0);
            var deltaX = cornerMax.X - cornerO.X;
            var deltaY = -(cornerMax.Y - cornerO.Y);

            return new Tuple<double, double>(deltaX, deltaY);
        }

        public event EventHandler ZoomChanged;
        /// <summary>
        /// Get/Set Zoom
        /// </summary>
        public float Zoom
        {
            get { return _zoom; }
            set
            {
                _zoom = value;
                if (!SuppressZoomChangedEvents)
                {
                    // Raised with null sender and args, on every assignment, even when the value
                    // does not change.
                    this.ZoomChanged?.Invoke(null, null);
                }
            }
        }
        internal bool SuppressZoomChangedEvents = false;

        /// <summary>
        /// Current rotation of the camera (in radians)
        /// </summary>
        public double Rotation { get; set; }

        /// <summary>
        /// Current x/y position of camera
        /// </summary>
        public Vector2 Pos { get; set; }

        /// <summary>
        /// Returns the current transformation of the camera, as a Matrix
        /// </summary>
        public Matrix World
        {
            get
            {
                return Matrix.Identity;
            }
        }
        /// <summary>
        /// Returns the current transformation of the camera, as a Matrix
        /// </summary>
        public Matrix View
        {
            get
            {
                // At Tilt 0, dist is 0 and the camera looks straight down on Pos. At the π/4 clamp
                // with Zoom 1, the target moves about 707 units ahead in the rotation direction.
                // Because the up vector turns with Rotation, the image spins.
                float dist = (float)Math.Sin(Tilt) * CamHeight;

                var camTargetPos = new Vector3();
                camTargetPos.X = Pos.X + dist * (float)Math.Sin(Rotation);
                camTargetPos.Y = Pos.Y + dist * (float)Math.Cos(Rotation);
                camTargetPos.Z = dist;

                var camPosition = new Vector3();
                camPosition.X = Pos.X;
                camPosition.Y = Pos.Y;
                camPosition.Z = CamHeight;
                var camUp = new Vector3();
                camUp.X = (float)Math.Sin(Rotation);
                camUp.Y = (float)Math.Cos(Rotation);
                camUp.Z = 0;
                var cam = Matrix.CreateLookAt(camPosition, camTargetPos, camUp);
                return cam;
            }
        }

        private double _tilt;
        public double Tilt
        {
            get
            {
                return _tilt;
            }
            set
            {
                // Clamps to the range 0 through π/4, using the float-rounded value of π/4.
                if (value >= (float)(Math.PI / 4))
                {
                    _tilt = (float)(Math.PI / 4);
                    return;
                }
                if (value <= 0)
                {
                    _tilt = 0;
                    return;
                }
                _tilt = value;
            }
        }


        public Matrix Projection
        {
            get
            {
                float aspectRatio = (float)graphicsDevice.Viewport.Width / (float)graphicsDevice.Viewport.Height;
                var proj = Matrix.CreatePerspectiveFieldOfView(MathHelper.ToRadians(45.0f), aspectRatio, NearClippingPlane, FarClippingPlane);
                return proj;
            }
        }

        public float NearClippingPlane
        {
            get
            {
                // Near is always far/100. At Zoom 1 and Tilt 0, far is 1010 and near is 10.1.
                return FarClippingPlane / 100;
            }
        }
        public float FarClippingPlane
        {
            get
            {
                return CamHeight + 10 + 5000 * (float)Math.Sin(Tilt);
            }
        }
        public float CamHeight { get { return 1000.0f / Zoom; } }

        public Camera2d(GraphicsDevice g, int initialWidth, int initialHeight)
        {
            this.graphicsDevice = g;
            // The zero x span sends InitView down its default branch: Zoom 1, rotation 0, at the
            // origin.
            InitView(new ZoomManager.ZoomBounds { MinX = 100, MaxX = 100 }, initialWidth, initialHeight);
        }

        /// <summary>
        /// Returns the point on a horizontal plane at a certain height along the specified mouse ray.
        /// </summary>
        /// <param name="mouseRay">The ray created by the mouse, from GetMouseRay()</param>
        /// <param name="elevation">The elevation (z) of the horizontal plane, which is ideally parallel to the xy plane</param>
        /// <returns></returns>
        public static Vector2 GetLocationOnHorizPlane(Ray mouseRay, float elevation)
        {
            Vector2 mouseWorldPosition = new Vector2(0, 0);
            // A +z normal with D = −elevation gives the plane z = elevation. A ray that misses it
            // returns (0,0).
            Plane groundPlane = new Plane(new Vector3(0, 0, 1), -elevation);
            float? distance = mouseRay.Intersects(groundPlane);
            if (distance != null)
            {
                float realDistance = (float)distance;
                Vector3 mouseLocation = mouseRay.Position + mouseRay.Direction * realDistance;
                mouseWorldPosition = new Vector2(mouseLocation.X, mouseLocation.Y);
            }
            return mouseWorldPosition;
        }
        /// <summary>
        /// This returns a ray from the camera position, intersecting the given mouse position.
        /// </summary>
        /// <param name="mousePosition">Mouse position in screen space</param>
        /// <returns></returns>
        public Ray GetMouseRay(Vector2 mousePosition)
        {
            // Depths 0 and 1 are the near and far clip planes. The ray starts at the near-plane
            // point.
            Vector3 nearPoint = new Vector3(mousePosition, 0);
            Vector3 farPoint = new Vector3(mousePosition, 1);

            nearPoint = graphicsDevice.Viewport.Unproject(nearPoint, Projection, View, World);
            farPoint = graphicsDevice.Viewport.Unproject(farPoint, Projection, View, World);
            Vector3 directionVector = farPoint - nearPoint;
            directionVector.Normalize();

            Ray pickRay = new Ray(nearPoint, directionVector);
            return pickRay;
        }


    }
}
