/*
 * Moves a vehicle from one lane segment's queue to another, then blends its drawn position between
 * the two lanes over a fixed time.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_7
{
    public class LaneChange : IAfterUpdateTrafficAction
    {
        public Vehicle Vehicle { get; set; }
        public LaneSeg From { get; set; }
        public LaneSeg To { get; set; }
        public LinkedListNode<Vehicle> StartHint { get; private set; }
        public float EnterDist { get; set; }
        public int Direction { get; set; }

        /// <summary>
        /// Length of the blend in seconds, so each second passed to AddSeconds adds 0.5 to
        /// CompletionRatio.
        /// </summary>
        private double secondsToComplete = 2;

        public LaneChange()
        {

        }

        public LaneChange(Vehicle v, LaneSeg to, LinkedListNode<Vehicle> startHint)
        {
            Vehicle = v;
            // From is read from the vehicle's controlling lane when the object is built, so the
            // vehicle must still be on its source lane at that moment.
            From = v.State.ControllingLs;
            To = to;
            StartHint = startHint;
            // Signed index difference. Positive values move toward higher lane indexes; for
            // example, moving from index 1 to index 3 gives 2.
            Direction = To.Index - From.Index;
        }

        public void Process()
        {
            Vehicle.State.LaneChange = this;
            // Scales the distance by the length ratio so the vehicle keeps its relative position.
            // A distance of 50 on a lane 100 long becomes 55 on a lane 110 long, and EnterDist is
            // then added.
            Vehicle.State.DistOnControllingLs *= To.CurveCompensatedLength / From.CurveCompensatedLength;
            Vehicle.State.DistOnControllingLs += EnterDist;

            From.Queue.Remove(Vehicle);
            To.Queue.AddAtSpecificDistance(Vehicle, StartHint);
        }

        public double CompletionRatio { get; set; }
        public void AddSeconds(double seconds)
        {
            CompletionRatio += seconds / secondsToComplete;
            // When the ratio reaches 1, the change ends and the vehicle state stops referencing
            // it.
            if (CompletionRatio >= 1)
            {
                From?.Queue.Remove(Vehicle);
                Vehicle.State.LaneChange = null;
            }
        }

        internal Vector2 GetLocation(double distOnToSeg)
        {
            // With no source lane, the vehicle is placed directly on To.
            if (From == null)
            {
                return To.GetLocation(distOnToSeg);
            }

            // Finds the matching point on From using the inverse of the ratio applied in Process.
            double fromDistOnSeg = distOnToSeg * (From.CurveCompensatedLength / To.CurveCompensatedLength);
            Vector2 fromLoc = From.GetLocation(fromDistOnSeg);
            Vector2 toLoc = To.GetLocation(distOnToSeg);

            // Linear blend. A ratio of 0 gives the From position, 1 gives the To position, and
            // 0.25 gives a point a quarter of the way across.
            return ((float)CompletionRatio * toLoc) + ((float)(1 - CompletionRatio) * fromLoc);
        }
    }
}
