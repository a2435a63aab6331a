// Stand-in for NetSparkleUpdater's SparkleUpdater (not served here). It reads the appcast at the
// given URL, takes the newest item's version, compares it with the running program's version and
// tells the user through its UIFactory. Nothing is downloaded or installed.
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using NetSparkleUpdater.Interfaces;

namespace NetSparkleUpdater
{
    public class SparkleUpdater
    {
        private static readonly XNamespace sparkleNs = "http://www.andymatuschak.org/xml-namespaces/sparkle";

        private readonly string appcastUrl;

        public SparkleUpdater(string appcastUrl, ISignatureVerifier signatureVerifier)
        {
            this.appcastUrl = appcastUrl;
        }

        public bool RelaunchAfterUpdate { get; set; }

        /// <summary>
        /// Raised before the program would close to install an update; this stand-in installs
        /// nothing, so it is never raised.
        /// </summary>
        public event CancelEventHandler PreparingToExit;

        public IUIFactory UIFactory { get; set; }

        /// <summary>
        /// Checks once in the background when asked to; the user hears of it only when an update
        /// is available.
        /// </summary>
        public void StartLoop(bool doInitialCheck, bool forceInitialCheck)
        {
            if (doInitialCheck)
            {
                check(false);
            }
        }

        /// <summary>
        /// Checks in the background and tells the user the result, also when the check fails.
        /// </summary>
        public Task CheckForUpdatesAtUserRequest(bool ignoreSkippedVersions = false)
        {
            return check(true);
        }

        private Task check(bool userRequested)
        {
            // The answer is shown on the thread that asked, which runs the message loop.
            SynchronizationContext context = SynchronizationContext.Current;
            Version current = (Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly()).GetName().Version;

            return Task.Run(() =>
            {
                Version newest = null;
                try
                {
                    newest = newestVersion(download(appcastUrl));
                }
                catch (Exception ex) when (ex is WebException || ex is IOException || ex is System.Xml.XmlException || ex is NotSupportedException || ex is UriFormatException)
                {
                    newest = null;
                }

                Action report = null;
                if (newest == null)
                {
                    if (userRequested)
                    {
                        report = () => UIFactory?.ShowCannotDownloadAppcast(appcastUrl);
                    }
                }
                else if (newest > current)
                {
                    report = () => UIFactory?.ShowUpdateAvailable(current.ToString(), newest.ToString());
                }
                else if (userRequested)
                {
                    report = () => UIFactory?.ShowVersionIsUpToDate();
                }

                if (report != null)
                {
                    if (context != null)
                    {
                        context.Post(_ => report(), null);
                    }
                    else
                    {
                        report();
                    }
                }
            });
        }

        private static string download(string url)
        {
            var request = WebRequest.Create(url);
            request.Timeout = 15000;
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// The highest version among the appcast's items, read from the enclosure's sparkle:version
        /// attribute or a sparkle:version element; null when no item has a readable version.
        /// </summary>
        private static Version newestVersion(string appcastXml)
        {
            XDocument doc = XDocument.Parse(appcastXml);
            Version newest = null;
            foreach (XElement item in doc.Descendants("item"))
            {
                string text = (string)item.Element("enclosure")?.Attribute(sparkleNs + "version")
                    ?? (string)item.Element(sparkleNs + "version");
                if (Version.TryParse(text?.Trim(), out Version v) && (newest == null || v > newest))
                {
                    newest = v;
                }
            }
            return newest;
        }
    }
}
