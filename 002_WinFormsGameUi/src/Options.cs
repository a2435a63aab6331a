using System;
using System.IO;
using System.Xaml;
using System.Xml;
using WindowsGame1;

namespace WinFormsGameUi
{
    /// <summary>
    /// A class to store the user options in the application data folder on persistent storage.
    /// </summary>
    public class Options
    {
        private static string companyDir = "ObleRex";
        private static string appDir = "Traffic Game";
        private Form1 mainForm;
        private bool autoSave;
        private bool _showDebugMenu;


       /// <summary>
       /// Load the options from the options file, or create them and return the default values.
       /// </summary>
       /// <param name="mainForm">The main game form</param>
       /// <returns>The Options object</returns>
        public static Options LoadOrCreate(Form1 mainForm)
        {
            // Returned as is on first run, so the defaults are every flag false and NumThreads
            // null.
            Options result = new Options();
            string filepath = getOptionsFilePath();
            // Only the folder is created here; the file itself is first written by the first
            // property change.
            if (!File.Exists(filepath))
                createPath();
            else
            {
                FileStream fs = File.OpenRead(filepath);
                try
                {
                    result = (Options)FilesHelper.LoadXaml(XmlReader.Create(fs));
                }
                finally
                {
                    fs.Close();
                }
            }
            // Set only after loading, so any setters run by the loader see autoSave false and
            // mainForm null: nothing is written back to the file being read and nothing is sent to
            // the game.
            result.autoSave = true;
            result.mainForm = mainForm;
            return result;
        }

        /// <summary>
        /// Saves the options to the options file.
        /// </summary>
        /// <returns>Whether the options were saved</returns>
        private bool save()
        {
            // false overwrites the whole file, since save always writes every option.
            StreamWriter writer = new StreamWriter(getOptionsFilePath(), false);
            bool success = false;
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            settings.NewLineChars = Environment.NewLine;
            // Line breaks in the XML follow the platform's newline sequence.
            settings.NewLineHandling = NewLineHandling.Replace;
            XmlWriter xw = XmlWriter.Create(writer, settings);
            // Every exception is caught, so a failed save only shows as a false result.
            try
            {
                FilesHelper.SaveXaml(xw, this);
                success = true;
            }
            catch (ArgumentNullException)
            {
                // Ignore exception
            }
            catch (System.Security.SecurityException)
            {
                // Ignore exception
            }
            catch (System.Exception)
            {
                // Ignore exception
            }
            finally
            {
                writer.Close();
            }
            return success;
        }

        /// <summary>
        /// Whether the debug menu is shown.
        /// </summary>
        public bool ShowDebugMenu
        {
            get
            {
                return _showDebugMenu;
            }
            set
            {
                _showDebugMenu = value;
                // Each change saves the whole file at once, before the value is passed on to the
                // form.
                if (autoSave)
                    save();
                if (mainForm != null)
                    mainForm.ShowDebugMenu = value;
            }
        }

        /// <summary>
        /// Whether the app should wait for the monitor to refresh before updating the display.
        /// </summary>
        private bool _vsync;
        public bool Vsync
        {
            get
            {
                return _vsync;
            }
            set
            {
                _vsync = value;
                if (autoSave)
                    save();
                // The game gets the change as a queued command on EventInput rather than a direct
                // call.
                mainForm?.game.EventInput.Add(new VsyncCmd(value));
            }
        }

        private bool _showAccel;
        /// <summary>
        /// Whether to calculate and show acceleration values in the Road Attributes panel.
        /// </summary>
        public bool ShowAccel
        {
            get
            {
                return _showAccel;
            }
            set
            {
                _showAccel = value;
                if (autoSave)
                    save();
                mainForm?.game.EventInput.Add(new ShowAccelerationCmd(value));
            }
        }

        private int? _numThreads;
        /// <summary>
        /// How many threads to use in the simulation's parallel loops.
        /// </summary>
        public int? NumThreads
        {
            get
            {
                return _numThreads;
            }
            set
            {
                _numThreads = value;
                if (autoSave)
                    save();
                // null is passed on to the game unchanged.
                mainForm?.game.EventInput.Add(new NumThreadsCmd(value));
            }
        }

        /// <summary>
        /// The path to the app settings file in the user's ApplicationData folder.
        /// </summary>
        /// <returns>The settings file path</returns>
        private static String getOptionsFilePath()
        {
            // Must name a file inside the folder that createPath makes.
            return Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                companyDir, appDir, "options.xaml");
        }

        /// <summary>
        /// Creates the path to the apps application data folder.
        /// </summary>
        private static void createPath()
        {
            string folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                companyDir, appDir);
            if (!Directory.Exists(folder))
                Directory.CreateDirectory(folder);
        }

        /// <summary>
        /// Pushes every loaded value out, since the setters did not while mainForm was null. Only
        /// mainForm is null-checked, so form.game must already be set.
        /// </summary>
        internal void Init()
        {
            if (mainForm != null)
                mainForm.ShowDebugMenu = ShowDebugMenu;
            mainForm?.game.EventInput.Add(new VsyncCmd(Vsync));
            mainForm?.game.EventInput.Add(new ShowAccelerationCmd(ShowAccel));
            mainForm?.game.EventInput.Add(new NumThreadsCmd(NumThreads));

        }
    }
}
