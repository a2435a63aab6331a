/*
 * Starts the application by setting up the updater (skipped when running as UWP) and the error
 * reporter, then creating the main form with its saved options. It then builds the game on the
 * form's picture box and runs it until it exits. The form receives the game, reporter and dialog
 * helper before continueInit is called. The update loop starts only after that, just before the
 * game's run loop takes over the thread.
 */
using Bugsnag;
using Bugsnag.Payload;
using Microsoft.Xna.Framework;
using NetSparkleUpdater;
using NetSparkleUpdater.Enums;
using NetSparkleUpdater.SignatureVerifiers;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using WindowsGame1;
using WindowsGame1.MyUI;
using Client = Bugsnag.Client;

namespace WinFormsGameUi
{
    static class Program
    {
        private static Form1 form;
        private static Client bugsnag;

        private static SparkleUpdater _sparkle;

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Only the first command-line argument is used, and it is passed to Game1 as a file
            // name; with no arguments the game gets null.
            string filename = args.Length == 0 ? null : args[0];

            NvidiaHelpers.TryForceHighPerformanceGpu();

            Application.EnableVisualStyles();

            // Under UWP _sparkle stays null, so the later StartLoop call does nothing and
            // CheckForUpdates returns before touching it.
            if (!isUwp)
            {
                _sparkle = new SparkleUpdater(
                    "http://www.garlazo.net/trafficgame/appcast.xml",
                    new Ed25519Checker(SecurityMode.UseIfPossible, "base_64_public_key", "NetSparkle_Ed25519.pub"));

                _sparkle.RelaunchAfterUpdate = true;
                // When the updater is about to exit for an update, the handler closes the WinForms
                // application.
                _sparkle.PreparingToExit += _sparkle_PreparingToExit;

                var currentIcon = Icon.ExtractAssociatedIcon(Assembly.GetExecutingAssembly().Location);
                _sparkle.UIFactory = new NetSparkleUpdater.UI.WinForms.UIFactory(currentIcon);
            }

            bugsnag = new Client(new Configuration("YOUR_BUGSNAG_API_KEY")
            {
                AppVersion = versionString,
                MaximumBreadcrumbs = 100
            });

            bugsnag.BeforeNotify(beforeNotify);

            MyUIManager.Instance = new MyWinFormsPlatformUIManager();

            form = new Form1();
            // The options keep the form so that later setting changes can be pushed to it.
            Options options = Options.LoadOrCreate(form);
            form.Options = options;
            form.Show();

            DialogHelper dialogHelper = new DialogHelper();
            Application.Idle += dialogHelper.App_Idle;

            // The using block disposes the game once Run returns, and only after that is the Idle
            // handler detached.
            using (Game1 game = new Game1(form.PictureBox1.Handle, filename))
            {
                var monoGameForm = Control.FromHandle(game.Window.Handle);
                // Each time the game's own window changes visibility it is hidden again
                // asynchronously; hiding it raises the event again but leaves it hidden.
                monoGameForm.VisibleChanged += delegate (Object sender, EventArgs e) {
                    // Mono still maps a window hidden from its own VisibleChanged while it is being shown, so the hiding waits for the message loop.
                    monoGameForm.BeginInvoke((Action)(() => monoGameForm.Visible = false));
                };

                game.IsMouseInWindow = form.IsMouseInWindow;
                form.game = game;
                form.bugsnag = bugsnag;
                form.dialogHelper = dialogHelper;
                form.continueInit();
                
                _sparkle?.StartLoop(doInitialCheck: true, forceInitialCheck: true);

                form.game.Run();
            }
            Application.Idle -= dialogHelper.App_Idle;
        }

        static private bool isUwp
        {
            get => new DesktopBridgeHelpers().IsRunningAsUwp();
        }

        static private string versionString
        {
            get => Assembly.GetExecutingAssembly().GetName().Version.ToString() + (isUwp ? "-uwp" : "");
        }

        private static void _sparkle_PreparingToExit(object sender, CancelEventArgs e)
        {
            Application.Exit();
        }

        private static void beforeNotify(Report report)
        {
            // The report context is the active mode's type name, or "unknown" if the form, game or
            // mode is null.
            report.Event.Context = form?.game?.ActiveMode?.GetType()?.Name ?? "unknown";
            System.Exception ex = report.OriginalException;
            // The user is asked before every report, and answering No drops it.
            if (MessageBox.Show("Exception: " + ex.Message + Environment.NewLine + Environment.NewLine +
                "Report this error to ObleRex?",
                "Report error?",
                MessageBoxButtons.YesNo) == DialogResult.No)
                report.Ignore();
        }

        internal static void CheckForUpdates()
        {
            if (isUwp)
            {
                MessageBox.Show("Could not check for updates, because you are running the Microsoft Store version of Traffic Game.");
                return;
            }
            _sparkle.CheckForUpdatesAtUserRequest();
        }
    }
}
