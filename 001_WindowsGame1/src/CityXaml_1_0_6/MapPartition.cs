/*
 * An empty class whose instances RoadSeg can reference as its partition.
 */
using Microsoft.Xna.Framework;

namespace WindowsGame1.CityXaml_1_0_6
{
    public class MapPartition
    {
    }
}
