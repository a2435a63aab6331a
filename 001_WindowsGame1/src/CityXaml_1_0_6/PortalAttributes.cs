/*
 * Holds the portal's vehicle rate, in vehicles per second.
 */
namespace WindowsGame1.CityXaml_1_0_6
{
    public class PortalAttributes
    {
        public double VehiclesPerSecond { get; set; }
    }
}
