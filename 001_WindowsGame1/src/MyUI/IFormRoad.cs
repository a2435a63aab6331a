/*
 * A form for editing the attributes of a road.
 */
namespace WindowsGame1.MyUI
{
    public interface IFormRoad : IMyForm
    {
        WindowsGame1.CityXaml_1_0_7.RoadAttributes Attributes { get; set; }
    }
}
