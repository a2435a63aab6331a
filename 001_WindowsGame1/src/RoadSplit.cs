using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;

namespace WindowsGame1
{
    public class RoadSplit
    {
		public class StartOrEnd_YesSplitResult : ReversibleAction
		{
			public RoadSeg otherRs;
			public RoadSeg otherRs_split1;
			public RoadSeg otherRs_split2;
			public Road otherRoad;

			public Intersection NewI;



			public override void EffectuateChanges()
			{
				otherRoad.Segments.Remove(otherRs);
				otherRoad.Segments.Add(otherRs_split1);
				otherRoad.Segments.Add(otherRs_split2);

				// it probably makes sense to assume that the first new RS goes from start to middle, and second from middle to end.
				otherRs_split1.EndpointA = otherRs.EndpointA;
				otherRs_split2.EndpointB = otherRs.EndpointB;
				otherRs.EndpointA?.NotifyOfReplacement(otherRs, otherRs_split1);
				otherRs.EndpointB?.NotifyOfReplacement(otherRs, otherRs_split2);

				otherRs.City.Intersections.Add(NewI);
				otherRs_split1.EndpointB = NewI;
				otherRs_split2.EndpointA = NewI;

			}

			public override void ReverseChanges()
			{
				otherRoad.Segments.Remove(otherRs_split1);
				otherRoad.Segments.Remove(otherRs_split2);
				otherRoad.Segments.Add(otherRs);

				// Undo restores the segment lists and notifications but leaves the endpoints on
				// the split pieces unchanged. The pieces are asked for the junctions, as a portal
				// unlinked the original when it took a piece.
				otherRs.City.Intersections.Remove(NewI);
				otherRs_split1.EndpointA?.NotifyOfReplacement(otherRs_split1, otherRs);
				otherRs_split2.EndpointB?.NotifyOfReplacement(otherRs_split2, otherRs);
			}
		}


        #region Middle case

		public class Middle_NoSplitResult : ReversibleAction
		{
			public Road Road;
			public RoadSeg Seg;

			public override void EffectuateChanges()
			{
				Road.Segments.Add(Seg);
			}

			public override void ReverseChanges()
			{
				Road.Segments.Remove(Seg);
			}

		}


		public class Middle_YesSplitResult : ReversibleAction
		{

			public ReplacementEntry ForNewSeg;
			public List<ReplacementEntry> ForExistingSegs; // not all existing segs will be split into two
			public List<Intersection> NewIntersections;

			public Middle_YesSplitResult()
			{
				ForNewSeg = new ReplacementEntry();
				ForExistingSegs = new List<ReplacementEntry>();
				NewIntersections = new List<Intersection>();
			}

			public override void EffectuateChanges()
			{
				// Only clear periods have replacement segments. Conflict periods map to null and
				// are skipped, leaving a gap that the intersection bridges.
				ForNewSeg.Road.Segments.Remove(ForNewSeg.OriginalSeg);
				ForNewSeg.Road.Segments.AddRange(from pair in ForNewSeg.ReplacementSegs where pair.Key.IsClear select pair.Value);

				foreach(ReplacementEntry entry in ForExistingSegs)
				{
					entry.Road.Segments.Remove(entry.OriginalSeg);
					entry.Road.Segments.AddRange(from pair in entry.ReplacementSegs where pair.Key.IsClear select pair.Value);

					// The first and last replacements by Start take over the original endpoints.
					// Either one is null when the segment begins or ends inside a conflict, and
					// the neighbour is then told the replacement is null.
					var list = entry.ReplacementSegs.OrderBy((KeyValuePair<Period, RoadSeg> pair) => pair.Key.Start).ToList();
					RoadSeg firstReplacement = list[0].Value;
					RoadSeg lastReplacement = list[list.Count - 1].Value;
					// Endpoints are copied before the neighbours are notified, so the new pieces
					// already point at the old junctions.
					if (firstReplacement != null)
						firstReplacement.EndpointA = entry.OriginalSeg.EndpointA;
					if (lastReplacement != null)
						lastReplacement.EndpointB = entry.OriginalSeg.EndpointB;

					entry.OriginalSeg.EndpointA?.NotifyOfReplacement(entry.OriginalSeg, firstReplacement);
					entry.OriginalSeg.EndpointB?.NotifyOfReplacement(entry.OriginalSeg, lastReplacement);
				}

				// Intersections are added last, after every segment is in place.
				foreach(Intersection intersection in NewIntersections)
					this.ForNewSeg.OriginalSeg.City.Intersections.Add(intersection);
			}

