/*
 * Describes a lane by its turn direction and a number; LaneList is a plain list of these values.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System.Collections.Generic;

namespace WindowsGame1.CityXaml_1_0_6
{
    public enum LaneDirection
    {
        Right,
        Straight,
        Left,
        WithinIntersection
    }

    public struct LaneInfo
    {
        public LaneDirection Direction { get; set; }
        public int Number { get; set; }
        /// <summary>
        /// LaneInfo is a struct, so its values are copied on assignment and when added to a
        /// LaneList.
        /// </summary>
        public LaneInfo(LaneDirection dir, int num)
        {
            Direction = dir;
            Number = num;
        }
    }

    public class LaneList : List<LaneInfo>
    {}
}
