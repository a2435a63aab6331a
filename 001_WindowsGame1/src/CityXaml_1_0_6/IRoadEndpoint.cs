namespace WindowsGame1.CityXaml_1_0_6
{
    /// <summary>
    /// Marks something a road segment can end at. It has no members, because the file only
    /// carries the endpoints' properties.
    /// </summary>
    public interface IRoadEndpoint
    {
    }
}
