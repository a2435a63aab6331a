namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// Marks an action that was pending for a vehicle when the older-format file was saved. It has
    /// no members, because the file only carries the actions' properties.
    /// </summary>
    public interface IAfterUpdateTrafficAction
    {
    }
}
