/*
 * Runs a demand-driven signal as a four-state machine that updatePhase steps and getLightState
 * reads. While green, it adds up the queued vehicles on the filtered source lane segments of each
 * stage's crossings. It then moves to the busiest stage through yellow and all-red clear
 * intervals. A newly requested stage is switched to at once when not running, and cuts the current
 * green short when running. updatePhase returns true when it changes state.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1.CityXaml_1_0_7.TrafficControllers
{   
    public class AdaptiveTrafficLight : TrafficController
    {
        /// <summary>
        /// Both green states show Active; Recalculating re-checks demand on every call, while
        /// Strong keeps the green for the stage's TimeGreen.
        /// </summary>
        public enum AdaptiveLightState
        {
            Clear, StraightGreenStrong, StraightGreenRecalculating, StraightYellow
        }

        AdaptiveLightState state;

        TimeSpan timeYellow = new TimeSpan(0, 0, 5);
        TimeSpan timeClear = new TimeSpan(0, 0, 2);
        /// <summary>
        /// Highest queue total seen in the current scan, reset to -1 before each scan so that any
        /// positive total beats it.
        /// </summary>
        int maxTotal = -1;
        /// <summary>
        /// Stage to switch to when yellow ends; -1 means none has been chosen, and then the current
        /// stage keeps the green.
        /// </summary>
        int nextStageIndex = -1;

        public AdaptiveTrafficLight() : base()
        {
            state = AdaptiveLightState.StraightGreenRecalculating;
        }

        override protected bool updatePhase(TimeSpan phaseLength, DateTime now, int? userRequestedStageIndex, bool running)
        {
            // if user request check whether two requests in a row are the same
            bool cancelCurrentRequest = false;
            // A request equal to the stored nextStageIndex is skipped here, so repeating the same
            // index on later calls does not cut the green short again.
            if (userRequestedStageIndex.HasValue && userRequestedStageIndex.Value != nextStageIndex)
            {
                nextStageIndex = userRequestedStageIndex.Value;
                if (running)
                {
                    cancelCurrentRequest = true;
                }
                else // change stage immediately
                {
                    currentStageIndex = userRequestedStageIndex.Value;
                }
            }

            if (state == AdaptiveLightState.StraightGreenRecalculating)
            {
                if (!userRequestedStageIndex.HasValue)
                {
                    // pick the stage with most number of cars
                    nextStageIndex = -1;
                    maxTotal = -1;
                    for (int i = 0; i < Stages.Count; ++i)
                    {
                        int currTotal = 0;
                        foreach (var x in Stages[i])
                        {
                            var cr = x.Crossing;
                            var seg = cr.Src;
                            var filter = cr.SrcFilter;
                            var laneSegs = filter.ApplyFilter(seg.LaneSegments);
                            foreach(var ls in laneSegs)
                            {
                                currTotal += ls.Queue.Count;
                            }
                        }

                        // Strict > keeps the first stage on a tie and never picks a zero total;
                        // totals [3, 7, 7] give stage 1 with maxTotal 7, and all-zero totals leave
                        // nextStageIndex at -1.
                        if(currTotal > 0 && currTotal > maxTotal && nextStageIndex != i && i != -1)
                        {
                            maxTotal = currTotal;
                            nextStageIndex = i;
                        }
                    }
                }

                // start transitioning immediately; without demand the current stage stays green
                if(nextStageIndex != -1 && nextStageIndex != currentStageIndex)
                {
                    state = AdaptiveLightState.StraightYellow;
                    return true;

                }
            }
            else if(state == AdaptiveLightState.Clear)
            {
                if(phaseLength > timeClear)
                {
                    state = AdaptiveLightState.StraightGreenStrong;

                    return true;
                }
            }
            else if(state == AdaptiveLightState.StraightGreenStrong)
            {
                // when user requests stay on current stage
                if(userRequestedStageIndex.HasValue && userRequestedStageIndex.Value == currentStageIndex)
                {
                    return false; // manual control
                }

                // if phase time completed or user requested a new stage
                if(phaseLength > CurrentStage.TimeGreen || cancelCurrentRequest)
                {
                    state = AdaptiveLightState.StraightGreenRecalculating;

                    return true;
                }
            }
            else if(state == AdaptiveLightState.StraightYellow)
            {
                // The stage switch happens when yellow ends, so the clear interval already belongs
                // to the new stage.
                if(phaseLength > timeYellow)
                {
                    state = AdaptiveLightState.Clear;

                    if(nextStageIndex != -1)
                    {
                        currentStageIndex = nextStageIndex;
                    }

                    return true;
                }
            } 

            return false;
        }

        protected override LightState getLightState()
        {
            if (state == AdaptiveLightState.Clear)
            {
                return LightState.Clear;
            }
            else if (state == AdaptiveLightState.StraightGreenRecalculating | state == AdaptiveLightState.StraightGreenStrong)
            {
                return LightState.Active;
            }
            else if (state == AdaptiveLightState.StraightYellow)
            {
                return LightState.Change;
            }
            // Reached only for a state value outside the four enum members.
            throw new Exception();
        }
    }
}
