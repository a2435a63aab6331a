namespace WindowsGame1.CityXaml_1_0_7.TrafficControllers
{
    /// <summary>
    /// Newer-format controller enums; their values must match the older ones.
    /// </summary>
    public enum LightState
    {
        Active,
        Change,
        Clear
    }

    public enum Priority
    {
        RightOfWay,
        Yield,
        Blocked
    }

    public enum SignalPhase
    {
        Red,
        Yellow,
        Green,
        Blue,
    }
}