			public override void ReverseChanges()
			{
				// Undo runs in the reverse order of EffectuateChanges: intersections first, then
				// segments.
				foreach (Intersection intersection in NewIntersections)
					this.ForNewSeg.OriginalSeg.City.Intersections.Remove(intersection);

				ForNewSeg.Road.Segments.RemoveRange(from pair in ForNewSeg.ReplacementSegs where pair.Key.IsClear select pair.Value);

				foreach (ReplacementEntry entry in ForExistingSegs)
				{
					entry.Road.Segments.RemoveRange(from pair in entry.ReplacementSegs where pair.Key.IsClear select pair.Value);
					entry.Road.Segments.Add(entry.OriginalSeg);

					var list = entry.ReplacementSegs.OrderBy((KeyValuePair<Period, RoadSeg> pair) => pair.Key.Start).ToList();
					RoadSeg firstReplacement = list[0].Value;
					RoadSeg lastReplacement = list[list.Count - 1].Value;

					// The replacements are asked for the junctions, as a portal unlinked the original
					// when it took the replacement. A neighbouring fan that was told the replacement
					// is null dropped the original, so the original is linked into it again.
					if (firstReplacement != null)
						firstReplacement.EndpointA?.NotifyOfReplacement(firstReplacement, entry.OriginalSeg);
					else if (entry.OriginalSeg.EndpointA is SegFan)
						foreach (RoadSeg before in (entry.OriginalSeg.EndpointA as SegFan).ToList())
							RoadSeg.LinkRoadSegsWithFanIfAppropriate(before, entry.OriginalSeg);
					if (lastReplacement != null)
						lastReplacement.EndpointB?.NotifyOfReplacement(lastReplacement, entry.OriginalSeg);
					else if (entry.OriginalSeg.EndpointB is SegFan)
						foreach (RoadSeg after in (entry.OriginalSeg.EndpointB as SegFan).ToList())
							RoadSeg.LinkRoadSegsWithFanIfAppropriate(entry.OriginalSeg, after);
				}
			}
		}

		public class ReplacementEntry
		{
			public Road Road;
			public RoadSeg OriginalSeg;
			public Dictionary<Period, RoadSeg> ReplacementSegs;

			public ReplacementEntry()
			{
				ReplacementSegs = new Dictionary<Period, RoadSeg>();
			}
		}


