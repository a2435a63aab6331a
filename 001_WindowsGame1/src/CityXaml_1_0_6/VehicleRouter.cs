/*
 * Base for objects that route vehicles, each tied to a city.
 */
using System.Xml.Serialization;

namespace WindowsGame1.CityXaml_1_0_6
{
    public abstract class VehicleRouter
    {
        public City City { get; set; }
    }
}
