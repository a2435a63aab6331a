/*
 * Runs the city traffic editor and simulator as a game hosted inside another window's drawing
 * surface. The constructor wires the device to that surface and builds the mode list. Initialize
 * creates the camera. LoadContent loads the effects and shadow map, then loads a city through
 * switchCity, which needs the graphics device to rebuild the vertex buffers. Each Update turns
 * queued commands, keys and mouse position into a FrameDebugInfo (or takes a simulated or mock
 * frame) and passes it to updateHelper. updateHelper handles commands, hovering, drags and clicks
 * for the active mode, advances traffic and gathers statistics. Draw has the active display fill
 * the vertex managers, renders a shadow-map pass and then a lit pass, and raises status events.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using WindowsGame1.MyUI;
using WindowsGame1.Stats;
using WindowsGame1.Modes;
using WindowsGame1.TestData;
using WindowsGame1.CityXaml_1_0_7;

namespace WindowsGame1
{
    /// <summary>
    /// Subclass of the framework's Game: once Run starts, the framework calls Initialize, then
    /// LoadContent, then Update and Draw repeatedly, and the members below depend on that order.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Replaced only through switchCity, which also moves the history and undraw handlers to
        /// the new city. It is null until LoadContent runs, and updateHelper and Draw use it
        /// without null checks.
        /// </summary>
        public CityXaml_1_0_7.City City { get; protected set; }

        /// <summary>
        /// Threadsafe Random-Number-Generator. Sharing one Random result in weird snaking patterns...
        /// </summary>
        /// <value>The rand.</value>
        [ThreadStatic]
        static Random _threadLocalRand;
        /// <summary>
        /// Used only to hand out seeds for each thread's own generator; the lock in Rand serializes
        /// access to it because a single Random is not meant for concurrent use.
        /// </summary>
        static Random _globalRand = new Random();
        /// <summary>
        /// Because _threadLocalRand is ThreadStatic, each thread sees its own field. The first read
        /// on a thread draws a seed from the shared generator under the lock and keeps a new
        /// Random. Later reads on that thread return the same instance without locking.
        /// </summary>
        public static Random Rand
        {
            get
            {
                if (_threadLocalRand == null)
                {
                    int globalSeed;
                    lock (_globalRand)
                    {                    
                        globalSeed = _globalRand.Next();
                    }
                    _threadLocalRand = new Random(globalSeed);
                }
                return _threadLocalRand;
            }
        }

        /// <summary>
        /// The same Performance instance that Update and Draw record their stopwatch events into,
        /// so readers see this game's live timings.
        /// </summary>
        public Performance Performance { get { return _performance; } }



        GraphicsDeviceManager graphics;
        private FrameCounter _frameCounter = new FrameCounter();
        private Performance _performance = new Performance();

        Camera2d cam;
        MyMouseState mouseState, prevMouseState;
        bool dragState = false;

        /// <summary>
        /// Reads staticVertices directly, so it can only be used after initVertexBuffers has
        /// created the managers.
        /// </summary>
        public string[] VertexUsageInfo { get { return staticVertices.GetVertexUsageInfo(); } }

        Effect mainEffect;
        Effect shadowEffect;
        Effect shadowEffectInstancing;
        ShadowMap shadowMap;
        VertexManager staticVertices, userVertices;
        CarManager carMgr;

        public String CursorText { get; private set; }
        
        private IntPtr drawingSurface;          // Which control to render on?        
        /// <summary>
        /// A null value makes LoadContent load the default sample city; otherwise the name is
        /// passed to FilesHelper.DeserializeCity.
        /// </summary>
        private String fileName;

        //The City Editor needs some information that is not known by the Game1 class.
        //It'll supply a function to the Game1 object to return that information.
        public Func<bool> IsMouseInWindow;
        
        /// <summary>
        /// Kept so Draw can reassign the same no-cull state before every effect pass.
        /// </summary>
        RasterizerState _rasterizerState;

        private InputLogger logger; //The thread that logs which frames had which key and mouse input.
        /// <summary>
        /// Used only when SimulatedFrames is null. Update then takes each frame from this function
        /// instead of live input and afterwards invokes AfterMockFrameProcessed without a null
        /// check, so both must be assigned together.
        /// </summary>
        public Func<FrameDebugInfo> GetMockFrame;
        public Action AfterMockFrameProcessed;
        /// <summary>
        /// Takes priority over both mock and live input in Update. Each Update reads the entry at
        /// simulatedFrameIndex and then advances the index by one, so the list must hold an entry
        /// for every frame it is meant to drive.
        /// </summary>
        public SimulatedFrames SimulatedFrames;
        private int simulatedFrameIndex;        
        /// <summary>
        /// Only live frames built in Update receive IDs from this counter; simulated, mock and
        /// replayed frames keep whatever ID they already carry.
        /// </summary>
        int nextFrameID;               //Define and increment automatically.

        Keys[] keysForDraw;             //Which keys are relevant for the next Draw() command?
        double totalMs = 0;
        /// <summary>
        /// Static, so WorldMousePos and Draw share a single value. updateHelper rewrites it only on
        /// frames that carry a mouse state or a mouse ray.
        /// </summary>
        static Vector2 worldMousePos;

        /// <summary>
        /// Set by RunCmd, cleared by StopCmd or when world time passes EndOfTime; updateHelper
        /// advances traffic only while it is true or when a single-timestep command arrives.
        /// </summary>
        bool running = false;
        
        DirectionalLight light;
        MainEffectParams effectParams;

        /// <summary>
        /// Set from ShowAccelerationCmd in handleCommands and passed to the display's DrawChanging
        /// each frame.
        /// </summary>
        bool drawAccelMarker;

        /// <summary>
        /// Forwards straight to the shadow map, so it can only be used after LoadContent has
        /// created one.
        /// </summary>
        internal float DepthBias            
        {
            get { return shadowMap.DepthBias; }
            set { shadowMap.DepthBias = value; }
        }

        /// <summary>
        /// Renders into the given control; with no file name the default sample city is loaded.
        /// The city itself is loaded in LoadContent, once Run has started.
        /// </summary>
        public Game1(IntPtr drawingSurface, string fileName)
        {
            this.drawingSurface = drawingSurface;
            this.fileName = fileName;

            // The graphics device doesn't exist yet. Hooking PreparingDeviceSettings lets the
            // handler point the device at drawingSurface when the framework creates it.
            graphics = new GraphicsDeviceManager(this);
            graphics.PreparingDeviceSettings += graphics_PreparingDeviceSettings;
            Content.RootDirectory = "Content";
            Window.ClientSizeChanged += Window_ClientSizeChanged;

            // The host adds commands to this list between frames; Update hands the whole list to
            // the next frame and starts a new one.
            EventInput = new List<UserCmd>();
            KeyInput = new KeyboardUserInput();
            logger = new InputLogger();

            // The world-panning drag handler. It gets no argument here and receives its camera
            // only in Initialize, once the camera exists.
            _dragWorldMode = new DragWorldMode(null);
            // Mode commands are resolved by taking the first entry whose exact type matches, and
            // load or road-creation commands look entries up with First, so each mode type appears
            // here once and InspectMode and RoadsCreateMode must stay in the list.
            _modes = new List<GameMode>
            {
                new InspectMode(),
                new EditMode(),
                new DeleteMode(),
                new RoadsCreateMode(),
                new EntryExitAddMode(),
                new CarsAddMode(),
                new NewCrossingMode(),
                new ClickTestMode(),
                new ClosestPtOnSpecLsTestMode(),
                new RoadSegIsValidPointTestMode(),
                new GetBasicLocationTestMode(),
                new ShowTravelPlanTestMode(),
                new ForceLaneChangeTestMode(),
                new ConflictingLaneSegsTestMode(),
                new ConflictingCrossingsTestMode(),
                new EffectParamsTestMode(),
                new CurveTypesTestMode()
            };

            // Going through the setter also sets displayModeChanged, so the first Draw fills the
            // tree and builds the static geometry.
            ActiveDisplay = new AerialDisplay();
        }

        void graphics_PreparingDeviceSettings(object sender, PreparingDeviceSettingsEventArgs e)
        {
            // Makes the device present into the host's control rather than into the game's own
            // window.
            e.GraphicsDeviceInformation.PresentationParameters.DeviceWindowHandle = drawingSurface;
        }

        //Functional mode: what kind of operations can they do?
        WindowsGame1.Modes.GameMode _activeMode;
        public List<WindowsGame1.Modes.GameMode> _modes;
        DragWorldMode _dragWorldMode;
        public GameMode ActiveMode
        { get { return _activeMode; } }

        public IEnumerable<GameMode> ModeList
        { get { return _modes; } }

        /// <summary>
        /// Ends the current mode before activating the new one, then stores it. Passing null ends
        /// the current mode and leaves no mode active; this happens when a ModeCmd names a type
        /// that is not in _modes.
        /// </summary>
        private void setMode(GameMode newMode)
        {
            if (_activeMode != null)
                _activeMode.End();

            if (newMode != null)
                newMode.Activate(this);

            _activeMode = newMode;
        }

        //Display Mode: which objects are visible? Mostly just how zoomed in/out a level is.
        bool displayModeChanged = false;
        Display _activeDisplay;
        /// <summary>
        /// Setting a display raises displayModeChanged. Draw then refills the tree and passes true
        /// to DrawStatic, and clears the flag after that frame's display calls.
        /// </summary>
        public Display ActiveDisplay
        {
            get
            {
                return _activeDisplay;
            }
            set
            {
                _activeDisplay = value;
                displayModeChanged = true;
            }
        }

        /// <summary>
        /// Item1 tells whether the simulation is running. Item2 is null when there is no city and
        /// int.MinValue when EndOfTime is DateTime.MaxValue. It is 100 when the start and end times
        /// are equal, and otherwise the elapsed share of the time span as a percentage.
        /// </summary>
        public Tuple<bool, int?> SimulationPercent
        {
            get
            {
                if (City == null)
                    return new Tuple<bool, int?>(false, null);
                if (City.EndOfTime == DateTime.MaxValue)
                    return new Tuple<bool, int?>(running, int.MinValue);

                //Case of (End of Time == Beginning of Time)...?
                if (City.EndOfTime == City.BeginningOfTime)
                    return new Tuple<bool, int?>(running, 100);

                // Converted to double so the division below keeps its fraction. Example: with a
                // start of 0 ticks, an end of 200 and a world time of 50, the result is 50 / 200 *
                // 100 = 25.
                double currSimLength = City.WorldTime.Ticks - City.BeginningOfTime.Ticks;
                double totalSimLength = City.EndOfTime.Ticks - City.BeginningOfTime.Ticks;

                double calcPercent = currSimLength / totalSimLength * 100;

                //Don't go over 100%.
                int completePercent = (int) Math.Clamp(calcPercent, 0, 100);
                return new Tuple<bool, int?>(running, completePercent);
            }
        }
        
        /// <summary>
        /// The host sets these in window pixel coordinates; Update reads them only when
        /// IsMouseInWindow returns true.
        /// </summary>
        public int MouseLocationX { get; set; }
        public int MouseLocationY { get; set; }

        /// <summary>
        /// The parameters come in height-then-width order. A zero in either one is ignored. Only
        /// the preferred sizes are stored here and ApplyChanges is not called; inFrame and the
        /// camera fitting read these values.
        /// </summary>
        public void SetBackBufferSize(Int32 height, Int32 width)
        {
            if (height == 0 || width == 0)
                return;

            graphics.PreferredBackBufferHeight = height;
            graphics.PreferredBackBufferWidth = width;
        }

        //There are inter-dependencies between CityFile, Statistics, and Trees. They need to be initialized together.
        private void switchCity(CityXaml_1_0_7.City c)
        {
            // Detaching the old city's handlers keeps its history events from marking the new city
            // as unsaved or recomputing rankings on it.
            if (City != null)
            {
                City.History.HistoryChanged -= history_Changed;
                City.ReportRequiresUndraw = null;
            }
            
            // The history is cleared before the handler is attached, so the clear cannot go
            // through history_Changed and mark the freshly loaded city as having unsaved changes.
            c.History.Clear();
            c.History.HistoryChanged += history_Changed;
            c.ReportRequiresUndraw = city_ReportRequiresUndraw;
            
            City = c;
            // cam is null if this runs before Initialize; once the camera exists, its view is
            // fitted to the new city's bounds at the preferred back-buffer size.
            if (cam != null)
                cam.InitView(ZoomManager.ZoomFitBounds(c), graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);

            // initStats calls initTreeArgs again later, once the new statistics exist, so the
            // statistics view lists the new objects.
            initTreeArgs(c, _performance);            
            
            // GraphicsDevice is null until the device is created; when called from LoadContent it
            // already exists, so the buffers are rebuilt for the new city.
            if (GraphicsDevice != null)
                initVertexBuffers();

            initStats();
            // Every mode is pointed at the new city, including modes that are not active.
            foreach (GameMode mode in ModeList)
                mode.City = c;

            // Forces the next Draw to refill the tree and rebuild the static geometry for the new
            // city.
            displayModeChanged = true;

            if (SwitchCityCompleted != null)
                SwitchCityCompleted(null, null);
        }

        /// <summary>
        /// Clears the UI tree and refills it with the items of the current display. The aerial view
        /// gets road segments, intersections and portals, the statistics view gets statistics, and
        /// the timeline view gets frame timeline spans; any other display leaves the tree empty.
        /// Every call uses the null-conditional operator, so without a UI manager instance this
        /// does nothing.
        /// </summary>
        private void initTreeArgs(City c, Performance perf)
        {
            MyUIManager.Instance?.TreeReInit(true, true);

            var display = ActiveDisplay;
            if (display is AerialDisplay)
            {
                foreach (var seg in c.GetAllSegsInRoads())
                    MyUIManager.Instance?.TreeAdd(seg);

                foreach (var intersection in c.Intersections)
                    MyUIManager.Instance?.TreeAdd(intersection);

                foreach(var portal in c.Portals)
                    MyUIManager.Instance?.TreeAdd(portal);
            }
            else if (display is StatsDisplay)
            {
                foreach (var stat in Stats)
                    MyUIManager.Instance?.TreeAdd(stat);
            }
            else if (display is TimelineDisplay)
            {
                foreach (FrameTimelineSpan span in _performance.Spans.Where(s => s is FrameTimelineSpan))
                    MyUIManager.Instance?.TreeAdd(span);             
            }
        }        

        /// <summary>
        /// Queues an editable whose drawn geometry must be removed; Draw passes the set to the
        /// display's DrawStatic.
        /// </summary>
        void city_ReportRequiresUndraw(Editable editable)
        {            
            RequiresUndraw.Add(editable);
        }

        public NonNullHashSet<Editable> RequiresUndraw = new NonNullHashSet<Editable>();

        public List<UserCmd> EventInput;
        public KeyboardUserInput KeyInput;

        public event EventHandler SwitchCityCompleted;

        /// <summary>
        /// Any history change marks the city unsaved, notifies the unsaved and count listeners, and
        /// then recomputes the city's plan rankings.
        /// </summary>
        void history_Changed(object sender, History.HistoryChangedEventArgs e)
        {
            City.UnsavedChanges = true;
            if (UnsavedChanged != null)
                UnsavedChanged(null, null);

            if (History_CountUpdated != null)
                History_CountUpdated(null, e);

            City.CalculatePlanRankings();
        }

        public event EventHandler<History.HistoryChangedEventArgs> History_CountUpdated;
        public event EventHandler<float> Cam_ZoomChanged;
        public event EventHandler<FrameDebugInfo> FrameReceived;

        void Window_ClientSizeChanged(object sender, EventArgs e)
        {
            //Don't alter the View with the Camera2d when the Size changes,
            //or it will screw up the Location that we're zoomed in on
        }
        
        /// <summary>
        /// Runs after the device exists and before LoadContent. It creates the camera that
        /// LoadContent's call to switchCity uses to fit the view.
        /// </summary>
        protected override void Initialize()
        {
            GraphicsDevice.DepthStencilState = DepthStencilState.Default;

            //Create a new RasterizerState and make the front-faces not cull
            RasterizerState rasterizerState = new RasterizerState();
            rasterizerState.CullMode = CullMode.None;

            this.graphics.GraphicsDevice.RasterizerState = rasterizerState;
            // Stored so Draw can reassign this exact state before each pass.
            this._rasterizerState = rasterizerState;

            // Requests a 24-bit depth buffer with an 8-bit stencil buffer both on the current
            // parameters and as the preferred format; ApplyChanges below puts it into effect.
            this.graphics.GraphicsDevice.PresentationParameters.DepthStencilFormat = DepthFormat.Depth24Stencil8;
            this.graphics.PreferredDepthStencilFormat = DepthFormat.Depth24Stencil8;
            
            //If you don't turn off vsync, you'll go only as fast as the monitor.
            graphics.SynchronizeWithVerticalRetrace = false;

            //If you don't call Graphics.ApplyChanges(), none of these changes will actually be used.
            graphics.ApplyChanges();
            
            // The camera is sized from the preferred back-buffer size, the same values
            // SetBackBufferSize and inFrame use.
            cam = new Camera2d(this.GraphicsDevice, graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            cam.Pos = new Vector2(0, 0);
            cam.Zoom = 1.0f;
            // Each zoom change is converted and forwarded to Cam_ZoomChanged listeners.
            cam.ZoomChanged += cam_ZoomChanged;
            // The drag mode was built in the constructor without a camera; it receives the camera
            // here, now that one exists.
            _dragWorldMode.SetCamera(cam);

            this.IsMouseVisible = true;

            //Light parameters
            light.direction = new Vector3(0.0f, -1.0f, -1.0f);
            // Normalizing (0, -1, -1) gives about (0, -0.707, -0.707): a light pointing down and
            // toward negative Z at 45 degrees.
            light.direction.Normalize();
            light.color = new Vector4(1.0f, 1.0f, 1.0f, 1.0f);
            // With a zero rotation, updateLight leaves this direction unchanged apart from
            // normalizing it again.
            light.rotation = Vector2.Zero;
            
            base.Initialize();
        }

        /// <summary>
        /// Converts the zoom to a logarithm in base ZoomFactor, which counts zoom steps. With a
        /// ZoomFactor of 2 and a Zoom of 8, log 8 / log 2 = 3. A zoom of 1 gives 0, and a zoom
        /// below 1 gives a negative value.
        /// </summary>
        void cam_ZoomChanged(object sender, EventArgs e)
        {
            double graphYValue = Math.Log(cam.Zoom) / Math.Log(ActiveDisplay.ZoomFactor);
            float v = (float)graphYValue;
            if (Cam_ZoomChanged != null)
                Cam_ZoomChanged(null, v);
        }

        protected override void LoadContent()
        {
            mainEffect = Content.Load<Effect>("Lambert");
            shadowEffect = Content.Load<Effect>("ShadowMapping");
            shadowEffectInstancing = Content.Load<Effect>("ShadowMappingInstancing");

            // Create light shadow map and scene rendering subsystems
            shadowMap = new ShadowMap(GraphicsDevice, Content, 4096);
            shadowMap.DepthBias = 0.005f;

            // The camera already exists from Initialize, so the light and shadow map can be placed
            // before the city loads.
            updateEffectPosition();

            CityXaml_1_0_7.City loadedCity;
            if (fileName == null)
                loadedCity = TestDataManager.GetDefault().GetSample();
            else
                loadedCity = FilesHelper.DeserializeCity(fileName);
            // The device exists by now, so switchCity also builds the vertex buffers.
            switchCity(loadedCity);
        }

        private void initVertexBuffers()
        {
            //Dispose of any existing buffers. They may not have been defined yet,
            //because this can be called before the buffers have been created.
            if (staticVertices != null)
                staticVertices.DisposeBuffers();
            if (userVertices != null)
                userVertices.DisposeBuffers();
            if (carMgr != null)
                carMgr.DisposeBuffers();

            // Draw never clears staticVertices, so its geometry persists across frames.
            // userVertices and carMgr are cleared at the start of every Draw and refilled; cars
            // are drawn by instancing.
            staticVertices = new VertexManager(this.graphics.GraphicsDevice, "static", EdVertexBuffer.DrawMode.Primitives);
            userVertices = new VertexManager(this.graphics.GraphicsDevice, "user", EdVertexBuffer.DrawMode.Primitives);
            carMgr = new CarManager(this.graphics.GraphicsDevice, "cars", EdVertexBuffer.DrawMode.Instancing);
        }

        /// <summary>
        /// Builds an orientation from light.rotation in degrees, applying the Y-axis turn first and
        /// then the X-axis turn, and rotates light.direction by it. When both angles are zero, both
        /// branches are skipped, the orientation stays at identity, and the direction is only
        /// normalized again.
        /// </summary>
        void updateLight()
        {
            Quaternion Orientation = Quaternion.Identity;
            Quaternion tempOrient = Quaternion.Identity;
            float angleY = MathHelper.ToRadians(light.rotation.Y);
            float angleX = MathHelper.ToRadians(light.rotation.X);

            if (angleY != 0)
            {
                tempOrient = Quaternion.CreateFromAxisAngle(Vector3.UnitY, angleY);
                Quaternion.Concatenate(ref tempOrient, ref Orientation, out Orientation);
            }

            if (angleX != 0)
            {
                tempOrient = Quaternion.CreateFromAxisAngle(Vector3.UnitX, angleX);
                Quaternion.Concatenate(ref Orientation, ref tempOrient, out Orientation);
            }

            light.direction = Vector3.Transform(light.direction, Orientation);
            light.direction.Normalize();
        }

        /// <summary>
        /// Stop the thread that logs which frames had which key and mouse input.
        /// </summary>
        public void StopFrameLogThread()
        {
            // A null file name is the same stop signal that handleCommands sends for
            // StopInputLoggingCmd.
            logger.FileName = null;
        }
        
        /// <summary>
        /// The shadow map is null until LoadContent creates it. It is fitted to the camera's
        /// current view-projection, so it is refreshed every frame in updateHelper.
        /// </summary>
        void updateEffectPosition()
        {
            // Update the light settings
            updateLight();

            // Update the light's shadow map
            if (shadowMap != null)
                shadowMap.Update(light.direction, cam.View * cam.Projection);
        }

        protected override void UnloadContent()
        {
        }

        public Microsoft.Xna.Framework.Vector2 CamPos
        {
            get { return cam.Pos; }
        }

        /// <summary>
        /// Frames come from one of three sources, in this priority: simulated frames, then the
        /// mock-frame function, then live input. The first two return early, so they are not logged
        /// and do not raise FrameReceived.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (SimulatedFrames != null) {
                var simulatedFrame = SimulatedFrames[simulatedFrameIndex];
                updateHelper(simulatedFrame.Input);
                base.Update(gameTime);
                if (simulatedFrame.AfterProcessed != null) simulatedFrame.AfterProcessed.Invoke(this);
                simulatedFrameIndex++;
                return;
            }

            if (this.GetMockFrame != null)
            {
                //Mock content for testing purposes.
                FrameDebugInfo mockFrame = GetMockFrame();
                updateHelper(mockFrame);

                base.Update(gameTime);
                AfterMockFrameProcessed();
                return;
            }

            List<UserCmd> frameEvents = null;
            if (EventInput.Count > 0)
            {
                // Swapping in a new list hands the queued commands to this frame, and anything
                // queued afterwards goes to the next frame. With an empty queue, frame.EventInput
                // stays null.
                frameEvents = EventInput;
                EventInput = new List<UserCmd>();
            }

            FrameDebugInfo frame = new FrameDebugInfo();
            frame.ID = nextFrameID;
            nextFrameID++;
            frame.EventInput = frameEvents;
            //total game ms since last time this event was called, or 100 if more time elapsed. (if the system switches to a background process and then back, this is where that's handled).
            frame.ElapsedMilliseconds = Math.Min(100, gameTime.ElapsedGameTime.TotalMilliseconds);
            Keys[] keys = KeyInput.XnaKeys;
            // An empty key array is stored as null; updateHelper turns a null back into an empty
            // array.
            frame.Keys = keys.Length == 0 ? null : keys;
            // IsMouseInWindow is called without a null check, so the host must assign it before
            // live frames run. With the mouse outside, MouseState stays null and updateHelper
            // skips all hover and mouse handling for the frame.
            if (IsMouseInWindow())
                frame.MouseState = new MyMouseState(MouseLocationX, MouseLocationY);
            
            //call BEFORE updateHelper, because some frame info isn't generated until ...Helper.
            if (FrameReceived != null)
                FrameReceived(null, frame);

            updateHelper(frame);

            // Logged after updateHelper, so the mouse ray computed there is saved with the frame.
            logger.LogFrameIfEnabled(frame);      

            base.Update(gameTime);
        }

        /// <summary>
        /// For debugging and code analysis - takes info from an old frame and 
        /// re-replays what it was in the game.
        /// </summary>
        /// <param name="frame">Frame.</param>
        public void ReplayUpdate(FrameDebugInfo frame)
        {
            updateHelper(frame);
        }

        /// <summary>
        /// The per-frame step shared by live, simulated, mock and replayed frames. It handles
        /// commands, continues camera transitions, updates the light, resolves hovering and mouse
        /// gestures, relinks roads, advances traffic and gathers statistics, in that order.
        /// </summary>
        void updateHelper(FrameDebugInfo frame)
        {
            Keys[] keys = frame.Keys != null ? frame.Keys : new Keys[0];

            keysForDraw = keys;
            mouseState = frame.MouseState;

            // Opens a new performance frame labeled with the active display's type name; the
            // stopwatch events below are recorded into it.
            _performance.NewFrame(ActiveDisplay.GetType().Name);
            
            // Commands run first, so mode switches, city loads and run or stop commands take
            // effect within this same frame.
            handleCommands(frame.EventInput);

            if (cam != null && cam.TransitionInProgress)
                cam.ContinueTransition((float)frame.ElapsedMilliseconds);

            updateEffectPosition();

            if (frame.MouseState != null || frame.MouseRay != null)
            {
                _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_GetClosestHovered, Performance.FunctionStartOrEnd.Start);
                Ray mouseray;
                // A missing ray is computed from the screen position and stored on the frame, so a
                // logged frame carries the same ray for later replay.
                if (frame.MouseRay == null)
                {
                    Vector2 pos = new Vector2(frame.MouseState.X, frame.MouseState.Y);
                    mouseray = cam.GetMouseRay(pos);
                    frame.MouseRay = new RayXaml(mouseray);
                }
                else
                {
                    mouseray = frame.MouseRay.ToMonoGameRay();
                }
                City.ClosestHoveredObject = ActiveDisplay != null ? ActiveDisplay.GetClosestHoveredObject(mouseray, City, _performance) : null;
                // Intersects the ray with the horizontal plane at height 0. The resulting world
                // point is what every mode and drag call below receives.
                worldMousePos = Camera2d.GetLocationOnHorizPlane(mouseray, 0.0f);
                _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_GetClosestHovered, Performance.FunctionStartOrEnd.End);

                _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_HandleCommands, Performance.FunctionStartOrEnd.Start);
                bool middleClick = Microsoft.Xna.Framework.Input.Mouse.GetState().MiddleButton == ButtonState.Pressed;

                if (ActiveDisplay != null)
                {
                    ActiveDisplay.SetGraphics(this.graphics);
                    ActiveDisplay.HandleKeys_MoveZoomAndTime(keys, City, cam, frame.ElapsedMilliseconds, worldMousePos);
                    ActiveDisplay.HandleRotation(frame.MouseState, cam, middleClick);
                }
                // Only the first scroll command of the frame is used, and only when a camera and a
                // display exist.
                var scrollEvt = frame.EventInput?.FirstOrDefault(evt => evt is ScrollDeltaCmd);
                if (scrollEvt != null && cam != null)
                {
                    if (ActiveDisplay != null)
                        ActiveDisplay.HandleScrollWheel((scrollEvt as ScrollDeltaCmd).Delta, cam, worldMousePos);
                }

                // A mouse-down inside the back buffer starts a drag, offered first to the active
                // mode and then to the world-drag mode. dragState becomes true whichever handler
                // accepts it, and stays true until a mouse-up arrives.
                var mouseDownEvt = frame.EventInput?.FirstOrDefault(evt => evt is MouseDownCmd);
                if (mouseDownEvt != null && !dragState && inFrame(frame.MouseState))
                {
                    bool handled = false;
                    if (ActiveMode != null)
                        handled = ActiveMode.StartDrag(worldMousePos, keys);
                    if (!handled)
                        handled = _dragWorldMode.StartDrag(worldMousePos, keys);
                    dragState = true;
                }
                else if (frame.EventInput?.FirstOrDefault(evt => evt is MouseUpCmd) != null && dragState)
                {
                    // exit drag
                    bool handled = _dragWorldMode.EndDrag(worldMousePos, keys);
                    if (!handled && ActiveMode != null)
                        handled = ActiveMode.EndDrag(worldMousePos, keys);
                    if (!handled)
                        handled = _dragWorldMode.EndDrag(worldMousePos, keys);

                    dragState = false;
                }
                else if (dragState && prevMouseState != null)
                {
                    Vector2 endDrag = worldMousePos;
                    // The previous frame's screen position is projected through the current
                    // camera, so both drag ends are measured in the same view.
                    Ray prevmouseray = cam.GetMouseRay(new Vector2(prevMouseState.X, prevMouseState.Y));                    
                    Vector2 startDrag = Camera2d.GetLocationOnHorizPlane(prevmouseray, 0.0f);
                    
                    bool handled = _dragWorldMode.Drag(startDrag, worldMousePos, keys);
                    if (!handled && ActiveMode != null && prevMouseState != null)
                        handled = ActiveMode.Drag(startDrag, endDrag, keys);
                    if (!handled && prevMouseState != null)
                        handled = _dragWorldMode.Drag(startDrag, worldMousePos, keys);
                }


                // Single, right and double clicks each go to the active mode; several kinds in one
                // frame all fire, in that order. Hover is sent only when no click of any kind
                // arrived.
                bool actionPerformed = false;

                //Non-drag click
                var singleClickEvt = frame.EventInput?.FirstOrDefault(evt => evt is ClickCmd);
                if (singleClickEvt != null)
                {
                    if (ActiveMode != null)
                        ActiveMode.SingleClick(worldMousePos, keys);
                    actionPerformed = true;
                }

                var rightClickEvt = frame.EventInput?.FirstOrDefault(evt => evt is RightClickCmd);
                if (rightClickEvt != null)
                {
                    if (ActiveMode != null)
                        ActiveMode.RightClick(worldMousePos, keys);
                    actionPerformed = true;
                }

                var doubleClickEvt = frame.EventInput?.FirstOrDefault(evt => evt is DoubleClickCmd);
                if (doubleClickEvt != null)
                {
                    if (ActiveMode != null)
                        ActiveMode.DoubleClick(worldMousePos, keys);
                    actionPerformed = true;
                }

                if (!actionPerformed)
                {
                    if (ActiveMode != null)
                        ActiveMode.Hover(worldMousePos, keys);
                }
                _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_HandleCommands, Performance.FunctionStartOrEnd.End);

            }
            _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_RelinkRoads, Performance.FunctionStartOrEnd.Start);
            // Road relinking runs only when the city has flagged changes that need it, and it runs
            // whether or not the simulation is active.
            if (City.RoadChanges.RelinkRequired)
                City.RelinkRelevantRoads();
            _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_RelinkRoads, Performance.FunctionStartOrEnd.End);

            //flag active to determine if we should do traffic simulation, etc
            bool active = running;

            //since the main loop will try to process this key command, make sure it performs at least one 
            // Single Time step.
            if (!active)
            {
                // Lets a paused simulation advance once, by this frame's elapsed milliseconds.
                var singleTimeInc = frame.EventInput?.FirstOrDefault(evt => evt is DoSingleTimestepCmd);
                if (singleTimeInc != null)
                {
                    active = true;
                }
            }

            if (active)
            {
                City.AddElapsedGameMilliseconds(frame.ElapsedMilliseconds);

                City.TrafficUpdater.UpdateTraffic(_performance);

                // Raised on every active frame, because advancing the simulation changes the city.
                if (UnsavedChanged != null)
                    UnsavedChanged(null, null);

                // Checked only on active frames. When the world time passes EndOfTime, running is
                // cleared and SimulationDone is raised. With EndOfTime at DateTime.MaxValue this
                // never triggers.
                if (City.WorldTime > City.EndOfTime) //need to STOP at some point.
                {
                    running = false;
                    if (SimulationDone != null)
                        SimulationDone(null, null);
                }
            }
            // Traffic controllers are updated every frame, with the active flag telling them
            // whether time moved.
            City.TrafficUpdater.UpdateTrafficControllers(active, _performance);          

            

            //For dragging, calculate distance from the last location before unloading the mouse state.            
            prevMouseState = mouseState;

            _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_GatherStatsData, Performance.FunctionStartOrEnd.Start);
            gatherStatsData();
            _performance.RecordStopwatchEvent(Performance.TimedFunction.Update_GatherStatsData, Performance.FunctionStartOrEnd.End);
        }

        /// <summary>
        /// Scans the frame's commands once for each command kind. Most kinds act on the first
        /// match, but speed, zoom and road-creation commands take the one with the highest ID, so
        /// the latest wins when several arrive together. A null list does nothing.
        /// </summary>
        private void handleCommands(List<UserCmd> eventInput)
        {
            if (eventInput == null)
                return;

            //EXIT
            if (eventInput.FirstOrDefault(evt => evt is ExitCmd) != null)
            {
                // Exit only requests shutdown; the rest of this frame's commands are still
                // processed.
                this.Exit(); // gracefully exit
            }

            //START INPUT LOGGING
            var startLoggingCmd = eventInput.FirstOrDefault(evt => evt is StartInputLoggingCmd);
            if (startLoggingCmd != null)
            {
                logger.FileName = (startLoggingCmd as StartInputLoggingCmd).FileName;
            }

            //END SCENARIO LOGGING
            if (eventInput.FirstOrDefault(evt => evt is StopInputLoggingCmd) != null)
            {
                logger.FileName = null;
            }

            var modeEvt = eventInput.FirstOrDefault(evt => evt is ModeCmd);
            if (modeEvt != null)
            {
                // A ModeCmd whose type matches no entry passes null, which ends the current mode
                // and leaves none active.
                setMode(ModeList.FirstOrDefault(m => m.GetType() == (modeEvt as ModeCmd).Mode));
            }

            //RUNNING
            if (eventInput.FirstOrDefault(evt => evt is RunCmd) != null)
            {
                running = true;
            }

            //STOP
            if (eventInput.FirstOrDefault(evt => evt is StopCmd) != null)
            {                
                // Stop is checked after Run, so a frame carrying both leaves the simulation
                // stopped.
                running = false;
            }

            //SPEED CMD
            var spdcmd = eventInput.Where(evt => evt is SpeedScaleCmd).OrderByDescending(evt => evt.ID).FirstOrDefault();
            if (spdcmd != null)
            {
                City.SpeedScaleFactor = (spdcmd as SpeedScaleCmd).Scale;
            }

            //ZOOM CMD
            var zoomCmd = eventInput.Where(evt => evt is SetAbsoluteZoomCmd).OrderByDescending(evt => evt.ID).FirstOrDefault();
            if (zoomCmd != null)
            {
                ActiveDisplay.SetZoomWithTrackBar((zoomCmd as SetAbsoluteZoomCmd).Level, cam);
            }

            //VSYNC
            var vsyncCmd = eventInput.FirstOrDefault(evt => evt is VsyncCmd);
            if (vsyncCmd != null)
            {
                // The vsync change only takes effect after ApplyChanges.
                graphics.SynchronizeWithVerticalRetrace = (vsyncCmd as VsyncCmd).Value;
                graphics.ApplyChanges();
            }

            //SHADOW MAP DEPTH BIAS (PERFORMANCE ONLY)
            var depthBiasCmd = eventInput.FirstOrDefault(evt => evt is SetDepthBiasCmd);
            if (depthBiasCmd != null)
            {
                shadowMap.DepthBias = (depthBiasCmd as SetDepthBiasCmd).Value;
            }

            //ACCELERATION INDICATORS
            var showAccelerationCmd = eventInput.FirstOrDefault(evt => evt is ShowAccelerationCmd);
            if (showAccelerationCmd != null)
            {
                drawAccelMarker = (showAccelerationCmd as ShowAccelerationCmd).Value;
            }

            //LOAD GAME
            var loadGame = eventInput.FirstOrDefault(evt => evt is LoadGameCmd);
            if (loadGame != null)
            {
                // The mode is switched before the city changes, so the old mode's End runs while
                // it still points at the old city.
                setMode(ModeList.First(m => m is InspectMode));
                switchCity((loadGame as LoadGameCmd).City);
            }

            //RESET WORLD DATE
            var resetDate = eventInput.FirstOrDefault(evt => evt is ResetWorldDateCmd);
            if (resetDate != null)
            {
                // Rewinding the clock also replaces the statistics with fresh ones and rebuilds
                // the tree through initStats.
                City.WorldTime = City.BeginningOfTime;
                initStats();
            }

            var deselections = eventInput.Where(evt => evt is TreeDeselectionCmd);
            var selections = eventInput.Where(evt => evt is TreeSelectionCmd);

            // Deselections are applied before selections, so an item that is both deselected and
            // selected in one frame ends up selected.
            foreach (var deselect in deselections)
            {
                updateSelectedToMatchTree((deselect as TreeDeselectionCmd).TypeName, (deselect as TreeDeselectionCmd).EditableID, false);
            }

            foreach (var select in selections)
            {
                updateSelectedToMatchTree((select as TreeSelectionCmd).TypeName, (select as TreeSelectionCmd).EditableID, true);
            }

            //SET ROAD CREATION PARAMS
            var roadCreationCmd = eventInput.Where(evt => evt is SetRoadCreationAttrCmd).OrderByDescending(evt => evt.ID).FirstOrDefault();
            if (roadCreationCmd != null)
            {
                var roadsCreateMode = ModeList.First(m => m is RoadsCreateMode) as RoadsCreateMode;
                roadsCreateMode.AttrDefault = (roadCreationCmd as SetRoadCreationAttrCmd).Attributes;
            }

            //Any arbitrary, City-Related function needs to be handled elsewhere besides Select(), Deselect(), and DeselectAll.
            UserCmdWithCityProcessor[] cityObjectEvents = eventInput.Where(evt => evt is UserCmdWithCityProcessor).Cast<UserCmdWithCityProcessor>().ToArray();
            if (cityObjectEvents == null)
                cityObjectEvents = new UserCmdWithCityProcessor[0];
            // City commands are processed before mode commands. Mode commands are dropped when no
            // mode is active.
            foreach (var e in cityObjectEvents)
                e.Process(City);

            //Arbitrary non-City related Events should be handled by the GameMode class.
            UserCmdWithModeProcessor[] modeCommands = eventInput.Where(evt => evt is UserCmdWithModeProcessor).Cast<UserCmdWithModeProcessor>().ToArray();
            if (modeCommands == null)
                modeCommands = new UserCmdWithModeProcessor[0];
            if (ActiveMode != null)
            {
                foreach (var e in modeCommands)
                    e.Process(ActiveMode);
            }
        }

        /// <summary>
        /// Compares the tree's type name with the short class names of five editable kinds and
        /// finds the item by ID. An unknown name or ID changes nothing. Selecting an item also
        /// starts a camera transition fitted to its bounds; deselecting leaves the camera where it
        /// is.
        /// </summary>
        private void updateSelectedToMatchTree(string typeName, int id, bool selected)
        {
            Editable target = null;
            if (typeName == typeof(RoadSeg).Name)
                target = City.GetAllRoadSegs().FirstOrDefault(rs => rs.ID == id);
            else if (typeName == typeof(Intersection).Name)
                target = City.Intersections.FirstOrDefault(i => i.ID == id);
            else if (typeName == typeof(CrossingInfo).Name)
                target = City.GetAllCrossings().FirstOrDefault(cr => cr.ID == id);
            else if (typeName == typeof(Portal).Name)
                target = City.Portals.FirstOrDefault(p => p.ID == id);
            else if (typeName == typeof(FrameTimelineSpan).Name)
                target = _performance.Spans.FirstOrDefault(s => s is FrameTimelineSpan && (s as FrameTimelineSpan).ID == id);

            if (target != null)
                target.IsSelected = selected;

            //Set up a transition to move the camera to center on the selected item.
            if (target != null && selected)
            {
                cam.StartTransition(ZoomManager.ZoomFitBounds(target), graphics.PreferredBackBufferWidth, graphics.PreferredBackBufferHeight);
            }
        }

        /// <summary>
        /// The bounds are inclusive: with a width of 800, X = 800 counts as inside and 801 does
        /// not. A null mouse state counts as outside.
        /// </summary>
        bool inFrame(MyMouseState mouseState)
        {
            if (mouseState == null)
                return false;

            if (mouseState.X < 0)
                return false;
            if (mouseState.Y < 0)
                return false;
            if (mouseState.X > this.graphics.PreferredBackBufferWidth)
                return false;
            if (mouseState.Y > this.graphics.PreferredBackBufferHeight)
                return false;
            
            return true;
        }

        /// <summary>
        /// Wraps the framework's BeginDraw in stopwatch events, so presentation and device waits
        /// show up in the performance data.
        /// </summary>
        protected override bool BeginDraw()
        {
            _performance.RecordStopwatchEvent(Performance.TimedFunction.BeginDraw, Performance.FunctionStartOrEnd.Start);
            var result = base.BeginDraw();
            _performance.RecordStopwatchEvent(Performance.TimedFunction.BeginDraw, Performance.FunctionStartOrEnd.End);
            return result;
        }

        protected override void EndDraw()
        {
            _performance.RecordStopwatchEvent(Performance.TimedFunction.EndDraw, Performance.FunctionStartOrEnd.Start);
            base.EndDraw();
            _performance.RecordStopwatchEvent(Performance.TimedFunction.EndDraw, Performance.FunctionStartOrEnd.End);
        }

        public bool Vsync { get { return graphics.SynchronizeWithVerticalRetrace; } }

        
        /// <summary>
        /// Clears the per-frame buffers, refreshes the tree if needed, and lets the display add
        /// static, hovered and changing geometry. It then renders a shadow-map pass and a lit main
        /// pass, and finally reports status.
        /// </summary>
        protected override void Draw(GameTime gameTime)
        {            
            // Reset every frame, so the cursor text stays empty unless the display returns a menu
            // pack.
            CursorText = "";                        
            // Clear the back buffer.
            GraphicsDevice.Clear(Color.LightSkyBlue);

            //Clear the dynamic buffer.
            userVertices.Clear();
            // staticVertices is not cleared here; DrawStatic decides what to change, using
            // RequiresUndraw and displayModeChanged.
            carMgr.Clear();

            // After a display change the tree is refilled for the new display, then any pending
            // tree updates are processed and the tree is reinitialized.
            if (displayModeChanged)
                initTreeArgs(City, _performance);
            if (displayModeChanged || (MyUIManager.Instance != null && MyUIManager.Instance.TreeHasChanges))
            {
                MyUIManager.Instance?.ProcessTreeUpdates();
                MyUIManager.Instance?.TreeReInit(false, false);
            }

            if (ActiveDisplay != null)
                ActiveDisplay.DrawStatic(City, staticVertices, RequiresUndraw, displayModeChanged, _performance);
            Tuple<string, List<IContextItem>> menuPack = ActiveDisplay?.DrawHoveredAndAddContextMenus(City, userVertices, ActiveMode);
            if(menuPack!=null)
            {
                CursorText = menuPack.Item1;
                ContextMenuChanged?.Invoke(this, new ContextMenuChangedEventArgs(menuPack.Item2));
            }

            if (ActiveDisplay != null)
                ActiveDisplay.DrawChanging(City, carMgr, userVertices, keysForDraw, drawAccelMarker, ActiveMode, _performance, Game1.worldMousePos);

            // Cleared only after every display call, so all of them see the same flag value for
            // this frame.
            displayModeChanged = false;


            _performance.RecordStopwatchEvent(Performance.TimedFunction.Draw_ShadowMap, Performance.FunctionStartOrEnd.Start);
            // First pass - render into light's shadow map
            shadowMap.Begin(GraphicsDevice);

            // All three geometry sets are drawn into the shadow map with an identity world matrix;
            // the cars use the instancing variant of the shadow effect.
            shadowMap.Draw(shadowEffect, staticVertices, Matrix.Identity);
            shadowMap.Draw(shadowEffect, userVertices, Matrix.Identity);
            shadowMap.Draw(shadowEffectInstancing, carMgr, Matrix.Identity);

            shadowMap.End();
            _performance.RecordStopwatchEvent(Performance.TimedFunction.Draw_ShadowMap, Performance.FunctionStartOrEnd.End);

            _performance.RecordStopwatchEvent(Performance.TimedFunction.Draw_MainEffect, Performance.FunctionStartOrEnd.Start);
            // Second pass - render into scene's back buffer
            GraphicsDevice.Clear(Color.LightSkyBlue);
            // Blend, depth and sampler states are set explicitly for the main pass rather than
            // taken from whatever the shadow pass left.
            this.GraphicsDevice.BlendState = BlendState.Opaque;
            this.GraphicsDevice.DepthStencilState = DepthStencilState.Default;
            this.GraphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;
            this.GraphicsDevice.SamplerStates[1] = SamplerState.LinearWrap;

            // Created on the first Draw, once mainEffect has been loaded, and reused after that.
            if (effectParams == null)
                effectParams = new MainEffectParams(mainEffect);

            // Set effect technique
            mainEffect.CurrentTechnique = effectParams.Technique_LambertWithShadows3x3PCF;

            // Set effect parameters
            effectParams.TexelSizeParam.SetValue(shadowMap.TexelSize);
            effectParams.LightViewProjectionParam.SetValue(shadowMap.LightViewProjectionMatrix);
            effectParams.TextureScaleBiasParam.SetValue(shadowMap.TextureScaleBiasMatrix);
            effectParams.DepthBiasParam.SetValue(shadowMap.DepthBias);
            effectParams.WorldParam.SetValue(Matrix.Identity);
            effectParams.ViewParam.SetValue(cam.View);
            effectParams.ProjectionParam.SetValue(cam.Projection);
            if (effectParams.ShadowMapParam != null)
                effectParams.ShadowMapParam.SetValue(shadowMap.ShadowMapTexture);

            effectParams.LightDirParam.SetValue(light.direction);
            effectParams.LightColorParam.SetValue(light.color);
            effectParams.MaterialAmbientParam.SetValue(new Vector4(0.2f, 0.2f, 0.2f, 1.0f));
            effectParams.MaterialDiffuseParam.SetValue(new Vector4(0.8f, 0.8f, 0.8f, 1.0f));

            
            // Static and user geometry are drawn with the shadowed Lambert technique; the
            // rasterizer state is reassigned and applied before each pass.
            foreach (var pass in mainEffect.CurrentTechnique.Passes)
            {
                this.graphics.GraphicsDevice.RasterizerState = _rasterizerState;
                this.graphics.ApplyChanges();
                pass.Apply();
                staticVertices.Run();
                userVertices.Run();
            }

            // Cars are drawn afterwards with the instancing technique, which takes the camera's
            // view and projection combined into one matrix.
            mainEffect.CurrentTechnique = effectParams.Technique_Instancing;

            effectParams.WorldViewProjectionParam.SetValue(cam.View * cam.Projection);

            foreach (var pass in mainEffect.CurrentTechnique.Passes)
            {
                this.graphics.GraphicsDevice.RasterizerState = _rasterizerState;
                this.graphics.ApplyChanges();
                pass.Apply();
                carMgr.Run();
            }
            _performance.RecordStopwatchEvent(Performance.TimedFunction.Draw_MainEffect, Performance.FunctionStartOrEnd.End);



            // Update the counters
            _frameCounter.Update(gameTime.ElapsedGameTime.TotalSeconds);          
            string fps = string.Format("FPS: {0}", _frameCounter.AverageFramesPerSecond);
            
            // Formats the speed scale to one decimal place: 1.5 gives "x1.5" and 2 gives "x2.0".
            string scale = "x" + City.SpeedScaleFactor.ToString("0.0");

            
            StatusDisplayEventArgs args = new StatusDisplayEventArgs(City.WorldTime, scale, fps, _frameCounter.AverageFramesPerSecond, worldMousePos, KeyInput);            
            if (StatusChanged != null)
                StatusChanged(this, args);

            base.Draw(gameTime);
        }
        
        public event EventHandler UnsavedChanged;
        public event EventHandler SimulationDone;
        public event EventHandler<StatusDisplayEventArgs> StatusChanged;
        
        public event EventHandler<ContextMenuChangedEventArgs> ContextMenuChanged;
        public event EventHandler<StatUpdatedEventArgs> AnyStatUpdated;

        public List<Statistic> Stats { get; private set; }

        /// <summary>
        /// Replaces the statistics with new instances bound to the current city. It then refills
        /// the tree so that the statistics view lists the new objects.
        /// </summary>
        private void initStats()
        {
            Stats = new List<Statistic>();
            Stats.Add(new AverageSpeedStat(City));
            Stats.Add(new PlannedDestinationStat(City));
            Stats.Add(new VehicleCountStat(City));

            initTreeArgs(City, _performance);
        }

        /// <summary>
        /// Runs every statistic on each update. Those whose Run returns true are reported together
        /// in one AnyStatUpdated event, and when none report a change no event is raised.
        /// </summary>
        private void gatherStatsData()
        {
            List<Statistic> updatedStats = new List<Statistic>();
            foreach (var stat in Stats)            
            {
                if (stat.Run())
                    updatedStats.Add(stat);
            }

            if (updatedStats.Count > 0)
            {
                StatUpdatedEventArgs args = new StatUpdatedEventArgs(updatedStats);
                if (AnyStatUpdated != null)
                    AnyStatUpdated(null, args);
            } 
        }

        /// <summary>
        /// The only reason this struct exists is so that the Effects-Updating process can 
        /// be put in one easy-to-read spot.
        /// </summary>
        private struct DirectionalLight{
            /// <summary>
            /// Holds degrees, around the Y axis in the Y component and around the X axis in the X
            /// component; updateLight converts them to radians.
            /// </summary>
            public Vector2 rotation;
            public Vector3 direction;
            public Vector4 color;
        }

        /// <summary>
        /// Asks the subscribed host to show the given lines in a text window.
        /// </summary>
        /// <param name="lines">Lines.</param>
        public static void ShowText(string[] lines)
        {
            if (ShowTextWindow != null)
                ShowTextWindow(lines);
            
        }

        /// <summary>
        /// A static event, so its handlers belong to the class rather than to any single game
        /// instance.
        /// </summary>
        public static event Action<string[]> ShowTextWindow;

        /// <summary>
        /// Shared static value; a setter's value lasts only until the next frame that carries mouse
        /// input overwrites it.
        /// </summary>
        public static Vector2 WorldMousePos 
        {
            get { return worldMousePos; }
            set { worldMousePos = value; }
        }
    }
}
