/*
 * These commands act on the city's time range. SetStartDateCmd writes its Value to
 * BeginningOfTime, and SetEndDateCmd writes its Value to EndOfTime. ResetWorldDateCmd carries no
 * data and overrides nothing here.
 */
using System;
using System.Drawing.Drawing2D;
using Microsoft.Xna.Framework;
using WindowsGame1.CityXaml_1_0_7;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.Modes;

namespace WindowsGame1
{
    public class SetStartDateCmd : UserCmdWithCityProcessor
    {
        public DateTime Value { get; set; }

        /// <summary>
        /// Without an argument, Value keeps default(DateTime), which is DateTime.MinValue, until it
        /// is assigned.
        /// </summary>
        public SetStartDateCmd()
        { }

        public SetStartDateCmd(DateTime dt)
        {
            this.Value = dt;
        }

        public override void Process(CityXaml_1_0_7.City city)
        {
            city.BeginningOfTime = Value;
        }
    }

    public class SetEndDateCmd : UserCmdWithCityProcessor
    {
        public DateTime Value { get; set; }

        public SetEndDateCmd()
        { }

        public SetEndDateCmd(DateTime dt)
        {
            this.Value = dt;
        }

        public override void Process(CityXaml_1_0_7.City city)
        {
            city.EndOfTime = Value;
        }
    }

    public class ResetWorldDateCmd : UserCmd
    {
        public ResetWorldDateCmd()
        { }
    }
}