		public static ReversibleAction SplitNewRoadInMiddleAtExistingRoads(Road road, RoadSeg seg, IEnumerable<RoadSeg> exclude)
		{
			// In order to get the current setup working, first find all intersections and assign each an edge.
			PeriodLists lists = GetCombinedClearPeriods(seg, null, exclude);

			// if there are no conflicts, then no splitting needed, so just add and exit
			if (lists.Existing.Count == 0 && lists.New.Count == 1 && lists.New[0].IsClear)
			{
				return new Middle_NoSplitResult() { Road = road, Seg = seg };
			}

			// there are conflicts, so need to split at least one, possibly more

			Middle_YesSplitResult result = new Middle_YesSplitResult();
			result.ForNewSeg.OriginalSeg = seg;
			result.ForNewSeg.Road = road;

			MustCombine must = new MustCombine();

			// Iterate over each resulting portion of the new seg and turn them into segments.
			foreach(Period pt in lists.New)
				helper(pt, result.ForNewSeg, must);
			setEndpoints(result.ForNewSeg);

			// Iterate over each existing seg that could possibly be affected, and split/transform as necessary.
			foreach(KeyValuePair<RoadSeg, List<Period>> pair in lists.Existing) 
			{
				var entry = new ReplacementEntry()
				{
					OriginalSeg = pair.Key,
					Road = pair.Key.ParentRouter as Road
				};
				foreach (Period period in pair.Value)
					helper(period, entry, must);
				setEndpoints(entry);
				result.ForExistingSegs.Add(entry);
			}

			// At this point, we have all segs, and everywhere result.OriginalSeg is conflicting, we have split both.
			// Now we need to associate roads at all the intersections created by all this fun.
			Intersection I = new Intersection(seg.City);
			IEnumerable<ReplacementEntry> allEntries = result.ForExistingSegs.Concat(new ReplacementEntry[] { result.ForNewSeg });
			foreach (ReplacementEntry entry in allEntries)
			{
				// Ordered by Start, a null value marks a conflict gap. The clear pieces before and
				// after it are joined through the shared intersection I.
				List<KeyValuePair<Period, RoadSeg>> sortedReplacements = entry.ReplacementSegs.OrderBy(pair => pair.Key.Start).ToList();
				for (int i = 0; i < sortedReplacements.Count; i++)
				{
					var pair = sortedReplacements[i];
					if (pair.Value == null)
					{
						var info = new CrossingInfo(seg.City);
						// A gap at either end has no piece on one side, so nothing is joined
						// there.
						if (i - 1 >= 0 && i + 1 < sortedReplacements.Count)
						{
							sortedReplacements[i - 1].Value.EndpointB = I;
							sortedReplacements[i + 1].Value.EndpointA = I;
							info.Src = sortedReplacements[i - 1].Value;
							info.Dest = sortedReplacements[i + 1].Value;
							info.MappingMethod = new ClampLeftMethod();
							// Pieces of the new segment yield to cross traffic, while the existing
							// road keeps no explicit priority.
							I.AssociateRoads(info, entry == result.ForNewSeg ? Priority.Yield : (Priority?)null);
						}
					}

					// This links the piece before the current one to the clear piece that follows
					// the matching gap on each conflicting segment, forming a turning route that
					// must yield.
					if (i > 0)
					{
						pair = sortedReplacements[i];
						foreach (RoadSeg otherRs in pair.Key.Conflicting)
						{
							// shouldn't take way too long to iterate since this should only happen at intersections
							var otherEntry = allEntries.FirstOrDefault(o => o.OriginalSeg == otherRs);
							if (otherEntry != null)
							{
								var otherReplacement = otherEntry.ReplacementSegs.FirstOrDefault(o => o.Key.Conflicting.Contains(entry.OriginalSeg) && o.Value == null);
								if (otherReplacement.Key != null)
								{
									// The 0.5 tolerance covers a clear period that starts slightly
									// before the gap's End because of floating-point drift.
									var afterConflictRepl = otherEntry.ReplacementSegs.FirstOrDefault(o => o.Key.IsClear && o.Key.Start >= otherReplacement.Key.End - .5);
									if (afterConflictRepl.Key != null && afterConflictRepl.Value != null)
									{
										sortedReplacements[i - 1].Value.EndpointB = I;
										afterConflictRepl.Value.EndpointA = I;

										var info = new CrossingInfo(seg.City) { Src = sortedReplacements[i - 1].Value, Dest = afterConflictRepl.Value };
										Tuple<LaneFilter, LaneFilter> filters = getFilters(info.Src, info.Dest);
										info.SrcFilter = filters.Item1;
										info.DestFilter = filters.Item2; 
										info.MappingMethod = new ClampLeftMethod();
										I.AssociateRoads(info, Priority.Yield);
									}
								}
							}
						}
					}
				}
			}

			result.NewIntersections.Add(I);

			result.EffectuateChanges();
			return result;
		}



		private static Tuple<LaneFilter, LaneFilter> getFilters(RoadSeg src, RoadSeg dest)
		{
			// The meeting point of the end normal of src and the start normal of dest shows which
			// side the turn bends toward. Parallel normals have no meeting point, and both
			// rightmost filters are used then.
			var maybe = MyMath.GetIntersectionOfLines(src.Coord2, src.Normal(src.Length), dest.Coord1, dest.Normal(0.0));
			if (!maybe.HasValue)
				return new Tuple<LaneFilter, LaneFilter>(new RightMostFilter(), new RightMostFilter());

			// need to know which side of the intersection each lane seg is on. Find the leftmost and rightmost relative to the intersection pt
			int minIndexSrc = src.LaneSegments.Min(ls => ls.Index);
			int maxIndexSrc = src.LaneSegments.Max(ls => ls.Index);
			int minIndexDest = dest.LaneSegments.Min(ls => ls.Index);
			int maxIndexDest = dest.LaneSegments.Max(ls => ls.Index);
			LaneSeg srcExtremeA = src.LaneSegments.First(ls => ls.Index == minIndexSrc);
			LaneSeg srcExtremeB = src.LaneSegments.First(ls => ls.Index == maxIndexSrc);
			LaneSeg destExtremeA = dest.LaneSegments.First(ls => ls.Index == minIndexDest);
			LaneSeg destExtremeB = dest.LaneSegments.First(ls => ls.Index == maxIndexDest);

			float srcADist = Vector2.Distance(maybe.Value, srcExtremeA.EndCorner());
			float srcBDist = Vector2.Distance(maybe.Value, srcExtremeB.EndCorner());

			// When the lowest-index lane of src ends closer to that meeting point, the leftmost
			// lanes are used on both sides. Otherwise the rightmost lanes are used.
			if (srcADist < srcBDist)
				return new Tuple<LaneFilter, LaneFilter>(new CityXaml_1_0_7.LeftMostFilter(), new CityXaml_1_0_7.LeftMostFilter());
			else
				return new Tuple<LaneFilter, LaneFilter>(new RightMostFilter(), new RightMostFilter());
		}

