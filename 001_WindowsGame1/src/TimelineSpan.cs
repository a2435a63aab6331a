/*
 * Represents one timed span as a bar in a timeline view that can be drawn, highlighted on hover
 * and hit-tested with the mouse. Ticks map to X by dividing by 5000, and the thread number is used
 * directly as Y, so spans on one thread share a row. HitTest narrows the check in three steps: the
 * ray against the z = 0 plane, then a bounding sphere, then a point-in-polygon test on the bar's
 * four corners.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml.Serialization;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1 {
	public class TimelineSpan : Editable {
		public TimelineSpan(string name, long startTicks, long endTicks, Color color, int category, int thread = 0) {
			Name = name;
			StartTicks = startTicks;
			EndTicks = endTicks;
			Color = color;
			Category = category;
			Thread = thread;
		}

		public void Draw(VertexManager staticVertices) {
			staticVertices.Add(ShapeHelper.LineCentered(coord1, coord2, Color, width: width, elevation: 0f));
		}

		/// <summary>
		/// Example: StartTicks 10000, EndTicks 25000 and Thread 2 give coord1 (2, 2) and coord2 (5,
		/// 2).
		/// </summary>
		Vector2 coord1 => new Vector2(StartTicks / 5000f, Thread);

		Vector2 coord2 => new Vector2(EndTicks / 5000f, Thread);
		public Vector2 Center => (coord1 + coord2) / 2;


		public override void DrawHovered(VertexManager userVertices) {
			Color c = Color.Lerp(Color, Color.White, 0.6f);
			// Elevation 0.025 places the lightened hover bar above the base bar, which Draw puts
			// at elevation 0.
			userVertices.Add(ShapeHelper.LineCentered(coord1, coord2, c, width: width, elevation: 0.025f));
		}
		public override void DrawSelected(VertexManager userVertices) {
		}
		public string Name { get; }
		public long StartTicks { get; }
		public long EndTicks { get; }
		public Color Color { get; }
		public int Category { get; }

		public int Thread {get;}

		public override string CursorText => Name.Replace(", ", Environment.NewLine);

		float width = 1;
		/// <summary>
		/// The corners run around the bar in order, half the width above and below the centre line;
		/// for the example above they are (2, 2.5), (2, 1.5), (5, 1.5), (5, 2.5).
		/// </summary>
		internal Vector2[] GetCorners() {
			return new[]{
				new Vector2(coord1.X, coord1.Y + width/2), new Vector2(coord1.X, coord1.Y-width/2),
				new Vector2(coord2.X, coord2.Y-width/2), new Vector2(coord2.X, coord2.Y + width / 2)
					};
		}

		private BoundingSphere _sphere;
		private BoundingSphere mySphere {
			get {
				Vector2 center = (coord1 + coord2) / 2;
				// The radius is computed only while it is still zero, so it is kept after the
				// first access, but the centre is refreshed on every access.
				if (_sphere.Radius == 0) {
					Vector2 topRightCoord = new Vector2(coord2.X, coord2.Y + width / 2);
					Vector3 topRightCoord3 = new Vector3(topRightCoord.X, topRightCoord.Y, 0);
					_sphere.Radius = Vector3.Distance(_sphere.Center, topRightCoord3);
				}
				_sphere.Center.X = center.X;
				_sphere.Center.Y = center.Y;
				_sphere.Center.Z = 0;
				return _sphere;
			}
		}

		public Stats.Performance.Frame Tag { get; internal set; }

		public override HitTestResult HitTest(Ray mouseRay) {
			float? intersectionAlongRay = mouseRay.Intersects(new Plane(new Vector3(0, 0, 1f), 0));
			if (intersectionAlongRay == null)
				return null;
			if (!MyMath.IsInSphere(mySphere, mouseRay))
				return null;
			Vector3 projectedOntoScene = mouseRay.Position + mouseRay.Direction * intersectionAlongRay.Value;
			if (MyMath.IsInPolygon(GetCorners(), new Vector2(projectedOntoScene.X, projectedOntoScene.Y)))
				return new HitTestResult(projectedOntoScene, intersectionAlongRay.Value);
			return null;
		}
	}
}
