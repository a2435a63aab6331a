/*
 * Defines a traffic action that is carried out by calling Process.
 */
namespace WindowsGame1.CityXaml_1_0_7
{
    public interface IAfterUpdateTrafficAction
    {
        void Process();
    }
}
