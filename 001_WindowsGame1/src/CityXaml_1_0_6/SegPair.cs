/*
 * Holds two road segments as a pair; either may be null until set.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class SegPair
    {
        public RoadSeg Item1 { get; set; }
        public RoadSeg Item2 { get; set; }
    }
}