		private static void setEndpoints(RoadSplit.ReplacementEntry entry)
		{
			// Sorted by Start, the end pieces take over the original endpoints, but only when they
			// are clear pieces rather than null gaps.
			var list = entry.ReplacementSegs.OrderBy(e => e.Key.Start);
			var first = list.First();
			var last = list.Last();
			if (first.Value != null)
				first.Value.EndpointA = entry.OriginalSeg.EndpointA;
			if (last.Value != null)
				last.Value.EndpointB = entry.OriginalSeg.EndpointB;
		}

		private static void helper(Period period, ReplacementEntry entry, MustCombine must)
		{
			var seg = entry.OriginalSeg;
			// A clear period becomes a new circular arc that follows the original between the
			// period's bounds, with its tangents taken from the original at both ends.
			if (period.IsClear)
			{
				// if the period is clear, we can create a new seg for that period
				Vector2 c1 = seg.BasicLocation(period.Start);
				Vector2 t1 = seg.Tan(period.Start);
				Vector2 c2 = seg.BasicLocation(period.End);
				Vector2 t2 = seg.Tan(period.End);

				var arc = new CircularArc();
				arc.Coord1 = c1;
				arc.Coord2 = c2;
				arc.CurvatureCtrlPt = RoadSeg.GetSnappedCurvatureCtrlPointFromCoordsAndTangents(c1, t1, c2, t2);

				// and add it to the replacement list
				RoadSeg newSegPart = new RoadSeg(seg.City, arc, seg.Attributes);
				entry.ReplacementSegs.Add(period, newSegPart);
			} 
			else
			{
				// A conflict period is stored with a null value, which later code reads as a gap.
				// Its conflicting segments are registered with MustCombine.
				entry.ReplacementSegs.Add(period, null);
				if (period.Conflicting.Count > 0)
					must.RegisterCombination(period.Conflicting);
			}
		}

		/// <summary>
		/// A non-null vertices argument draws the overlap points and clear periods for debugging.
		/// Segments in exclude and the segment itself are skipped.
		/// </summary>
		public static PeriodLists GetCombinedClearPeriods(RoadSeg segCurrentlyCreating, VertexManager vertices, IEnumerable<RoadSeg> exclude)
		{
			PeriodLists result = new PeriodLists();

			List<PavementIntersectionResult> results = new List<PavementIntersectionResult>();
			List<RoadSeg> overlappingSegs = new List<RoadSeg>();
			IEnumerable<RoadSeg> allRoadSegs = segCurrentlyCreating.City.GetAllSegsInRoads();
			foreach (RoadSeg rsExisting in allRoadSegs)
			{
				if (segCurrentlyCreating == rsExisting)
					continue;
				if (exclude != null && exclude.Contains(rsExisting))
					continue;
				List<PavementIntersectionResult> newResults = getRsRsPavementIntersections(segCurrentlyCreating, rsExisting);
				if (newResults.Count != 0)
				{
					results.AddRange(newResults);
					overlappingSegs.Add(rsExisting);
					if (vertices != null)
						displayPavementIntersections(newResults, vertices);
				}
			}
			
			{
				List<Period> newPeriods = getClearPeriods(results, segCurrentlyCreating);
				// The margin of 5 is in the same length units as Period.Start and End.
				addMargin(newPeriods, 5);
				result.New = newPeriods;
				if (vertices != null)
					displayClearPeriods(segCurrentlyCreating, vertices, newPeriods, Color.LightSkyBlue);
			}
			// Periods are computed only for existing segments that produced at least one overlap
			// point.
			foreach (RoadSeg rsExisting in overlappingSegs)
			{
				List<Period> periodsForRsExisting = getClearPeriods(results, rsExisting);
				addMargin(periodsForRsExisting, 5);
				result.Existing.Add(rsExisting, periodsForRsExisting);
				if (vertices != null)
					displayClearPeriods(rsExisting, vertices, periodsForRsExisting, Color.Pink);
			}

			return result;
		}

