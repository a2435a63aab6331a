// Stand-in for XNA/MonoGame's API (Microsoft.Xna.Framework.Game, GameTime, GameWindow, GraphicsDeviceManager):
// only the members this project calls. The game window is a hidden WinForms form, and Run() is the
// program's only message loop.
using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Microsoft.Xna.Framework
{
    public class Game : IDisposable
    {
        private static readonly TimeSpan targetElapsedTime = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

        internal GraphicsDeviceManager graphicsDeviceManager;
        private bool exitRequested;

        public Game()
        {
            Window = new GameWindow();
            Content = new ContentManager(null);
        }

        public GameWindow Window { get; }
        public ContentManager Content { get; set; }
        public bool IsMouseVisible { get; set; }

        /// <summary>
        /// Null until Run() (or GraphicsDeviceManager.ApplyChanges) creates the device.
        /// </summary>
        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceManager?.GraphicsDevice; }
        }

        /// <summary>
        /// Run() returns after the current frame.
        /// </summary>
        public void Exit()
        {
            exitRequested = true;
        }

        private bool ending
        {
            get { return exitRequested || Window.Form.IsDisposed; }
        }

        /// <summary>
        /// Creates the device, calls Initialize (which loads content), then ticks at a fixed 60 Hz:
        /// WinForms messages, Application.Idle, Update, then BeginDraw/Draw/EndDraw. Ends on Exit()
        /// or when the window is closed, e.g. by Application.Exit().
        /// </summary>
        public void Run()
        {
            // Mono's Application.Exit closes only forms that have been shown, so the window is shown
            // and hidden at once.
            Window.Form.Show();
            Window.Form.Visible = false;

            if (graphicsDeviceManager != null && graphicsDeviceManager.GraphicsDevice == null)
                graphicsDeviceManager.ApplyChanges();
            Initialize();
            // Mono's Application.DoEvents skips PreProcessMessage, so forms never see their command keys.
            Application.AddMessageFilter(new KeyPreProcessFilter());
            // Mono's Application.DoEvents doesn't close the open drop-downs on a mouse press outside them.
            Application.AddMessageFilter(new DropDownCloseFilter());

            TimeSpan totalGameTime = TimeSpan.Zero;
            TimeSpan nextTick = TimeSpan.Zero;
            Stopwatch clock = Stopwatch.StartNew();
            while (!ending)
            {
                Application.DoEvents();
                if (ending)
                    break;
                // Mono's Application.DoEvents doesn't raise Application.Idle.
                Application.RaiseIdle(EventArgs.Empty);
                if (ending)
                    break;

                totalGameTime += targetElapsedTime;
                GameTime gameTime = new GameTime(totalGameTime, targetElapsedTime);
                Update(gameTime);
                if (BeginDraw())
                {
                    Draw(gameTime);
                    EndDraw();
                }

                // A slow frame is not made up for: the next one starts at once and the step stays.
                nextTick += targetElapsedTime;
                TimeSpan wait = nextTick - clock.Elapsed;
                if (wait > TimeSpan.Zero)
                    Thread.Sleep(wait);
                else
                    nextTick = clock.Elapsed;
            }
            UnloadContent();
        }

        /// <summary>
        /// Loads the content, as XNA's does.
        /// </summary>
        protected virtual void Initialize()
        {
            LoadContent();
        }

        protected virtual void LoadContent()
        {
        }

        protected virtual void UnloadContent()
        {
        }

        protected virtual void Update(GameTime gameTime)
        {
        }

        protected virtual bool BeginDraw()
        {
            return true;
        }

        protected virtual void Draw(GameTime gameTime)
        {
        }

        protected virtual void EndDraw()
        {
        }

        public void Dispose()
        {
            Window.Form.Dispose();
        }
    }

    /// <summary>
    /// Hands key-down messages to the target control's PreProcessMessage (ProcessCmdKey, menu
    /// shortcuts), as a WinForms message loop does.
    /// </summary>
    internal class KeyPreProcessFilter : IMessageFilter
    {
        public bool PreFilterMessage(ref Message m)
        {
            const int WM_KEYDOWN = 0x100, WM_SYSKEYDOWN = 0x104;
            if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
                return false;
            return Control.FromChildHandle(m.HWnd)?.PreProcessMessage(ref m) ?? false;
        }
    }

    /// <summary>
    /// Closes the open drop-downs and menus when the mouse is pressed on a form, as Mono's own message
    /// loop does; the press still reaches what was pressed. A press on the button that opened them is
    /// left to the button.
    /// </summary>
    internal class DropDownCloseFilter : IMessageFilter
    {
        // Mono keeps the drop-down last opened in Application.KeyboardCapture, and its loop closes them
        // all with ToolStripManager.FireAppClicked; both are internal.
        private static readonly PropertyInfo keyboardCapture = typeof(Application).GetProperty("KeyboardCapture", BindingFlags.Static | BindingFlags.NonPublic);
        private static readonly MethodInfo fireAppClicked = typeof(ToolStripManager).GetMethod("FireAppClicked", BindingFlags.Static | BindingFlags.NonPublic);

        public bool PreFilterMessage(ref Message m)
        {
            const int WM_LBUTTONDOWN = 0x201, WM_RBUTTONDOWN = 0x204, WM_MBUTTONDOWN = 0x207;
            if (m.Msg != WM_LBUTTONDOWN && m.Msg != WM_RBUTTONDOWN && m.Msg != WM_MBUTTONDOWN)
                return false;
            ToolStripDropDown open = keyboardCapture.GetValue(null) as ToolStripDropDown;
            // Only a press on a form counts: drop-downs and popups such as a date picker's calendar are not forms.
            if (open == null || !(Control.FromChildHandle(m.HWnd)?.TopLevelControl is Form))
                return false;
            ToolStripItem button = open.OwnerItem;
            while (button?.Owner is ToolStripDropDown parent)
                button = parent.OwnerItem;
            Point at = new Point((short)(long)m.LParam, (short)((long)m.LParam >> 16));
            if (button == null || Control.FromHandle(m.HWnd) != button.Owner || !button.Bounds.Contains(at))
                fireAppClicked.Invoke(null, null);
            return false;
        }
    }

    public class GameTime
    {
        public GameTime()
        {
        }

        public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
        {
            TotalGameTime = totalGameTime;
            ElapsedGameTime = elapsedGameTime;
        }

        public TimeSpan TotalGameTime { get; set; }
        public TimeSpan ElapsedGameTime { get; set; }
    }

    /// <summary>
    /// Wraps the game's hidden WinForms form; its handle exists from construction on.
    /// </summary>
    public class GameWindow
    {
        internal GameWindow()
        {
            Form = new System.Windows.Forms.Form();
            Form.ShowInTaskbar = false;
            Form.ClientSizeChanged += (s, e) => ClientSizeChanged?.Invoke(this, EventArgs.Empty);
            IntPtr created = Form.Handle;
        }

        internal System.Windows.Forms.Form Form { get; }

        public IntPtr Handle
        {
            get { return Form.Handle; }
        }

        public event EventHandler<EventArgs> ClientSizeChanged;
    }

    public class GraphicsDeviceInformation
    {
        public PresentationParameters PresentationParameters { get; set; }
    }

    public class PreparingDeviceSettingsEventArgs : EventArgs
    {
        public PreparingDeviceSettingsEventArgs(GraphicsDeviceInformation graphicsDeviceInformation)
        {
            GraphicsDeviceInformation = graphicsDeviceInformation;
        }

        public GraphicsDeviceInformation GraphicsDeviceInformation { get; }
    }

    public class GraphicsDeviceManager
    {
        private readonly Game game;

        public GraphicsDeviceManager(Game game)
        {
            this.game = game;
            game.graphicsDeviceManager = this;
        }

        public GraphicsDevice GraphicsDevice { get; private set; }

        public int PreferredBackBufferWidth { get; set; } = 800;
        public int PreferredBackBufferHeight { get; set; } = 480;
        public DepthFormat PreferredDepthStencilFormat { get; set; } = DepthFormat.Depth24;
        public bool SynchronizeWithVerticalRetrace { get; set; } = true;

        /// <summary>
        /// Raised once, before the device is created, so its settings (e.g. the window it
        /// presents to) can be changed.
        /// </summary>
        public event EventHandler<PreparingDeviceSettingsEventArgs> PreparingDeviceSettings;

        /// <summary>
        /// Creates the device if there is none yet (as MonoGame does); otherwise sets its back buffer
        /// to the preferred size, which resets the viewport.
        /// </summary>
        public void ApplyChanges()
        {
            if (GraphicsDevice == null)
            {
                PresentationParameters pp = new PresentationParameters();
                pp.BackBufferWidth = PreferredBackBufferWidth;
                pp.BackBufferHeight = PreferredBackBufferHeight;
                pp.DepthStencilFormat = PreferredDepthStencilFormat;
                pp.DeviceWindowHandle = game.Window.Handle;
                GraphicsDeviceInformation info = new GraphicsDeviceInformation();
                info.PresentationParameters = pp;
                PreparingDeviceSettings?.Invoke(this, new PreparingDeviceSettingsEventArgs(info));
                GraphicsDevice = new GraphicsDevice(info.PresentationParameters);
                return;
            }
            GraphicsDevice.Reset(PreferredBackBufferWidth, PreferredBackBufferHeight, PreferredDepthStencilFormat);
        }
    }
}
