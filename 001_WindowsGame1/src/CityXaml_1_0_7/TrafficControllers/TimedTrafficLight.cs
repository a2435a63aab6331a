/*
 * Steps through stages on fixed timers: Active for the stage's TimeGreen, Change for 5 s, then
 * Clear for 2 s before the next stage turns Active. A user request can queue the next stage;
 * otherwise it is chosen round-robin when the green ends. An int.MinValue in nextStageIndex marks
 * that nothing is queued.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_7.TrafficControllers
{
    public class TimedTrafficLight : TrafficController
    {
        LightState state;
        TimeSpan timeYellow = new TimeSpan(0, 0, 5);
        TimeSpan timeClear = new TimeSpan(0, 0, 2);
        /// <summary>
        /// Starts at 0, so the first Clear interval gives the green to stage 0.
        /// </summary>
        int nextStageIndex;

        public TimedTrafficLight()
            : base()
        {
            state = LightState.Clear;
        }
        override protected bool updatePhase(TimeSpan phaseLength, DateTime now, int? userRequestedStageIndex, bool running)
        {
            bool cancelCurrentRequest = false;
            // int.MinValue never equals a valid index, so any request made after a Clear is
            // recorded, while repeating the queued index is skipped.
            if (userRequestedStageIndex.HasValue && userRequestedStageIndex.Value != nextStageIndex)
            {
                nextStageIndex = userRequestedStageIndex.Value;
                if (running)
                {
                    cancelCurrentRequest = true;
                }
                else
                {
                    currentStageIndex = userRequestedStageIndex.Value;
                }
            }

            if (state == LightState.Clear)
            {
                if (phaseLength > timeClear)
                {
                    state = LightState.Active;
                    // While running, the stage changes only here, after the yellow and clear
                    // intervals, and not when the request or the round-robin choice is made.
                    currentStageIndex = nextStageIndex;
                    nextStageIndex = int.MinValue;
                    return true;
                }
            }
            else if (state == LightState.Active)
            {
                // when user requests stay on current stage
                if(userRequestedStageIndex.HasValue && userRequestedStageIndex.Value == currentStageIndex)
                {
                    // The held stage is not queued as next, so the cycle moves on after release.
                    nextStageIndex = int.MinValue;
                    return false; // manual control
                }

                if (phaseLength > CurrentStage.TimeGreen || cancelCurrentRequest)
                {
                    state = LightState.Change;
                    if (nextStageIndex == int.MinValue)
                    {
                        // With 3 stages, current stage 2 queues stage 0.
                        nextStageIndex = (currentStageIndex + 1) % (Stages.Count);
                    }
                    return true;
                }
            }
            else if (state == LightState.Change)
            {
                if (phaseLength > timeYellow)
                {
                    state = LightState.Clear;
                    return true;
                }
            }

            return false;
        }

        override protected LightState getLightState()
        {
            return state;
        }
    }
}
