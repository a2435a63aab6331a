/*
 * Supplies built-in samples: GetDefault returns a new Circle, and GetSamplesList lazily yields
 * five samples in a fixed order, creating fresh instances on every enumeration.
 */
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using CityData = WindowsGame1.CityXaml_1_0_7.City;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1.TestData
{
    public class TestDataManager
    {
        public static Sample GetDefault()
        {
            return new Circle();
        }

        public static IEnumerable<Sample> GetSamplesList()
        {
            yield return new TestRoads1();
            yield return new FourWayLeftYields();
            yield return new TIntersection();
            yield return new Circle();
            yield return new LoopWithOnRamp();
        }
    }
}
