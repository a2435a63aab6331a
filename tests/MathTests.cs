using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.TestData;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Picking (Camera2d) and the geometry rules of MyMath that the editor rests on.
    /// The camera needs a graphics device, so these tests make a game window (run under Xvfb).
    /// </summary>
    public class MathTests
    {
        const int Width = 800, Height = 600;

        // Half the visible ground height at CamHeight 500 with the camera's 45° field of view.
        static readonly float halfSpan = 500 * (float)Math.Tan(Math.PI / 8);

        static Vector2 groundUnderPixel(Camera2d cam, float x, float y)
        {
            return Camera2d.GetLocationOnHorizPlane(cam.GetMouseRay(new Vector2(x, y)), 0);
        }

        static void assertNear(Vector2 expected, Vector2 actual)
        {
            Assert.True(Vector2.Distance(expected, actual) < 0.05f, $"expected {expected}, got {actual}");
        }

        static void withCamera(Action<Camera2d> test)
        {
            using (var game = new Game())
            {
                var graphics = new GraphicsDeviceManager(game);
                graphics.PreferredBackBufferWidth = Width;
                graphics.PreferredBackBufferHeight = Height;
                graphics.ApplyChanges();
                var cam = new Camera2d(graphics.GraphicsDevice, Width, Height);
                cam.Pos = new Vector2(100, 50);
                cam.Zoom = 2;
                test(cam);
            }
        }

        [Fact]
        public void MouseRayFindsTheGroundUnderThePointer()
        {
            withCamera(cam =>
            {
                assertNear(new Vector2(100, 50), groundUnderPixel(cam, Width / 2, Height / 2));
                // Screen up is world +Y, screen right is world +X.
                assertNear(new Vector2(100, 50 + halfSpan), groundUnderPixel(cam, Width / 2, 0));
                assertNear(new Vector2(100 + halfSpan * Width / Height, 50), groundUnderPixel(cam, Width, Height / 2));
            });
        }

        [Fact]
        public void RotationAndTiltTurnAndPushTheView()
        {
            withCamera(cam =>
            {
                // A quarter turn makes world +X the screen's up.
                cam.Rotation = Math.PI / 2;
                assertNear(new Vector2(100 + halfSpan, 50), groundUnderPixel(cam, Width / 2, 0));

                // Tilting looks ahead: the centre ray runs from the camera through the raised target.
                cam.Rotation = 0;
                cam.Tilt = Math.PI / 8;
                float d = (float)Math.Sin(Math.PI / 8) * 500;
                assertNear(new Vector2(100, 50 + d * 500 / (500 - d)), groundUnderPixel(cam, Width / 2, Height / 2));
            });
        }

        [Fact]
        public void LinesMeetUnlessParallelOrTooFar()
        {
            Assert.Equal(new Vector2(2, 2), MyMath.GetIntersectionOfLines(new Vector2(0, 0), new Vector2(1, 1), new Vector2(4, 0), new Vector2(-1, 1)));
            Assert.Null(MyMath.GetIntersectionOfLines(new Vector2(0, 0), new Vector2(1, 1), new Vector2(4, 0), new Vector2(2, 2)));
            Assert.Null(MyMath.GetIntersectionOfPoints(new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1.0000001f)));
        }

        [Fact]
        public void CircleIntersectionsGiveTwoOneOrNoPoints()
        {
            var two = MyMath.FindCircleCircleIntersections(new Vector2(0, 0), 5, new Vector2(8, 0), 5);
            Assert.Equal(new[] { new Vector2(4, -3), new Vector2(4, 3) }, two.OrderBy(p => p.Y));
            Assert.Equal(new[] { new Vector2(1, 0) }, MyMath.FindCircleCircleIntersections(new Vector2(0, 0), 1, new Vector2(2, 0), 1));
            Assert.Empty(MyMath.FindCircleCircleIntersections(new Vector2(0, 0), 1, new Vector2(5, 0), 1));
            Assert.Empty(MyMath.FindCircleCircleIntersections(new Vector2(0, 0), 5, new Vector2(1, 0), 1));
        }

        [Fact]
        public void SegmentKeepsOnlyCircleHitsNearIt()
        {
            // The infinite line meets the circle at y = ±5; the segment reaches only y = -5 (and 1.2 past its end is too far).
            assertNear(new Vector2(0, -5), Assert.Single(MyMath.FindLineSegCircleIntersections(new Vector2(0, 0), 5, new Vector2(0, -10), new Vector2(0, 3.8f))));
            Assert.Equal(2, MyMath.FindLineSegCircleIntersections(new Vector2(0, 0), 5, new Vector2(0, -10), new Vector2(0, 4.9f)).Count);
        }

        [Fact]
        public void PolygonContainsInsideVerticesAndBottomEdge()
        {
            var square = new List<Vector2> { new Vector2(0, 0), new Vector2(10, 0), new Vector2(10, 10), new Vector2(0, 10) };
            Assert.True(MyMath.IsInPolygon(square, new Vector2(5, 5)));
            Assert.True(MyMath.IsInPolygon(square, new Vector2(10, 10)));
            Assert.True(MyMath.IsInPolygon(square, new Vector2(5, 0)));
            Assert.False(MyMath.IsInPolygon(square, new Vector2(15, 5)));
            Assert.False(MyMath.IsInPolygon(square, new Vector2(5, -1)));
        }

        [Fact]
        public void IntersectionIsPickedOnlyByARayHeadingForIt()
        {
            Intersection isec = new TIntersection().GetSample().Intersections.First();
            Vector2 center = isec.GetCenter().Value;
            // Starts 10 beside the intersection, just above the ground, and slopes down towards it or away.
            var origin = new Vector3(center.X + 10, center.Y, 2);
            Assert.NotNull(isec.HitTest(new Ray(origin, new Vector3(-1, 0, -0.05f))));
            Assert.Null(isec.HitTest(new Ray(origin, new Vector3(1, 0, -0.05f))));
        }
    }
}
