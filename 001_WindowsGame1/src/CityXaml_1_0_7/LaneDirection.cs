/*
 * The turn direction of a lane, including lanes within intersections.
 */
namespace WindowsGame1.CityXaml_1_0_7
{
    public enum LaneDirection
    {
        Right,
        Straight,
        Left,
        WithinIntersection
    }
}
