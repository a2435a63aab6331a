/*
 * Opens a slider dialog on click to tune the game's depth bias. The bar runs from 1 to 100 and
 * maps linearly through scaleFactor to a bias of 0.0005 to 0.05. Each change is queued as a
 * SetDepthBiasCmd on game.EventInput and shown in the label.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using System;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;

namespace WindowsGame1.Modes
{
    public class EffectParamsTestMode : GameMode
    {
        public EffectParamsTestMode() : base()
        {
            
        }

        public EffectParamsTestMode(City c) : base(c) { }

        public override void Hover(Vector2 location, Keys[] keys)
        {
            
        }

        /// <summary>
        /// Bias per bar step, so a bar value of 20 gives a bias of 0.01.
        /// </summary>
        const float scaleFactor = 0.0005f;

        public override void SingleClick(Vector2 location, Keys[] keys)
        {
            var frm = MyUIManager.Instance?.NewFormTrackBar();
            frm.LabelText = String.Format("Depth bias is {0}", game.DepthBias);
            frm.Minimum = 1;
            frm.Maximum = 100;
            frm.BarValue = getBarValueFromBias(game.DepthBias);
            frm.BarValueChanged = (barValue) => 
            {
                var bias = getBiasFromBarValue(barValue);
                game.EventInput.Add(new SetDepthBiasCmd(bias));
                frm.LabelText = String.Format("Depth bias is {0}", bias);
            };

            var r = new ShowDialogRequest();
            r.Form = frm;
            MyUIManager.Instance?.ShowDialog(r);
        }

        private float getBiasFromBarValue(int barValue)
        {
            return barValue * scaleFactor;
        }

        private int getBarValueFromBias(float bias)
        {
            // Truncates, so a bias between steps rounds down: 0.0012 gives 2.
            return (int)(bias / scaleFactor);
        }
    }
}
