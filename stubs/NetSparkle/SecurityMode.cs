// Stand-in for NetSparkleUpdater's SecurityMode enum (not served here).
namespace NetSparkleUpdater.Enums
{
    public enum SecurityMode
    {
        Strict,
        Unsafe,
        UseIfPossible,
        OnlyVerifySoftwareDownloads
    }
}
