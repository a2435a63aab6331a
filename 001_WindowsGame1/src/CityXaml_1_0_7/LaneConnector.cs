/*
 * CrossingInfo maps the lanes of a source road segment to those of a destination segment, using
 * two lane filters and a mapping method, and owns a list of segment pairs that it draws and
 * hit-tests. CrossingInfoList and CrossingPairList replace Add, Remove and Clear with `new`
 * versions that record added or removed segments in the city's RoadChanges and flag redraw or
 * undraw. Because these methods hide rather than override, calls through a plain List<T> reference
 * skip that bookkeeping. CircularArc holds two endpoints and a curvature control point and
 * converts them into a RenderingGeometry of center, radius and angles.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.ComponentModel;


namespace WindowsGame1.CityXaml_1_0_7
{
	public class CrossingInfo : Editable
	{
		/// <summary>
		/// Leaves filters, MappingMethod and ID unset and gives the pair list no city, so its Add
		/// and Remove skip RoadChanges until SetCity is called.
		/// </summary>
		public CrossingInfo()
		{
			CrossingPairs = new CrossingPairList();
		}
		public CrossingInfo(City c) : base(c)
		{
			SrcFilter = new AllFilter();
			DestFilter = new AllFilter();
			CrossingPairs = new CrossingPairList(c);
			// ID stays null when no city is given.
			ID = c?.GetNextID(typeof(CrossingInfo));
		}

		public RoadSeg Src { get; set; }

		public LaneFilter SrcFilter { get; set; }

		public CrossingPairList CrossingPairs { get; set; }

		public RoadSeg Dest { get; set; }

		public LaneFilter DestFilter { get; set; }

		public LaneMappingMethod MappingMethod { get; set; }

		/// <summary>
		/// Needs Src, Dest, both filters and MappingMethod set; no constructor assigns
		/// MappingMethod.
		/// </summary>
		public void RunMap()
		{
			List<LaneSeg> src = SrcFilter.ApplyFilter(Src.LaneSegments).ToList();
			List<LaneSeg> dest = DestFilter.ApplyFilter(Dest.LaneSegments).ToList();
			MapResults = MappingMethod.Map(src, dest);
			// A single partition with empty From and To means nothing was mapped, so MapResults is
			// left null rather than holding that empty partition.
			if (MapResults.Count() == 1 && MapResults.First().From.Count == 0 && MapResults.First().To.Count == 0)
			{
				MapResults = null;
				return;
			}
		}

		public IEnumerable<MapPartition> MapResults { get; private set; }

		public override string ToString()
		{
			return $"{nameof(CrossingInfo)} {ID}";
		}

		public override void DrawHovered(VertexManager userVertices)
		{
			foreach (var p in CrossingPairs)
			{
				p.Item1.DrawHovered(userVertices);
				p.Item2.DrawHovered(userVertices);
			}
		}

		public override void DrawSelected(VertexManager userVertices)
		{
			foreach (var p in CrossingPairs)
			{
				p.Item1.DrawSelected(userVertices);
				p.Item2.DrawSelected(userVertices);
			}
		}

		/// <summary>
		/// Returns the closest hit by Distance across both segments of every pair; on ties the
		/// earlier hit is kept, and the result is null when nothing is hit.
		/// </summary>
		public override HitTestResult HitTest(Ray mouseRay)
		{
			HitTestResult ret = null;
			foreach (SegPair w in CrossingPairs)
			{
				HitTestResult wpHit1 = w.Item1.HitTest(mouseRay);
				if (wpHit1 != null)
				{
					if (ret == null || wpHit1.Distance < ret.Distance)
					{
						ret = wpHit1;
					}
				}
				HitTestResult wpHit2 = w.Item2.HitTest(mouseRay);
				if (wpHit2 != null)
				{
					if (ret == null || wpHit2.Distance < ret.Distance)
					{
						ret = wpHit2;
					}
				}
			}
			return ret;
		}
	}

	public class CrossingInfoList : List<CrossingInfo>
	{
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public Intersection Parent { get; set; }

		public CrossingInfoList() { }

		public CrossingInfoList(Intersection parent)
		{
			Parent = parent;
		}

		/// <summary>
		/// Parent and Parent.City must be non-null, which the parameterless constructor does not
		/// ensure. Each pair's segments are claimed by this intersection and reported as added
		/// before the crossing is stored.
		/// </summary>
		new public void Add(CrossingInfo value)
		{
			foreach (var w in value.CrossingPairs)
			{
				w.Item1.ParentRouter = Parent;
				w.Item2.ParentRouter = Parent;

				Parent.City.RoadChanges.AddedRoadSegs.Add(w.Item1);
				Parent.City.RoadChanges.AddedRoadSegs.Add(w.Item2);
				w.Item1.NeedsRedraw = true;
				w.Item2.NeedsRedraw = true;
			}
			base.Add(value);
		}

		/// <summary>
		/// Does nothing and returns false for an item that is not in the list; otherwise it
		/// detaches each segment from the intersection, reports it as removed and queues an undraw.
		/// </summary>
		new public bool Remove(CrossingInfo value)
		{
			if (Contains(value))
			{
				foreach (var w in value.CrossingPairs)
				{
					w.Item1.ParentRouter = null;
					w.Item2.ParentRouter = null;
					Parent.City.RoadChanges.RemovedRoadSegs.Add(w.Item1);
					Parent.City.RoadChanges.RemovedRoadSegs.Add(w.Item2);
					Parent.City.ReportRequiresUndraw(w.Item1);
					Parent.City.ReportRequiresUndraw(w.Item2);
				}
				Parent.NeedsRedraw = true;
				return base.Remove(value);
			}
			return false;
		}

		new public void Clear()
		{
			// Removing the first item repeatedly sends every item through the bookkeeping in
			// Remove.
			while (this.Count > 0)
			{
				Remove(this[0]);
			}
		}
	}

	public class CrossingPairList : List<SegPair>
	{
		private City city;
		public CrossingPairList() { }

		public CrossingPairList(City c)
		{
			city = c;
		}

		public void SetCity(City c)
		{
			city = c;
		}

		new public void Add(SegPair value)
		{
			// Without a city, the segments are still flagged for redraw but not recorded as added.
			city?.RoadChanges.AddedRoadSegs.Add(value.Item1);
			city?.RoadChanges.AddedRoadSegs.Add(value.Item2);
			value.Item1.NeedsRedraw = true;
			value.Item2.NeedsRedraw = true;
			base.Add(value);
		}

		/// <summary>
		/// Unlike CrossingInfoList.Remove, this leaves each segment's ParentRouter untouched.
		/// </summary>
		new public bool Remove(SegPair value)
		{
			if (Contains(value))
			{
				city?.RoadChanges.RemovedRoadSegs.Add(value.Item1);
				city?.RoadChanges.RemovedRoadSegs.Add(value.Item2);

				city?.ReportRequiresUndraw(value.Item1);
				city?.ReportRequiresUndraw(value.Item2);
				return base.Remove(value);
			}
			return false;
		}

		new public void Clear()
		{
			while (this.Count > 0)
			{
				Remove(this[0]);
			}
		}
	}

	public abstract class EditingGeometry
	{
		protected EditingGeometry()
		{
		}
	}

	public class CircularArc : EditingGeometry
	{
		private Vector2 _coord1;
		private Vector2 _coord2;
		private Vector2 _ccp;

		public Vector2 Coord1
		{
			get
			{
				return _coord1;
			}
			set
			{
				_coord1 = value;
			}
		}

		public Vector2 Coord2
		{
			get
			{
				return _coord2;
			}
			set
			{
				_coord2 = value;
			}
		}

		public Vector2 CurvatureCtrlPt
		{
			get
			{
				return _ccp;
			}
			set
			{
				_ccp = value;
			}
		}

		public Vector2 Tan1
		{
			get
			{
				Vector2 ret = CurvatureCtrlPt - Coord1;
				ret.Normalize();
				return ret;
			}
		}

		public Vector2 Tan2
		{
			get
			{
				Vector2 ret = Coord2 - CurvatureCtrlPt;
				ret.Normalize();
				return ret;
			}
		}

		public Vector2 Normal1
		{
			get
			{
				Vector2 tan = Tan1;
				// Rotates the unit tangent 90° counterclockwise, e.g. (1,0) becomes (0,1).
				return new Vector2(-tan.Y, tan.X);
			}
		}

		public Vector2 Normal2
		{
			get
			{
				Vector2 tan = Tan2;
				return new Vector2(-tan.Y, tan.X);
			}
		}

		internal CircularArc Clone()
		{
			return new CircularArc() { Coord1 = this.Coord1, Coord2 = this.Coord2, CurvatureCtrlPt = this.CurvatureCtrlPt };
		}

		public override string ToString()
		{
			return string.Format("Coord1 = {0}, Coord2 = {1}, Ccp = {2}", this.Coord1, this.Coord2, this.CurvatureCtrlPt);
		}

		internal RenderingGeometry GetRenderingGeom()
		{
			RenderingGeometry geom = new RenderingGeometry();

			// The center is where the lines along both endpoint normals meet; it is null when they
			// are parallel, as when the control point lies on the line through both endpoints.
			Vector2? center = MyMath.GetIntersectionOfPoints(Coord1, Coord1 + Normal1, Coord2, Coord2 + Normal2);
			if (center == null)
			{
				// Normals are parallel: place the center far away along the bisector.
				Vector2 mid = (Coord1 + Coord2) / 2f;
				Vector2 dir = Coord2 - Coord1;
				float len = dir.Length();
				dir.Normalize();
				Vector2 biNormal = new Vector2(dir.Y, -dir.X);
				// Pushes the center 1000 chord lengths away so the arc is almost straight.
				// Example: Coord1 (0,0), Coord2 (10,0) give mid (5,0), biNormal (0,-1), center
				// (5,-10000).
				center = mid + biNormal * len * 1000f;
			}
			geom.Center = center.Value;
			// Averages both endpoint distances because the computed center need not be equidistant
			// from them.
			geom.Radius = (Vector2.Distance(geom.Center, Coord1) + Vector2.Distance(geom.Center, Coord2)) / 2f;
			double startAngle = Math.Atan2(Coord1.Y - geom.Center.Y, Coord1.X - geom.Center.X);
			double endAngle = Math.Atan2(Coord2.Y - geom.Center.Y, Coord2.X - geom.Center.X);
			// Atan2 returns values in (-π, π], so one angle is shifted by 2π to keep the arc on
			// the short side. Example: start 2.97, end -2.97 differ by 5.94, so start becomes
			// -3.31 and the span is 0.35.
			if (startAngle - endAngle > Math.PI)
			{
				startAngle -= 2 * Math.PI;
			}
			if (endAngle - startAngle > Math.PI)
			{
				endAngle -= 2 * Math.PI;
			}
			geom.StartAngle = startAngle;
			geom.EndAngle = endAngle;
			return geom;
		}
	}

	/// <summary>
	/// StartAngle and EndAngle are in radians, measured around Center as produced by
	/// GetRenderingGeom.
	/// </summary>
	public class RenderingGeometry
	{
		public Vector2 Center;
		public double Radius;
		public double StartAngle;
		public double EndAngle;

		public override string ToString()
		{
			return string.Format("Center = {0}, Radius = {1}, StartAngle = {2}, EndAngle = {3}", Center, Radius, StartAngle, EndAngle);
		}
	}
}
