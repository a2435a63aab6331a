/*
 * Lane mapping methods that hold no data. Upgrade on each one returns a new instance of the
 * CityXaml_1_0_7 class with the same name, so the three cases carry over by type alone.
 */
namespace WindowsGame1.CityXaml_1_0_6
{
    public abstract class LaneMappingMethod
    {
        internal abstract CityXaml_1_0_7.LaneMappingMethod Upgrade();
    }

    public class ClampLeftMethod : LaneMappingMethod
    {
        internal override CityXaml_1_0_7.LaneMappingMethod Upgrade()
        {
            return new CityXaml_1_0_7.ClampLeftMethod();
        }
    }

    public class ClampRightMethod : LaneMappingMethod
    {
        internal override CityXaml_1_0_7.LaneMappingMethod Upgrade()
        {
            return new CityXaml_1_0_7.ClampRightMethod();
        }
    }

    public class WidthChangeMethod : LaneMappingMethod
    {
        internal override CityXaml_1_0_7.LaneMappingMethod Upgrade()
        {
            return new CityXaml_1_0_7.WidthChangeMethod();
        }
    }
}
