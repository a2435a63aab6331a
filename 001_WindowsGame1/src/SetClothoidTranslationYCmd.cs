/*
 * When processed against the current game mode, this command copies Value into
 * CurveTypesTestMode.ClothoidTranslationY and ignores other modes.
 */
using System.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using WindowsGame1.CityXaml_1_0_7;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.Modes;

namespace WindowsGame1
{
    public class SetClothoidTranslationYCmd : UserCmdWithModeProcessor
    {
        public double Value { get; set; }

        public SetClothoidTranslationYCmd()
        { }

        public SetClothoidTranslationYCmd(double value)
        {
            this.Value = value;
        }

        public override void Process(GameMode mode)
        {
            // Any mode other than CurveTypesTestMode returns here, so the value is dropped.
            if (!(mode is CurveTypesTestMode)) return;
            (mode as CurveTypesTestMode).ClothoidTranslationY = Value;
        }
    }
}
