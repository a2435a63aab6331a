// Stand-in for the NetSparkleUpdater library's interfaces (not served here): the signature checker
// and the user interface that SparkleUpdater reports its findings through.
namespace NetSparkleUpdater.Interfaces
{
    /// <summary>
    /// Checks the signatures of downloads; this stand-in downloads nothing.
    /// </summary>
    public interface ISignatureVerifier
    {
    }

    /// <summary>
    /// Tells the user what an update check found.
    /// </summary>
    public interface IUIFactory
    {
        void ShowUpdateAvailable(string currentVersion, string newVersion);
        void ShowVersionIsUpToDate();
        void ShowCannotDownloadAppcast(string appcastUrl);
    }
}
