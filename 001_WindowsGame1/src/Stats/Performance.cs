/*
 * Collects per-frame profiling timestamps from one stopwatch and turns them into colored timeline
 * spans for display and hover picking. NewFrame closes the previous frame with an end tick, opens
 * a new one, and keeps only the latest 128 frames. RecordStopwatchEvent adds start and end markers
 * for a TimedFunction to the current frame, possibly from several threads. GenerateSpans pairs
 * those markers into TimelineSpan objects relative to the oldest kept frame, and
 * DrawStaticTimeline, EditableObjects and GetClosestHoveredObject then work on that list. NewFrame
 * must run before any event is recorded, and GenerateSpans must run before the span-reading
 * members.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.Stats
{
	public class Performance
	{
		public int NumChanges { get; internal set; }

		internal void ResetChangeCount()
		{
		}

		public Queue<Frame> Frames { get { return frames; } }

		/// <summary>
		/// The stopwatch starts on the first call only, so every tick is measured from the first
		/// frame. The previous frame's EndTicks is set to the tick the new frame starts at, so
		/// frames follow each other without gaps. When a 129th frame is queued, the oldest is
		/// dropped, keeping a window of 128.
		/// </summary>
		public void NewFrame(string activeDisplayName)
		{
			if (first)
			{
				first = false;
				stopwatch.Start();
			}

			if (current != null)
			{
				current.EndTicks = stopwatch.ElapsedTicks;
			}

			current = new Frame(nextIndex, stopwatch.ElapsedTicks, activeDisplayName);

			frames.Enqueue(current);
			nextIndex++;

			if (frames.Count > 128)
			{
				frames.Dequeue();
			}
		}

		/// <summary>
		/// Stamps the event with the shared stopwatch and adds it to the current frame under
		/// lock_Events, since callers may record from several threads; thread is null when no
		/// thread id is given. NewFrame must have been called first, or current is null.
		/// </summary>
		public void RecordStopwatchEvent(TimedFunction function, FunctionStartOrEnd meaning, int? thread = null)
		{
			StopwatchEvent evt = new StopwatchEvent(function, meaning, stopwatch.ElapsedTicks, thread);

			lock (lock_Events)
			{
				current.Events.Add(evt);
			}
		}

		public enum TimedFunction
		{
			BeginDraw,
			EndDraw,

			Update_GetClosestHovered,
			Update_HandleCommands,
			Update_RelinkRoads,
			Update_CalculateNearbyVehicles,
			Update_Traffic,
			Update_GenerateAndFinalizeVehicles,
			Update_ProcessAfterActions,
			Update_GatherStatsData,

			Draw_GenerateVertices_StaticCity,
			Draw_GenerateVertices_Vehicles,
			Draw_GenerateVertices_SignalPhases,
			Draw_GenerateVertices_ModeSpecific,
			Draw_ShadowMap,
			Draw_MainEffect,
		}

		/// <summary>
		/// Builds the color table on first use. BeginDraw and EndDraw have no entry, so they get
		/// null and getSpans falls back to gray.
		/// </summary>
		private Color? getColor(TimedFunction f)
		{
			if (colorMap == null)
			{
				colorMap = new Dictionary<TimedFunction, Color>();
				colorMap.Add(TimedFunction.Update_GetClosestHovered, Color.Purple);
				colorMap.Add(TimedFunction.Update_HandleCommands, Color.MediumVioletRed);
				colorMap.Add(TimedFunction.Update_RelinkRoads, Color.Red);
				colorMap.Add(TimedFunction.Update_CalculateNearbyVehicles, Color.OrangeRed);
				colorMap.Add(TimedFunction.Update_Traffic, Color.Orange);
				colorMap.Add(TimedFunction.Update_GenerateAndFinalizeVehicles, Color.Yellow);
				colorMap.Add(TimedFunction.Update_ProcessAfterActions, Color.Green);
				colorMap.Add(TimedFunction.Update_GatherStatsData, Color.Blue);

				colorMap.Add(TimedFunction.Draw_GenerateVertices_StaticCity, Color.Pink);
				colorMap.Add(TimedFunction.Draw_GenerateVertices_Vehicles, Color.PeachPuff);
				colorMap.Add(TimedFunction.Draw_GenerateVertices_SignalPhases, Color.LightYellow);
				colorMap.Add(TimedFunction.Draw_GenerateVertices_ModeSpecific, Color.LightGreen);
				colorMap.Add(TimedFunction.Draw_ShadowMap, Color.LightBlue);
				colorMap.Add(TimedFunction.Draw_MainEffect, Color.SkyBlue);
			}

			if (colorMap.ContainsKey(f))
			{
				return colorMap[f];
			}

			return null;
		}

		public class StopwatchEvent
		{
			public TimedFunction Function;
			public FunctionStartOrEnd StartOrEnd;
			public long ElapsedTicks;
			public int? Thread;

			public StopwatchEvent(TimedFunction function, FunctionStartOrEnd meaning, long elapsedTicks, int? thread)
			{
				this.Function = function;
				this.StartOrEnd = meaning;
				this.ElapsedTicks = elapsedTicks;
				this.Thread = thread;
			}
		}

		public class Frame
		{
			public Frame(int index, long startTicks, string activeDisplayName)
			{
				this.Index = index;
				this.Events = new List<StopwatchEvent>();
				this.StartTicks = startTicks;
				// long.MinValue marks a frame that is still open. getSpans skips such frames, so
				// the newest frame only shows up after the next NewFrame closes it.
				this.EndTicks = long.MinValue;
				this.ActiveDisplayName = activeDisplayName;
			}

			public int Index { get; }
			public List<StopwatchEvent> Events { get; }
			public long StartTicks { get; }
			public long EndTicks { get; set; }
			public string ActiveDisplayName { get; }
		}

		public enum FunctionStartOrEnd
		{
			Start,
			End,
		}

		private Stopwatch stopwatch = new Stopwatch();

		private int nextIndex;
		private bool first = true;

		private Frame current;

		private Queue<Frame> frames = new Queue<Frame>();

		private object lock_Events = new object();

		private Dictionary<TimedFunction, Color> colorMap;

		/// <summary>
		/// Yields the spans one by one; spans stays null until GenerateSpans has run.
		/// </summary>
		public IEnumerable<Editable> EditableObjects
		{
			get
			{
				foreach (var span in spans)
				{
					yield return span;
				}
			}
		}

		private List<TimelineSpan> spans;

		public IEnumerable<TimelineSpan> Spans { get { return spans; } }

		public void GenerateSpans()
		{
			spans = getSpans();
		}

		internal void DrawStaticTimeline(VertexManager staticVertices)
		{
			foreach (var span in spans)
			{
				span.Draw(staticVertices);
			}
		}

		/// <summary>
		/// Every tick is shifted by the start of the oldest kept frame, so the timeline begins at
		/// zero; Frames must be nonempty or First throws. For each closed frame and each
		/// TimedFunction, start and end events are paired per thread. If any function's start and
		/// end counts differ, the whole frame is left out, frame span included. For example,
		/// Update_Traffic started on threads 1 and 2 but ended only once drops that frame.
		/// </summary>
		private List<TimelineSpan> getSpans()
		{
			List<TimelineSpan> spans = new List<TimelineSpan>();
			long globalStart = Frames.First().StartTicks;

			foreach (var frame in Frames)
			{
				if (frame.EndTicks == long.MinValue)
				{
					// not complete, skip it
					continue;
				}

				bool skip = false;
				List<TimelineSpan> tmp = new List<TimelineSpan>();
				// Even and odd frame indexes alternate between two grays, so neighbouring frames
				// stand apart.
				Color frameColor = ((frame.Index % 2 == 0) ? Color.Gray : Color.DarkGray);
				FrameTimelineSpan frameSpan = new FrameTimelineSpan(
						name: string.Format("Frame {0}", frame.Index),
						startTicks: frame.StartTicks - globalStart,
						endTicks: frame.EndTicks - globalStart,
						color: frameColor,
						frameIndex: frame.Index);
				frameSpan.Tag = frame;

				// Casting each enum value to int gives the category number stored on the
				// function's spans.
				foreach (int intTimedFunc in Enum.GetValues(typeof(TimedFunction)))
				{
					TimedFunction timedFunc = (TimedFunction)intTimedFunc;
					var startEvts = frame.Events.Where(evt => evt.Function == timedFunc && evt.StartOrEnd == FunctionStartOrEnd.Start).OrderBy(evt => evt.Thread ?? -1).ToArray();
					var stopEvts = frame.Events.Where(evt => evt.Function == timedFunc && evt.StartOrEnd == FunctionStartOrEnd.End).OrderBy(evt => evt.Thread ?? -1).ToArray();

					if (startEvts.Length != stopEvts.Length)
					{
						skip = true;
						break;
					}

					for (int i = 0; i < startEvts.Length; i++)
					{
						StopwatchEvent startEvt = startEvts[i];
						// This takes the first end on the same thread that is not before the start,
						// so a repeated call of one function on one thread pairs with its own end
						// rather than an earlier call's.
						StopwatchEvent stopEvt = stopEvts.FirstOrDefault(evt => evt.Thread == startEvt.Thread && evt.ElapsedTicks >= startEvt.ElapsedTicks);

						if (globalStart == long.MinValue)
						{
							globalStart = startEvt.ElapsedTicks;
						}

						// A span is made only when an end on the same thread at or after the start
						// was found.
						if (startEvt != null && stopEvt != null)
						{
							string name = string.Format("{0}, Frame {1}, Thread {2}", timedFunc, frame.Index, startEvt.Thread);
							long start = startEvt.ElapsedTicks - globalStart;
							long stop = stopEvt.ElapsedTicks - globalStart;
							// A null thread is stored in the span as thread 0.
							TimelineSpan span = new TimelineSpan(name,
								startTicks: start,
								endTicks: stop,
								color: getColor(timedFunc) ?? Color.Gray,
								category: intTimedFunc,
								thread: startEvt.Thread.GetValueOrDefault());
							tmp.Add(span);
						}
					}
				}

				// The frame span goes in first, so in the list each frame is followed by its own
				// function spans.
				if (!skip)
				{
					spans.Add(frameSpan);
					foreach (var x in tmp)
					{
						spans.Add(x);
					}
				}
			}

			return spans;
		}

		internal void DrawChangingTimeline(VertexManager userVertices, CarManager carMgr, Vector2 worldMousePos)
		{
			carMgr.CreateInstanceBuffer(0);
			// Draws a vertical black cursor line at the mouse's world X, from y 50 down to y -25.
			Vector2 start = new Vector2(worldMousePos.X, +50);
			Vector2 end = new Vector2(worldMousePos.X, -25);
			userVertices.Add(ShapeHelper.LineCentered(start, end, Color.Black, .05f, 0));
		}

		internal Editable GetClosestHoveredObject(Ray ray)
		{
			// HitTest is called twice for each hit span, once to filter and once to sort by
			// distance. The result is the nearest span hit by the ray, or null when none is hit.
			return EditableObjects.Where(o => o.HitTest(ray) != null).OrderBy(o => o.HitTest(ray).Distance).FirstOrDefault();
		}
	}
}
