using Microsoft.Xna.Framework;
using System;

namespace WindowsGame1.CityXaml_1_0_7
{
    /// <summary>
    /// One car: its driving parameters for the Intelligent Driver Model and its State on a lane
    /// segment. Distances are in metres, speeds in m/s and accelerations in m/s^2.
    /// </summary>
    public class Vehicle : Editable
    {
        /// <summary>
        /// Size of the single car mesh that CarManager draws for every vehicle.
        /// </summary>
        public const float StaticLength = 4.5f;
        public const float Width = 1.9f;
        public const float Height = 1.5f;
        /// <summary>
        /// Half the height plus a little, so the body sits above the lane markings.
        /// </summary>
        public const float Elevation_CenterOfCar = Height / 2f + 0.2f;

        public bool DebugTrigger;

        public Vehicle()
        {
            State = new VehicleState(this);
        }

        public Vehicle(City c) : base(c)
        {
            ID = c?.GetNextID(typeof(Vehicle));
            State = new VehicleState(this);
        }

        public VehicleState State { get; set; }

        /// <summary>
        /// The front of the car is at State.DistOnControllingLs and its back one Length behind.
        /// </summary>
        public float Length { get; set; } = StaticLength;
        /// <summary>
        /// Minimum gap to the car in front when stopped (IDM s0).
        /// </summary>
        public float SpaceGap { get; set; } = 2.0f;
        /// <summary>
        /// Desired time headway to the car in front (IDM T), in seconds.
        /// </summary>
        public float TimeGap { get; set; } = 1.5f;
        public float MaxLinearAccel { get; set; } = 1.5f;
        /// <summary>
        /// Comfortable braking (IDM b).
        /// </summary>
        public float ComfDeceleration { get; set; } = 3.0f;
        /// <summary>
        /// Caps the speed on a curve of radius R at sqrt(R * MaxCentripetalAccel).
        /// </summary>
        public float MaxCentripetalAccel { get; set; } = 3.0f;
        /// <summary>
        /// Desired speed as a factor of the speed limit, 1 being the limit itself.
        /// </summary>
        public float MaxSpeedPctOfLimit { get; set; } = 1.0f;

        /// <summary>
        /// Runs on the worker threads of the vehicle drawing pass, so it only adds to the car and
        /// vertex managers, which both lock. The colour goes from green at the speed limit to red
        /// when stopped.
        /// </summary>
        public void Draw(VertexManager mgr, CarManager carMgr, bool drawAccelMarker)
        {
            Vector2 tan = State.Tan;
            double limit = State.ControllingLs.RoadSeg.Attributes.SpeedLimit;
            float slowness = limit > 0 ? 1 - MathHelper.Clamp((float)(State.Speed / limit), 0, 1) : 0;
            Color color = ColorHelper.MultiLerp(slowness, ColorHelper.GreenYellowRed);

            carMgr.DrawCar(tan, color, new Vector3(State.Center, Elevation_CenterOfCar));

            if (drawAccelMarker)
            {
                // A line from the front along the heading, one metre per m/s^2: green when
                // speeding up, red when braking.
                Vector2 front = State.FrontCenter;
                float accel = (float)State.Acceleration;
                mgr.Add(ShapeHelper.LineCentered(front, front + tan * accel, accel >= 0 ? Color.Green : Color.Red, 0.3f, Elevation_CenterOfCar + Height / 2f + 0.1f));
            }
        }

        public override void DrawHovered(VertexManager userVertices)
        {
            userVertices.Add(outline(Color.LightSeaGreen));
        }

        public override void DrawSelected(VertexManager userVertices)
        {
            userVertices.Add(outline(Color.LightGreen));
        }

        /// <summary>
        /// A rectangle a little larger than the car, drawn on the road under it.
        /// </summary>
        private System.Collections.Generic.IEnumerable<VertexPositionNormalColor> outline(Color color)
        {
            const float margin = 0.5f;
            Vector2 tan = State.Tan;
            Vector2 side = State.Normal * (Width / 2f + margin);
            Vector2 back = State.BackCenter - tan * margin;
            Vector2 front = State.FrontCenter + tan * margin;
            return ShapeHelper.Quad(back - side, front - side, front + side, back + side, color, 0.2f);
        }

        /// <summary>
        /// Picks on the roof plane, which is above the pavement, so a car wins over the road under
        /// it. The hit must fall inside the car's footprint around State.Center.
        /// </summary>
        public override HitTestResult HitTest(Ray mouseRay)
        {
            float roof = Elevation_CenterOfCar + Height / 2f;
            float? distOnRay = mouseRay.Intersects(new Plane(new Vector3(0, 0, 1), -roof));
            if (distOnRay == null)
            {
                return null;
            }

            Vector3 hit = mouseRay.Position + mouseRay.Direction * distOnRay.Value;
            Vector2 offset = new Vector2(hit.X, hit.Y) - State.Center;
            Vector2 tan = State.Tan;
            Vector2 normal = State.Normal;
            float along = offset.X * tan.X + offset.Y * tan.Y;
            float across = offset.X * normal.X + offset.Y * normal.Y;

            if (Math.Abs(along) <= Length / 2f && Math.Abs(across) <= Width / 2f)
            {
                return new HitTestResult(hit, distOnRay.Value);
            }
            return null;
        }
    }
}