		private static void displayPavementIntersections(List<PavementIntersectionResult> results, VertexManager vertices)
		{
			foreach (PavementIntersectionResult result in results.Where(r => r.ExistingEdge == 0))
				vertices.Add(ShapeHelper.Circle(result.Location, 1.5f, Color.Yellow, .25f, 2.0f));
			foreach (PavementIntersectionResult result in results.Where(r => r.ExistingEdge == 1))
				vertices.Add(ShapeHelper.Circle(result.Location, 1.5f, Color.Red, .25f, 2.0f));
			foreach (PavementIntersectionResult result in results.Where(r => r.ExistingEdge == 2))
				vertices.Add(ShapeHelper.Circle(result.Location, 1.5f, Color.LightBlue, .25f, 2.0f));
		}

		/// <summary>
		/// Change the start and end of each period by the given amount, going in the period's Start direction for 
		/// the Start value and in the End direction for the End value.
		/// 
		/// This probably is not perfect because, for instance, if we end up splitting the new seg into 6 parts, then
		/// splitting the existing segs into a few parts, then there's no chance that the margins used remain perfect. However,
		/// since the whole idea of margins is to provide margin for error, there's no strict need. Also, this is just the
		/// margin for the conflict check, and points that are close together but not conflicting will not have the margin
		/// applied (thus a new periods will not be created for a conflict-free segment due to the margin).
		/// </summary>
		private static void addMargin(List<Period> periods, double margin)
		{
			// A single period has no interior boundary to move.
			if (periods.Count == 1)
				return;

			List<Period> toRemove = new List<Period>();
			// Interior boundaries move so that conflict spans grow by the margin and clear spans
			// shrink by it. With margin 5, [0,40] clear, [40,60] conflict and [60,100] clear
			// become [0,35], [35,65] and [65,100]. The outer ends at 0 and the segment length
			// never move.
			for (int i = 0; i < periods.Count; i++)
			{
				if (periods[i].IsClear)
				{
					if (i != 0)
						periods[i].Start += margin;
					if (i != periods.Count - 1)
						periods[i].End -= margin;
				}
				else
				{
					if (i != 0)
						periods[i].Start -= margin;
					if (i != periods.Count - 1)
						periods[i].End += margin;
				}

				// A clear span shorter than twice the margin inverts here and is dropped.
				if (periods[i].End < periods[i].Start)
				{
					// that's a little silly, but technically it could happen
					toRemove.Add(periods[i]);
				}
			}
			foreach (Period p in toRemove)
				periods.Remove(p);

			// combine consecutive conflict segments
			for (int i = 0; i < periods.Count - 1; )
			{
				if (periods[i].End > periods[i+1].Start)
				{
					foreach (var item in periods[i + 1].Conflicting)
						periods[i].Conflicting.Add(item);
					periods[i].End = periods[i + 1].End;
					periods.RemoveAt(i + 1);
				}
				else
					i++;
			}
		}

		private static void displayClearPeriods(RoadSeg seg, VertexManager vertices, List<Period> clearPeriods, Color color)
		{
			foreach (var period in clearPeriods)
			{
				if (period.IsClear)
				{
					Vector2 start = seg.BasicLocation(period.Start) + seg.Normal(period.Start) * 3.5f;
					Vector2 end = seg.BasicLocation(period.End) + seg.Normal(period.End) * 3.5f;
					vertices.Add(ShapeHelper.LineCentered(start, end, color, 3, .25f));
				}
			}
		}

