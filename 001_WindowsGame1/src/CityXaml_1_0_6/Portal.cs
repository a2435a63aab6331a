/*
 * A road endpoint at a point on the map, with an optional ID, traffic attributes and links to the
 * road segments it feeds and receives.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class Portal : IRoadEndpoint
    {
        public City city { get; set; }
        public int? ID { get; set; }
        public PortalAttributes Attributes { get; set; }
        public Vector2 Center { get; set; }
        public RoadSeg GeneratorOutput { get; set; }
        public RoadSeg DummyNext { get; set; }
        public RoadSeg FinalizerInputForXaml { get; set; }
        public bool IsSelected { get; set; }
    }
}
