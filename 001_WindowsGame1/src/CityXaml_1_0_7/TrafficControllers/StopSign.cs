/*
 * Steps through stages like a stop sign: each stage gets a 2 s Active window and then a 3 s Clear
 * gap, moving round-robin unless a stage is requested. When not running, a request takes effect at
 * once and the stage stays Active, because the step from Active to Clear only fires while running.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_7.TrafficControllers
{
    public class StopSign : TrafficController
    {
        LightState state;
        TimeSpan timeGreen = new TimeSpan(0, 0, 2);
        TimeSpan timeClear = new TimeSpan(0, 0, 3);

        public StopSign()
            : base()
        {
            state = LightState.Clear;
        }
        override protected bool updatePhase(TimeSpan phaseLength, DateTime now, int? userRequestedStageIndex, bool running)
        {
            // This early return bypasses the timers, so a request while stopped repeats this
            // switch on every call.
            if(!running & userRequestedStageIndex.HasValue)
            {
                currentStageIndex = userRequestedStageIndex.Value;
                state = LightState.Active;
                return true;
            }

            if (state == LightState.Clear && phaseLength > timeClear)
            {
                // start up that light first
                if(userRequestedStageIndex.HasValue)
                {
                    currentStageIndex = userRequestedStageIndex.Value;
                }
                else
                {
                    // Round-robin wraps to 0; with 4 stages, index 3 becomes 0.
                    currentStageIndex = (currentStageIndex + 1) % Stages.Count;
                }
                state = LightState.Active;

                return true;
            }
            else if (state == LightState.Active)
            {
                if (phaseLength > timeGreen && running)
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