		/// <summary>
		/// Given the seg, determine where the seg can be split and the resulting segments will not cause a sigtering accident. Each of the returned periods
		/// represents a range of input values to be used in splitting the segment. All the periods are returned; if a periods IsClear field is true then the
		/// period does not overlap with the street.
		/// </summary>
		private static List<Period> getClearPeriods(List<PavementIntersectionResult> points, RoadSeg seg)
		{
			
			List<Period> list = new List<Period>();

			var orderedPoints = relevantPointsOrdered(seg, points);

			Dictionary<RoadSeg, int> dict = new Dictionary<RoadSeg, int>();

			bool currentlyClear = true;
			double lastStart = 0;
			double currentEnd = double.MinValue;

			foreach (var tuple in orderedPoints)
			{
				PavementIntersectionResult point = tuple.Item1;
				RoadSeg rs = null;
				if (seg == point.RsExisting)
					rs = point.RsNew;
				else if (seg == point.RsNew)
					rs = point.RsExisting;
				else
					throw new Exception(); // can't happen

				if (dict.ContainsKey(rs))
					dict[rs]++;
				else
					dict.Add(rs, 1);

				// The span counts as clear only when every segment seen since the last reset has
				// supplied exactly four edge points. Fewer points means its pavement still
				// overlaps this one.
				bool nowClear = dict.All(p => p.Value == 4);

				// Points reach this loop only after passing the LocationError check in
				// relevantPointsOrdered, so a result is always present there and the MaxValue
				// fallback only mirrors the ordering key.
				double currentRawDist = tuple.Item2?.BasicDist ?? double.MaxValue; // we know it is relevant

				if (nowClear != currentlyClear)
				{
					currentEnd = currentRawDist;
					// A clear span closing gets an empty conflict set. A conflict span closing
					// records every segment counted since the reset as conflicting.
					list.Add(new Period(lastStart, currentEnd,
						currentlyClear ? new HashSet<RoadSeg>() :
							toHashSet(from pair in dict select pair.Key)
					));
					lastStart = currentEnd;
					currentEnd = double.MinValue; // reset

					if(!currentlyClear)
						dict = new Dictionary<RoadSeg, int>();
				}

				currentlyClear = nowClear;
			}

			// whatever happens, last period ends at end of seg
			currentEnd = seg.Length;
			list.Add(new Period(lastStart, currentEnd, new HashSet<RoadSeg>()));

			// now combine period segments that got split but shouldn't have
			List<List<Period>> listsToCombine = new List<List<Period>>();
			// Only neighbouring pairs that touch exactly and share clearness are queued. Each pair
			// is merged on its own into one period spanning both, with the union of their
			// conflicts. The merged period is appended at the end of the list, so the list may no
			// longer be ordered by Start.
			for (int i = 0; i < list.Count - 1; i++)
			{
				if(list[i].End == list[i+1].Start && list[i].IsClear == list[i + 1].IsClear)
				{
					var newPeriodList = new List<Period>();
					newPeriodList.Add(list[i]);
					newPeriodList.Add(list[i + 1]);
					listsToCombine.Add(newPeriodList);
				}
			}
			foreach(List<Period> periods in listsToCombine)
			{
				HashSet<RoadSeg> conflicting = new HashSet<RoadSeg>();
				foreach(Period p in periods)
				{
					foreach (RoadSeg rs in p.Conflicting)
						conflicting.Add(rs);
				}
				var newPeriod = new Period(periods.Min((p1) => p1.Start), periods.Max((p1) => p1.End), conflicting);
				list.Add(newPeriod);
				foreach(Period p in periods)
					list.Remove(p);
			}


			return list;
		}

		/// <summary>
		/// Shortcut method
		/// </summary>
		private static HashSet<RoadSeg> toHashSet(IEnumerable<RoadSeg> enumerable)
		{
			HashSet<RoadSeg> h = new HashSet<RoadSeg>();
			foreach (RoadSeg item in enumerable)
				h.Add(item);
			return h;
		}

		/// <returns>Tuple item1 is the point, item2 is the result of seg.GetLaneAndDist(point.Location).</returns>
		private static List<Tuple<PavementIntersectionResult, RoadSeg.LaneAndDistResult>> relevantPointsOrdered(RoadSeg seg, List<PavementIntersectionResult> points)
		{
			var list = new List<Tuple<PavementIntersectionResult, RoadSeg.LaneAndDistResult>>();
			foreach (PavementIntersectionResult point in points)
			{
				if (seg != point.RsNew && seg != point.RsExisting)
					continue;
				var result = seg.GetLaneAndDist(point.Location);
				// Points more than 15 units from the segment's lane geometry are ignored. The rest
				// are ordered by distance along the segment.
				if(result != null && result.LocationError <= 15)
					list.Add(new Tuple<PavementIntersectionResult, RoadSeg.LaneAndDistResult>(point, result));
			}
			return list.OrderBy(tuple => tuple.Item2?.BasicDist ?? double.MaxValue).ToList();
		}

