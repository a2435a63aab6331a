/*
 * Describes a road's lane layout and limits: lane and shoulder widths, lane counts by direction, a
 * name and a speed limit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class RoadAttributes
    {
        /// <summary>
        /// Distance across one lane.
        /// </summary>
        public float LaneWidth { get; set; }

        /// <summary>
        /// Distance past lane drivers stay to the right.
        /// </summary>
        public float ShoulderWidthInner { get; set; }

        /// <summary>
        /// Distance past lane drivers stay to the right.
        /// </summary>
        public float ShoulderWidthOuter { get; set; }

        /// <summary>
        /// Lane counts per direction, matching the members of LaneDirection.
        /// </summary>
        public int NumLeft { get; set; }
        public int NumStraight { get; set; }
        public int NumRight { get; set; }
        public int NumWithinIntersection { get; set; }

        public string Name { get; set; }

        public float SpeedLimit { get; set; }

        /// <summary>
        /// Copies each of the nine properties one to one into a new CityXaml_1_0_7.RoadAttributes.
        /// A property added to this class is lost in the upgrade unless it is also added to the
        /// initializer below.
        /// </summary>
        internal CityXaml_1_0_7.RoadAttributes Upgrade()
        {
            return new CityXaml_1_0_7.RoadAttributes()
            {
                LaneWidth = this.LaneWidth,
                ShoulderWidthInner = this.ShoulderWidthInner,
                ShoulderWidthOuter = this.ShoulderWidthOuter,
                NumLeft = this.NumLeft,
                NumStraight = this.NumStraight,
                NumRight = this.NumRight,
                NumWithinIntersection = this.NumWithinIntersection,
                Name = this.Name,
                SpeedLimit = this.SpeedLimit
            };
        }
    }
}