		private static List<PavementIntersectionResult> getRsRsPavementIntersections(RoadSeg rsNew, RoadSeg rsExisting)
		{
			double rawRadiusNew = rsNew.Radius;
			double rawRadiusExisting = rsExisting.Radius;

			// Edge 0 is the raw arc radius. Edge 1 is that radius offset by the pavement width in
			// the segment's Direction. Edge 2 is the straight cap across the pavement at a
			// segment's start or end.
			double adjustedRadiusNew = rsNew.Radius + rsNew.Direction * rsNew.Attributes.PavementWidth;

			double adjustedRadiusExisting = rsExisting.Radius + rsExisting.Direction * rsExisting.Attributes.PavementWidth;
			
			List<Vector2> intersRaw_Raw = MyMath.FindCircleCircleIntersections(rsNew.Center, rawRadiusNew, rsExisting.Center, rawRadiusExisting);
			List<Vector2> intersAdj_Raw = MyMath.FindCircleCircleIntersections(rsNew.Center, adjustedRadiusNew, rsExisting.Center, rawRadiusExisting);
			List<Vector2> intersRaw_Adj = MyMath.FindCircleCircleIntersections(rsNew.Center, rawRadiusNew, rsExisting.Center, adjustedRadiusExisting);
			List<Vector2> intersAdj_Adj = MyMath.FindCircleCircleIntersections(rsNew.Center, adjustedRadiusNew, rsExisting.Center, adjustedRadiusExisting);

			List<PavementIntersectionResult> results = new List<PavementIntersectionResult>();

			helper(rsNew, rsExisting, intersRaw_Raw, results, 0, 0);
			helper(rsNew, rsExisting, intersAdj_Raw, results, 0, 1);
			helper(rsNew, rsExisting, intersRaw_Adj, results, 1, 0);
			helper(rsNew, rsExisting, intersAdj_Adj, results, 1, 1);

			// These caps cross the existing segment's ends, so the existing edge is 2.
			List<Vector2> intersStartPoints = MyMath.FindLineSegCircleIntersections(rsNew.Center, (float)rawRadiusNew, rsExisting.Coord1, rsExisting.Coord1 + rsExisting.Normal(0) * rsExisting.Attributes.PavementWidth);
			List<Vector2> intersEndPoints = MyMath.FindLineSegCircleIntersections(rsNew.Center, (float)rawRadiusNew, rsExisting.Coord2, rsExisting.Coord2 + rsExisting.Normal(rsExisting.Length) * rsExisting.Attributes.PavementWidth);

			List<Vector2> intersAdjStartPoints = MyMath.FindLineSegCircleIntersections(rsNew.Center, (float)(adjustedRadiusNew), rsExisting.Coord1, rsExisting.Coord1 + rsExisting.Normal(0) * rsExisting.Attributes.PavementWidth);
			List<Vector2> intersAdjEndPoints = MyMath.FindLineSegCircleIntersections(rsNew.Center, (float)(adjustedRadiusNew), rsExisting.Coord2, rsExisting.Coord2 + rsExisting.Normal(rsExisting.Length) * rsExisting.Attributes.PavementWidth);

			helper(rsNew, rsExisting, intersStartPoints, results, 2, 0);
			helper(rsNew, rsExisting, intersEndPoints, results, 2, 0);
			helper(rsNew, rsExisting, intersAdjStartPoints, results, 2, 1);
			helper(rsNew, rsExisting, intersAdjEndPoints, results, 2, 1);


			// Here the caps cross the new segment's ends and are tested against the circles around
			// the existing segment's centre, so the creating edge is 2.
			List<Vector2> intersStartPoints_flipped = MyMath.FindLineSegCircleIntersections(rsExisting.Center, (float)(rawRadiusExisting), rsNew.Coord1, rsNew.Coord1 + rsNew.Normal(0) * rsNew.Attributes.PavementWidth);
			List<Vector2> intersEndPoints_flipped = MyMath.FindLineSegCircleIntersections(rsExisting.Center, (float)(rawRadiusExisting), rsNew.Coord2, rsNew.Coord2 + rsNew.Normal(rsNew.Length) * rsNew.Attributes.PavementWidth);

			List<Vector2> intersAdjStartPoints_flipped = MyMath.FindLineSegCircleIntersections(rsExisting.Center, (float)(adjustedRadiusExisting), rsNew.Coord1, rsNew.Coord1 + rsNew.Normal(0) * rsNew.Attributes.PavementWidth);
			List<Vector2> intersAdjEndPoints_flipped = MyMath.FindLineSegCircleIntersections(rsExisting.Center, (float)(adjustedRadiusExisting), rsNew.Coord2, rsNew.Coord2 + rsNew.Normal(rsNew.Length) * rsNew.Attributes.PavementWidth);

			helper(rsNew, rsExisting, intersStartPoints_flipped, results, 0, 2);
			helper(rsNew, rsExisting, intersEndPoints_flipped, results, 0, 2);
			helper(rsNew, rsExisting, intersAdjStartPoints_flipped, results, 1, 2);
			helper(rsNew, rsExisting, intersAdjEndPoints_flipped, results, 1, 2);

			return results;
		}

		private static void helper(RoadSeg rsNew, RoadSeg rsExisting, List<Vector2> points, List<PavementIntersectionResult> results, int existingEdge, int creatingEdge)
		{
			foreach (Vector2 pt1 in points)
			{
				// we don't want to count invalid edges
				if (rsNew.IsValidPoint(pt1) && rsExisting.IsValidPoint(pt1))
				{
					// build the result object
					results.Add(new PavementIntersectionResult(rsNew, rsExisting, pt1, existingEdge, creatingEdge));
				}
			}
		}



		/// <summary>
		/// Helper class which represents some start time (inclusive), end time (exclusive), and
		/// tells which RoadSegs might be conflicting in that time. If the hashset is empty, that means no
		/// conflicts, that is, the period is clear.
		/// </summary>
		public class Period
		{
			public Period(double start, double end, HashSet<RoadSeg> conflicting)
			{
				this.Start = start;
				this.End = end;
				this.Conflicting = conflicting;
			}

			public double Start { get; set; }
			public double End { get; set; }
			public HashSet<RoadSeg> Conflicting { get; }
			public bool IsClear { get { return Conflicting.Count == 0; } }
			public override string ToString()
			{
				return string.Format("[{0:F1}, {1:F1}]", Start, End);
			}

		}


		public class PeriodLists
		{
			public List<Period> New;
			public Dictionary<RoadSeg, List<Period>> Existing;

			public PeriodLists()
			{
				Existing = new Dictionary<RoadSeg, List<Period>>();
			}
		}


		public class MustCombine
		{
			public HashSet<HashSet<RoadSeg>> AllCombos { get; }

			internal MustCombine()
			{
				AllCombos = new HashSet<HashSet<RoadSeg>>();
			}

			/// <summary>
			/// Sets that share any segment are merged into one. A new set touching one existing set
			/// extends it in place, and a set touching several fuses them all into a single new
			/// set.
			/// </summary>
			internal void RegisterCombination(HashSet<RoadSeg> newCombo)
			{
				HashSet<HashSet<RoadSeg>> hsToRemove = new HashSet<HashSet<RoadSeg>>();
				foreach (RoadSeg rs in newCombo)
				{
					foreach (HashSet<RoadSeg> set in AllCombos.Where(hs => hs.Contains(rs)))
						hsToRemove.Add(set);
				}
				if(hsToRemove.Count == 0)
				{
					// no existing combos, so add a copy of the new one, which later sets may extend
					// without touching the caller's set. This is the simple case.
					AllCombos.Add(new HashSet<RoadSeg>(newCombo));
					return;
				}
				if(hsToRemove.Count == 1)
				{
					// there is an existing combo, so simply must extend that combo
					foreach (RoadSeg rs in newCombo)
						hsToRemove.First().Add(rs);
				}
				else
				{
					// there are multiple combos at play, so remove all and make a new one
					HashSet<RoadSeg> newSet = new HashSet<RoadSeg>();
					foreach (HashSet<RoadSeg> set in hsToRemove)
					{
						AllCombos.Remove(set);
						foreach (RoadSeg rs in set)
							newSet.Add(rs);
					}
					foreach (RoadSeg rs in newCombo)
						newSet.Add(rs);
					AllCombos.Add(newSet);
				}
			}
		}

		/// <summary>
		/// ExistingEdge and CreatingEdge use the edge codes 0, 1 and 2 that
		/// getRsRsPavementIntersections assigns.
		/// </summary>
		public class PavementIntersectionResult
		{
			public Vector2 Location { get; private set; }
			public int ExistingEdge { get; private set; }
			public int CreatingEdge { get; private set; }
			public RoadSeg RsExisting { get; private set; }
			public RoadSeg RsNew { get; private set; }

			public PavementIntersectionResult(RoadSeg rsNew, RoadSeg rsExisting, Vector2 location, int existingEdge, int creatingEdge)
			{
				Location = location;
				ExistingEdge = existingEdge;
				CreatingEdge = creatingEdge;
				RsExisting = rsExisting;
				RsNew = rsNew;
			}
		}
        #endregion
    }
}
