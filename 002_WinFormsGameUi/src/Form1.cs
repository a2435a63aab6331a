/*
 * Hosts the game and bridges it to WinForms in both directions. Mouse, keyboard, toolbar and menu
 * actions become command objects queued on game.EventInput, and events raised by the game update
 * the toolbar, status bar, tree and chart. The constructor builds only the controls. The game is
 * assigned from outside, then continueInit must run before any input arrives, because nearly every
 * handler dereferences game. Form1_Load builds the sample menu, the Run and Roads drop-downs and
 * the keyboard shortcuts. Handlers share a few fields: the running flag, the pending log path, the
 * mouse-stillness pair and the captured undo/redo item color.
 */
using Bugsnag;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.CityXaml_1_0_7;
using static WindowsGame1.History;
using WindowsGame1.Modes;
using WindowsGame1.MyUI;
using WindowsGame1.Stats;
using WindowsGame1.TestData;
using WinFormsGameUi.Panels;
using Ai.Control;
using System.ComponentModel;

namespace WinFormsGameUi
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Assigned from outside after construction. Most handlers use it without a null check;
        /// only pictureBox1_SizeChanged tolerates null.
        /// </summary>
        public Game1 game { get; set; }

        /// <summary>
        /// Collects ShowDialogRequest objects forwarded from the UI manager in game_ShowDialog.
        /// </summary>
        public DialogHelper dialogHelper = new DialogHelper();

        /// <summary>
        /// Created in continueInit. It is kept in step with the camera zoom in both directions:
        /// camera changes set its Value, and user drags send SetAbsoluteZoomCmd.
        /// </summary>
        private TrackBar zoomTrackBar;
        /// <summary>
        /// Null until the first hover over an undo/redo item. It is then captured once from the
        /// first item's BackColor and shared by both lists, so later resets restore that one color.
        /// </summary>
        private Color? originalColor = null;
        /// <summary>
        /// Overlays the chart's area and is shown instead of the chart when the selected statistic
        /// has no results.
        /// </summary>
        private System.Windows.Forms.Label lblNoData;
        /// <summary>
        /// Init runs in continueInit and again after every city switch. The same instance is handed
        /// to FormOptions, so edits there apply directly.
        /// </summary>
        internal Options Options = new Options();
        /// <summary>
        /// Tracks whether Run was last pressed to start. The Run button flips it, and it is forced
        /// back to false when the game reports the simulation done.
        /// </summary>
        private bool running = false;
        /// <summary>
        /// Created in Form1_Load. game_SwitchCityCompleted and gameEntry_StatusChanged dereference
        /// it, so those game events must not arrive before Load has run.
        /// </summary>
        private HostedRunButtonDropDown runButtonDropDown;
        /// <summary>
        /// Null until Form1_Load fills in the product name and assembly version. updateTitleBar
        /// prefixes every title with it.
        /// </summary>
        private string titleBarBase = null;
        /// <summary>
        /// Filled by initKeyboardShortcuts during Load. ProcessCmdKey walks it in insertion order,
        /// and the first match wins.
        /// </summary>
        private List<KeyboardShortcut> keyboardShortcuts;
        /// <summary>
        /// Shared by the Save As and Open dialogs, so both list only the game's own file type.
        /// </summary>
        private string saveOpenFilter = "Traffic Game (*.trfgame)|*.trfgame";

        /// <summary>
        /// Set on left mouse-down and cleared as soon as MouseMove sees a different position. A
        /// press-drag-release therefore does not also send ClickCmd.
        /// </summary>
        private bool mouseStill = false;
        /// <summary>
        /// Last cursor position seen by MouseMove, in picture-box client coordinates; null until
        /// the first move.
        /// </summary>
        private Point? prevLoc = null;

        /// <summary>
        /// Error-reporting client. It records a breadcrumb for each frame that had input and
        /// receives exceptions from failed file opens.
        /// </summary>
        public Client bugsnag { get; set; }

        /// <summary>
        /// Created lazily on the first mouse move. It shows whatever cursor text the game requests
        /// next to the pointer.
        /// </summary>
        private System.Windows.Forms.ToolTip tipGameRequested = null;

        /// <summary>
        /// Modifier keys are never sent to KeyInput as ordinary key presses. Their state reaches
        /// the game only through UpdateModifierStates.
        /// </summary>
        private Keys[] _ignoreKeys = {
            Keys.Alt, Keys.ShiftKey, Keys.Control, Keys.Shift, Keys.LShiftKey, Keys.RShiftKey, Keys.ControlKey,
            Keys.LControlKey, Keys.RControlKey
        };

        /// <summary>
        /// Toggled from the Debug menu. When false, gameEntry_StatusChanged blanks the input and
        /// debug labels on every status update.
        /// </summary>
        private bool showInputStatusInStatusBar = false;

        /// <summary>
        /// Log file path chosen by the user but not yet passed to the game. switchCityHelper
        /// consumes it and resets it to null.
        /// </summary>
        private string pendingLogStart;

        public PictureBox PictureBox1 => pictureBox1;

        /// <summary>
        /// Indexes into the tree's ImageList. The values must match the order of the images added
        /// in the constructor.
        /// </summary>
        private enum IconIndex
        {
            /// <summary>
            /// Points at the blank 16x16 bitmap in slot 0.
            /// </summary>
            None = 0,
            Folder = 1,
            RoadSeg = 2,
            Intersection = 3,
            Statistic = 4,
        }

        /// <summary>
        /// Only the UI is built here. Nothing touches game, which is not assigned yet; anything
        /// that does waits for continueInit.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the label copies chart1's location and
            // size.
            initializeNoDataLabel();

            // Handlers the designer does not hook.
            pictureBox1.SizeChanged += pictureBox1_SizeChanged;
            // Attached to the form rather than the picture box, so wheel input reaches the game
            // wherever the form receives it.
            MouseWheel += Form1_MouseWheel;
            // ToolStrip items raise DoubleClick only when DoubleClickEnabled is true.
            lblFps.DoubleClickEnabled = true;
            lblFps.DoubleClick += lblFps_DoubleClick;
            // Mono shows an empty context menu, as a small strip that keeps the mouse until an item is clicked.
            contextMenuStrip1.Opening += (sender, e) => e.Cancel = contextMenuStrip1.Items.Count == 0;

            // Tree icons in IconIndex order.
            treeView1.ImageList = new ImageList();
            // The order here defines the IconIndex values: blank, folder, road, intersection,
            // chart.
            treeView1.ImageList.Images.AddRange(new Image[] { new Bitmap(16, 16), Properties.Resources.folder_open_icon,
                Properties.Resources.Road, Properties.Resources.Intersection, Properties.Resources.chart_icon });
        }

        /// <summary>
        /// Shows the game's vertex usage text in a modal window. It blocks the form until closed.
        /// </summary>
        private void lblFps_DoubleClick(object sender, EventArgs e)
        {
            new FormText(game.VertexUsageInfo).ShowDialog();
        }

        /// <summary>
        /// Builds a hidden label the same size as the chart, in 200-point bold text.
        /// displaySelectedStat toggles it against the chart's visibility.
        /// </summary>
        private void initializeNoDataLabel()
        {
            lblNoData = new System.Windows.Forms.Label();
            lblNoData.Text = "No data";
            lblNoData.Location = chart1.Location;
            lblNoData.Size = chart1.Size;
            lblNoData.Font = new Font("Arial", 200, FontStyle.Bold);
            lblNoData.Visible = false;
            Controls.Add(lblNoData);
        }

        /// <summary>
        /// Second initialization stage, run once after game has been assigned. It subscribes to
        /// game events, selects Inspect mode, fills the Debug menu with test modes, adds the zoom
        /// slider to the status strip and builds the tree roots.
        /// </summary>
        internal void continueInit()
        {
            // Size changes raised during layout found game null and did nothing. Calling the
            // handler now pushes the picture box's current size to the game's back buffer.
            pictureBox1_SizeChanged(null, null);
            game.UnsavedChanged += gameEntry_unsavedChanged;
            game.SimulationDone += gameEntry_simulationDone;
            game.StatusChanged += gameEntry_StatusChanged;
            game.ContextMenuChanged += gameEntry_ContextMenuChanged;
            game.AnyStatUpdated += gameEntry_AnyStatUpdated;
            // Assigned with = rather than +=, so this replaces any handler already set on the UI
            // manager.
            MyUIManager.Instance.TreeUpdated = game_TreeUpdated;

            game.History_CountUpdated += game_History_CountUpdated;
            game.Cam_ZoomChanged += game_Cam_ZoomChanged;

            game.FrameReceived += game_FrameReceived;
            game.SwitchCityCompleted += game_SwitchCityCompleted;
            // Static event on Game1, not on this instance.
            Game1.ShowTextWindow += gameEntry_ShowTextWindow;
            MyUIManager.Instance.ShowDialog += game_ShowDialog;

            // Set up initial mode
            game.EventInput.Add(new ModeCmd(game.ModeList.First(m => m is InspectMode)));

            // Test modes in the debug menu
            addTestMode(game.ModeList.First(m => m is ClickTestMode));
            // Enumerable.First throws when no mode of that type is in ModeList. The order of these
            // calls sets the order of the items in the Debug drop-down.
            addTestMode(game.ModeList.First(m => m is ClosestPtOnSpecLsTestMode));
            addTestMode(game.ModeList.First(m => m is RoadSegIsValidPointTestMode));
            addTestMode(game.ModeList.First(m => m is GetBasicLocationTestMode));
            addTestMode(game.ModeList.First(m => m is ShowTravelPlanTestMode));
            addTestMode(game.ModeList.First(m => m is ForceLaneChangeTestMode));
            addTestMode(game.ModeList.First(m => m is ConflictingLaneSegsTestMode));
            addTestMode(game.ModeList.First(m => m is ConflictingCrossingsTestMode));
            addTestMode(game.ModeList.First(m => m is EffectParamsTestMode));

            // Clear highlights when the mouse leaves the undo/redo lists
            toolStripButtonUndo.DropDown.MouseLeave += dropDownUndo_MouseLeave;
            // Passing a null item to highlightPriors resets every entry to the original color when
            // the pointer leaves the list.
            toolStripButtonRedo.DropDown.MouseLeave += dropDownRedo_MouseLeave;

            // With overflow enabled, status items that do not fit move to an overflow menu instead
            // of being clipped.
            statusStrip1.LayoutStyle = ToolStripLayoutStyle.HorizontalStackWithOverflow;

            zoomTrackBar = new TrackBar();
            zoomTrackBar.AutoSize = false;
            zoomTrackBar.Height = statusStrip1.Height;
            zoomTrackBar.Width = 200;
            // Range -24 to 49. game_Cam_ZoomChanged clamps camera zoom into this range before
            // assigning Value.
            zoomTrackBar.Minimum = -24;
            zoomTrackBar.Maximum = 49;
            // TrackBar.Scroll fires only on user interaction, not when Value is set in code.
            // Camera updates therefore do not send a zoom command back to the game.
            zoomTrackBar.Scroll += zoomTrackBar_Scroll;
            var host = new ToolStripControlHost(zoomTrackBar);
            // Right alignment keeps the slider at the far end of the status strip, after the
            // labels.
            host.Alignment = ToolStripItemAlignment.Right;
            statusStrip1.Items.Add(host);

            Options.Init();
            // Needs game.ActiveDisplay, which is one more reason this runs only after game is set.
            initTreeRoot();
            // AutoSize is turned off so that the explicit 100x18 size sticks.
            progBarWorldTime.AutoSize = false;
            progBarWorldTime.Size = new Size(100, 18);
            progBarWorldTime.Height = 18;
            // With AutoSize off, the strip keeps a fixed 24-pixel height that fits the 18-pixel
            // bar.
            statusStrip1.AutoSize = false;
            statusStrip1.Height = 24;
        }

        /// <summary>
        /// Reports whether this form is the active form. It does not look at the cursor position.
        /// </summary>
        public bool IsMouseInWindow()
        {
            return Form.ActiveForm != null && Form.ActiveForm.Equals(this);
        }

        /// <summary>
        /// The request is queued, not shown immediately.
        /// </summary>
        private void game_ShowDialog(ShowDialogRequest e)
        {
            dialogHelper.Enqueue(e);
        }

        /// <summary>
        /// Frames with no input events are skipped, so breadcrumbs record only frames where
        /// something happened.
        /// </summary>
        private void game_FrameReceived(object sender, FrameDebugInfo frame)
        {
            if (frame.EventInput == null || frame.EventInput.Count == 0)
            {
                return;
            }

            // Example breadcrumb name: "Frame ID 42, 16 ms, 3 events".
            string name = $"Frame ID {frame.ID}, {frame.ElapsedMilliseconds} ms, {frame.EventInput?.Count ?? 0} events";
            bugsnag.Breadcrumbs.Leave(new Bugsnag.Payload.Breadcrumb(name, BreadcrumbType.State, frame.EventInputSummary()));
        }

        /// <summary>
        /// The float zoom is cast to int, which truncates toward zero: 3.7 becomes 3 and -2.5
        /// becomes -2. The result is then clamped, because assigning a Value outside
        /// Minimum..Maximum makes TrackBar throw. For example, 60 becomes 49.
        /// </summary>
        private void game_Cam_ZoomChanged(object sender, float e)
        {
            int value = (int)e;

            if (value < zoomTrackBar.Minimum)
            {
                zoomTrackBar.Value = zoomTrackBar.Minimum;
            }
            else if (value > zoomTrackBar.Maximum)
            {
                zoomTrackBar.Value = zoomTrackBar.Maximum;
            }
            else
            {
                zoomTrackBar.Value = value;
            }
        }

        /// <summary>
        /// Sends the slider's whole-number value as an absolute zoom, not a delta.
        /// </summary>
        private void zoomTrackBar_Scroll(object sender, EventArgs e)
        {
            game.EventInput.Add(new SetAbsoluteZoomCmd((sender as TrackBar).Value));
        }

        /// <summary>
        /// The mode goes into Tag, where debugModeItem_Click and gameModeButtons find it. The menu
        /// text is the mode's full type name.
        /// </summary>
        private void addTestMode(GameMode mode)
        {
            ToolStripMenuItem item = new ToolStripMenuItem();
            item.Tag = mode;
            item.Text = mode.GetType().ToString();
            item.Click += debugModeItem_Click;
            toolStripDropDownButtonDebug.DropDownItems.Add(item);
        }

        /// <summary>
        /// Selecting a test mode checks its menu item, and setCheckedGameMode also tints the Debug
        /// button.
        /// </summary>
        private void debugModeItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem item = (ToolStripMenuItem)sender;
            GameMode mode = (GameMode)item.Tag;
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(item);
        }

        /// <summary>
        /// Refreshes the title so the trailing asterisk follows the city's unsaved flag.
        /// </summary>
        private void gameEntry_unsavedChanged(object sender, EventArgs e)
        {
            updateTitleBar();
        }

        /// <summary>
        /// Resets the Run button to its stopped look, as the stop branch of
        /// toolStripButtonRun_Click does, but sends no StopCmd, since the game has already
        /// finished.
        /// </summary>
        private void gameEntry_simulationDone(object sender, EventArgs e)
        {
            running = false;
            toolStripButtonRun.Image = global::WinFormsGameUi.Properties.Resources.Step_Forward_Normal_Red_icon;
            toolStripButtonRun.EmulateChecked(false);
            toolStripButtonStep.Enabled = true;
            MessageBox.Show("Simulation done.");
        }

        /// <summary>
        /// Syncs the UI to the newly loaded city: the Run drop-down's dates, the undo/redo lists,
        /// the aerial view, the title and Options.
        /// </summary>
        private void game_SwitchCityCompleted(object sender, EventArgs e)
        {
            runButtonDropDown.StartDateTime = game.City.BeginningOfTime;
            // An EndOfTime of DateTime.MaxValue means the city has no end, so the drop-down shows
            // one day after the start. A start at 08:00 on one day gives an end at 08:00 the next
            // day.
            runButtonDropDown.EndDateTime = game.City.EndOfTime == DateTime.MaxValue
                ? game.City.BeginningOfTime.AddDays(1)
                : game.City.EndOfTime;
            runButtonDropDown.SetWorldDateTime(game.City.WorldTime);

            game_History_CountUpdated(null, new HistoryChangedEventArgs(game.City.History));

            toolStripButtonAerial_Click(null, null);
            updateTitleBar();

            Options.Init();
        }

        /// <summary>
        /// Rebuilds both drop-downs from the history. Each item's Tag is its 1-based position, and
        /// clicking an item undoes or redoes that many actions, so the third item sends UndoCmd(3).
        /// </summary>
        private void game_History_CountUpdated(object sender, HistoryChangedEventArgs e)
        {
            toolStripButtonUndo.Enabled = e.UndoCount > 0;
            toolStripButtonRedo.Enabled = e.RedoCount > 0;

            toolStripButtonUndo.DropDownItems.Clear();
            toolStripButtonRedo.DropDownItems.Clear();

            int i = 1;

            foreach (HistoryAction action in e.UndoActions)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(action.Description);
                item.Tag = i;
                item.MouseEnter += undoItem_MouseEnter;
                toolStripButtonUndo.DropDownItems.Add(item);
                i++;
            }

            i = 1;

            foreach (HistoryAction action in e.RedoActions)
            {
                ToolStripMenuItem item = new ToolStripMenuItem(action.Description);
                item.Tag = i;
                item.MouseEnter += redoItem_MouseEnter;
                toolStripButtonRedo.DropDownItems.Add(item);
                i++;
            }
        }

        private void undoItem_MouseEnter(object sender, EventArgs e)
        {
            highlightPriors(toolStripButtonUndo, (ToolStripMenuItem)sender);
        }

        private void redoItem_MouseEnter(object sender, EventArgs e)
        {
            highlightPriors(toolStripButtonRedo, (ToolStripMenuItem)sender);
        }

        /// <summary>
        /// Colors every item above the hovered one LightBlue; the hovered item and those below keep
        /// the captured color. With hovered item 3 of 5, items 1 and 2 turn blue. A null
        /// hoveredItem starts reachedHovered as true, which resets the whole list.
        /// </summary>
        private void highlightPriors(ToolStripSplitButton btn, ToolStripMenuItem hoveredItem)
        {
            if (originalColor == null)
            {
                // Captured once, from whichever list is hovered first, and reused for both lists
                // afterwards.
                originalColor = btn.DropDownItems[0].BackColor;
            }

            bool reachedHovered = hoveredItem == null;

            // The foreach casts every entry to ToolStripMenuItem, which holds for the lists built
            // in game_History_CountUpdated.
            foreach (ToolStripMenuItem item in btn.DropDownItems)
            {
                if (item == hoveredItem)
                {
                    reachedHovered = true;
                }

                item.BackColor = reachedHovered ? originalColor.Value : Color.LightBlue;
            }
        }

        private void dropDownUndo_MouseLeave(object sender, EventArgs e)
        {
            highlightPriors(toolStripButtonUndo, null);
        }

        private void dropDownRedo_MouseLeave(object sender, EventArgs e)
        {
            highlightPriors(toolStripButtonRedo, null);
        }

        /// <summary>
        /// Reads originalColor.Value, so it depends on highlightPriors having captured the color
        /// first.
        /// </summary>
        private void highlightNone(ToolStripSplitButton btn)
        {
            foreach (ToolStripMenuItem item in btn.DropDownItems)
            {
                item.BackColor = originalColor.Value;
            }
        }

        /// <summary>
        /// Discards all tree nodes, has the active display rebuild its root nodes, and adds each
        /// root with the folder icon. RootNodes maps a Type to the root node for objects of that
        /// type.
        /// </summary>
        private void initTreeRoot()
        {
            treeView1.Nodes.Clear();
            // Mono's Nodes.Clear keeps the removed node as SelectedNode.
            treeView1.SelectedNode = null;
            game.ActiveDisplay.InitTreeRoot();
            // Every root gets the same Folder icon; leaves get type-specific icons in
            // game_TreeUpdated.
            int i = (int)IconIndex.Folder;

            foreach (var rootNode in game.ActiveDisplay.RootNodes)
            {
                var rootTreeNode = (rootNode.Value as TreeNode);

                rootTreeNode.ImageIndex = i;
                rootTreeNode.SelectedImageIndex = i;
                treeView1.Nodes.Add(rootTreeNode);
            }
        }

        /// <summary>
        /// Applies a batch of tree changes from the game in this order: optional full rebuild,
        /// removals, additions, selection, then expansion. An item whose type matches no root,
        /// exactly or as a subclass, is skipped by the null-conditional calls.
        /// </summary>
        private void game_TreeUpdated(TreeEventArgs e)
        {
            if (e.ClearAll || game.ActiveDisplay.RootNodes == null)
            {
                initTreeRoot();
            }

            var roots = game.ActiveDisplay.RootNodes;

            foreach (var item in e.ToRemove)
            {
                TreeNode root = null;

                // Roots are checked in dictionary enumeration order. The first root whose key
                // equals the item's type, or is a base class of it, receives the item.
                foreach (var rootKvp in roots)
                {
                    if (item.GetType() == rootKvp.Key // Avoid subclass effects for things like Intersection
                        || item.GetType().IsSubclassOf(rootKvp.Key)
                       )
                    {
                        root = roots[rootKvp.Key] as TreeNode;
                        break;
                    }
                }
                root?.Nodes.Remove(item.GetTreeNode() as MyWinFormsPlatformUIManager.MyWinFormsTreeNode);
            }

            foreach (var item in e.ToAdd)
            {
                TreeNode root = null;

                foreach (var rootKvp in roots)
                {
                    if (item.GetType() == rootKvp.Key // Avoid subclass effects for things like Intersection
                        || item.GetType().IsSubclassOf(rootKvp.Key)
                       )
                    {
                        root = roots[rootKvp.Key] as TreeNode;
                        break;
                    }
                }

                var treeNode = item.GetTreeNode() as MyWinFormsPlatformUIManager.MyWinFormsTreeNode;

                // Road segments and intersections get their own icons. Subclasses of Statistic get
                // the chart icon. Anything else keeps the tree's default image.
                if (item is RoadSeg)
                {
                    treeNode.ImageIndex = (int)IconIndex.RoadSeg;
                    treeNode.SelectedImageIndex = (int)IconIndex.RoadSeg;
                }
                else if (item is Intersection)
                {
                    treeNode.ImageIndex = (int)IconIndex.Intersection;
                    treeNode.SelectedImageIndex = (int)IconIndex.Intersection;
                }
                else if (item.GetType().IsSubclassOf(typeof(Statistic)))
                {
                    treeNode.ImageIndex = (int)IconIndex.Statistic;
                    treeNode.SelectedImageIndex = (int)IconIndex.Statistic;
                }

                root?.Nodes.Add(treeNode);
            }

            // Only leaves directly under a root are searched. When several leaves match, the last
            // one in tree order ends up selected.
            foreach (var item in e.ToSelect)
            {
                foreach (var rootTreeNode in treeView1.Nodes)
                {
                    foreach (TreeNode leaf in (rootTreeNode as TreeNode).Nodes)
                    {
                        if (e.ToSelect.Contains(leaf.Tag))
                        {
                            // A selection set from code arrives in Before/AfterSelect with
                            // TreeViewAction.Unknown. Both handlers ignore that, so no selection
                            // command is sent back to the game.
                            treeView1.SelectedNode = leaf;
                        }
                    }
                }
            }

            if (e.ExpandRootNodes)
            {
                foreach (var rootTreeNode in treeView1.Nodes)
                {
                    (rootTreeNode as TreeNode).Expand();
                }
            }
        }

        /// <summary>
        /// Modal, so it blocks the form until closed.
        /// </summary>
        private void gameEntry_ShowTextWindow(string[] lines)
        {
            new FormText(lines).ShowDialog();
        }

        /// <summary>
        /// Runs on every status update from the game: progress bar, world time, the Run drop-down's
        /// clock, time scale, and FPS with a color band.
        /// </summary>
        private void gameEntry_StatusChanged(object sender, StatusDisplayEventArgs e)
        {
            setWorldTimeProgressBars();
            lblWorldTime.Text = e.WorldTimeStatusBarString;
            runButtonDropDown.SetWorldDateTime(e.WorldTime);
            lblTimeMult.Text = e.TimeScale;
            lblFps.Text = e.Fps;
            lblFps.BackColor = getFpsColor(e.FpsNumber);

            if (showInputStatusInStatusBar)
            {
                lblMouseAndKeyInput.Text = e.DebugMouseAndKeyInput;
                // A null DebugInfo is shown as an empty label.
                this.lblDebugInfo.Text = e.DebugInfo ?? "";
            }
            else
            {
                lblMouseAndKeyInput.Text = "";
                lblDebugInfo.Text = "";
            }
        }

        /// <summary>
        /// SimulationPercent returns whether the game is simulating plus a percent. A null percent
        /// means no progress is available. int.MinValue means the simulation has no end date, so a
        /// moving marquee is shown. Any other value is shown directly, for example 37 fills 37 of
        /// the bar's 0..100.
        /// </summary>
        private void setWorldTimeProgressBars()
        {
            var (simulating, percent) = game.SimulationPercent;

            if (percent == null)
            {
                // No progress available
                progBarWorldTime.Enabled = false; // Looks plain
                progBarWorldTime.Style = ProgressBarStyle.Continuous;
                progBarWorldTime.Value = 0;
            }
            else if (percent == int.MinValue)
            {
                // Simulating with no end date
                progBarWorldTime.Enabled = simulating; // Show actual style
                progBarWorldTime.Style = simulating ? ProgressBarStyle.Marquee : ProgressBarStyle.Continuous;
                progBarWorldTime.Value = 0; // N/A with marquee
            }
            else
            {
                progBarWorldTime.Enabled = simulating;
                progBarWorldTime.Style = ProgressBarStyle.Continuous;
                // ProgressBar throws if Value falls outside the designer's Minimum 0 and Maximum
                // 100.
                progBarWorldTime.Value = percent.Value;
            }
        }

        /// <summary>
        /// Bands are half-open: 9.9 is Red, 25 is Yellow, and exactly 40 is LightSeaGreen.
        /// </summary>
        private Color getFpsColor(double fps)
        {
            if (fps < 10)
            {
                return Color.Red;
            }
            else if (fps < 20)
            {
                return Color.Orange;
            }
            else if (fps < 30)
            {
                return Color.Yellow;
            }
            else if (fps < 40)
            {
                return Color.GreenYellow;
            }

            return Color.LightSeaGreen;
        }

        private void pictureBox1_SizeChanged(object sender, EventArgs e)
        {
            // The call passes height first, then width.
            game?.SetBackBufferSize(pictureBox1.Height, pictureBox1.Width);
        }

        /// <summary>
        /// Closing is cancelled if the user cancels the save prompt. The frame log thread is
        /// stopped only when the close goes ahead.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            e.Cancel = promptSaveChangesIfNeeded();

            if (!e.Cancel)
            {
                game.StopFrameLogThread();
            }
        }

        /// <summary>
        /// Prompts user to save changes. Returns true if cancelled.
        /// </summary>
        private bool promptSaveChangesIfNeeded()
        {
            // No prompt is shown when there is nothing unsaved.
            if (!game.City.UnsavedChanges)
            {
                return false;
            }

            bool finished;
            bool cancelled = false;

            // The dialog is asked again only when Yes was chosen but save returned false, which
            // happens when its Save As dialog was cancelled. No closes without saving. Closing the
            // message box itself counts as Cancel for a YesNoCancel box.
            do
            {
                finished = true;
                var btn = MessageBox.Show("Save changes?", "Save changes?", MessageBoxButtons.YesNoCancel);

                if (btn == DialogResult.Yes)
                {
                    finished = save();
                }
                else if (btn == DialogResult.No)
                {
                }
                else if (btn == DialogResult.Cancel)
                {
                    cancelled = true;
                }
            } while (!finished);

            return cancelled;
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Ends the message loop for the whole application, not just this form.
            Application.Exit();
        }

        private void lblTimeMult_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Only a changed statistic that is the current tree selection is redrawn.
        /// </summary>
        private void gameEntry_AnyStatUpdated(object sender, StatUpdatedEventArgs e)
        {
            foreach (Statistic stat in e.ChangedStats)
            {
                if (treeView1.SelectedNode?.Tag == stat)
                {
                    displaySelectedStat(stat);
                }
            }
        }

        /// <summary>
        /// Rebuilds the chart for a statistic, optionally narrowed to a sub-series name. Line
        /// series are created first. Then either the "No data" label is shown, for a null stat or
        /// zero results, or the results are plotted.
        /// </summary>
        private void displaySelectedStat(Statistic stat, string subName = null)
        {
            chart1.Series.Clear();
            // With stat null this gives null, and the series loop below is skipped.
            string[] seriesNames = stat?.MatchingSeriesNames(subName);

            if (stat != null)
            {
                for (int i = 0; i < seriesNames.Length; i++)
                {
                    System.Windows.Forms.DataVisualization.Charting.Series series = new System.Windows.Forms.DataVisualization.Charting.Series();
                    series.ChartArea = "ChartArea1";
                    series.Legend = "Legend1";
                    series.Name = seriesNames[i];
                    chart1.Series.Add(series);
                    chart1.Series[seriesNames[i]].Points.Clear();
                    chart1.Series[seriesNames[i]].ChartType = System.Windows.Forms.DataVisualization.Charting.SeriesChartType.Line;
                }
            }

            if (stat == null || stat.AllSeriesResultsCount == 0)
            {
                chart1.Visible = false;
                lblNoData.Visible = true;
                return;
            }

            chart1.Visible = true;
            lblNoData.Visible = false;

            // The result lists are paired with the series names by index: dataPoints[i] is plotted
            // into series seriesNames[i].
            List<Tuple<double, double>>[] dataPoints = stat.Results(subName);

            for (int i = 0; i < dataPoints.Length; i++)
            {
                foreach (Tuple<double, double> point in dataPoints[i])
                {
                    System.Windows.Forms.DataVisualization.Charting.DataPoint cPoint =
                        new System.Windows.Forms.DataVisualization.Charting.DataPoint(point.Item1, point.Item2);

                    // Double.MinValue marks a missing sample. The point is kept but flagged empty,
                    // so the line shows a gap there.
                    if (point.Item2 == Double.MinValue)
                    {
                        // No value - leave a gap
                        cPoint.IsEmpty = true;
                    }

                    chart1.Series[seriesNames[i]].Points.Add(cPoint);
                }
            }
        }

        private void displaySubstat(SubstatSelection substat)
        {
            displaySelectedStat(substat.Parent, substat.SubName);
        }

        /// <summary>
        /// While the menu is open its items are left alone. That update is dropped, not deferred;
        /// the next change after the menu closes rebuilds it.
        /// </summary>
        private void gameEntry_ContextMenuChanged(object sender, ContextMenuChangedEventArgs e)
        {
            if (!contextMenuStrip1.Visible)
            {
                contextMenuStrip1.Items.Clear();

                foreach (ToolStripMenuItem item in e.Items)
                {
                    contextMenuStrip1.Items.Add(item);
                }
            }
        }

        /// <summary>
        /// Toggles between running and stopped. Step is disabled while running, and RunCmd or
        /// StopCmd is queued to match the new state.
        /// </summary>
        private void toolStripButtonRun_Click(object sender, EventArgs e)
        {
            var tsb = toolStripButtonRun;

            if (running)
            {
                running = false;
                tsb.Image = global::WinFormsGameUi.Properties.Resources.Step_Forward_Normal_Red_icon;

                tsb.EmulateChecked(false);

                toolStripButtonStep.Enabled = true;
                game.EventInput.Add(new StopCmd());
            }
            else
            {
                running = true;
                tsb.Image = global::WinFormsGameUi.Properties.Resources.Step_Forward_Normal_icon;
                tsb.EmulateChecked(true);
                toolStripButtonStep.Enabled = false;
                game.EventInput.Add(new RunCmd());
            }
        }

        /// <summary>
        /// Runs after continueInit's caller has shown the form. It builds the sample submenu and
        /// initial button states, creates the hosted Run and Roads drop-downs, and registers the
        /// shortcuts and tooltips.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            chart1.Visible = false;
            toolStripButtonAerial.Checked = true;
            toolStripButtonStats.Checked = false;

            // Create Open sample submenu
            var toolStripItems = new List<ToolStripItem>();
            int i = 0;
            foreach (Sample item in TestDataManager.GetSamplesList())
            {
                // Each sample is built here only to read its name; sampleItem_Click calls
                // GetSample again when the item is clicked.
                WindowsGame1.CityXaml_1_0_7.City city = item.GetSample();
                var tsitem = new ToolStripMenuItem();
                tsitem.Name = $"sampleItem{i}";
                tsitem.Text = city.Name;
                tsitem.Tag = item;
                tsitem.Click += sampleItem_Click;
                toolStripItems.Add(tsitem);
                i += 1;
            }

            openSampleToolStripMenuItem.DropDownItems.AddRange(toolStripItems.ToArray());

            // Initialize controls
            toolStripButtonInspect.Checked = true;
            toolStripButtonRun.Image = global::WinFormsGameUi.Properties.Resources.Step_Forward_Normal_Red_icon;
            toolStripButtonUndo.Enabled = false;
            toolStripButtonRedo.Enabled = false;

            // Added under the Delete split button's arrow. The button face itself still selects
            // delete mode.
            ToolStripMenuItem deleteVehiclesItem = new ToolStripMenuItem();
            deleteVehiclesItem.Text = $"Delete all vehicles...";
            deleteVehiclesItem.Click += toolStripItemDeleteAllVehicles_Click;
            toolStripButtonDelete.DropDownItems.Add(deleteVehiclesItem);

            // If the version were null, the title base would be just "Traffic Game " with a
            // trailing space.
            titleBarBase = "Traffic Game " + Assembly.GetExecutingAssembly().GetName().Version?.ToString();
            updateTitleBar();

            runButtonDropDown = new HostedRunButtonDropDown();
            runButtonDropDown.TimeWarpLabeledBar.TrackBar.ValueChanged += timeWarpTrackBar_ValueChanged;
            runButtonDropDown.StartDateTimeChanged += startDateChanged;
            runButtonDropDown.EndDateTimeChanged += endDateChanged;
            runButtonDropDown.ResetWorldDateTimeClicked += btnResetWorldTimeClicked;
            // The hosted control replaces the split button's default drop-down.
            toolStripButtonRun.DropDown = runButtonDropDown;
            toolStripButtonRoads.DropDown = new HostedRoadAttributesControl();

            initKeyboardShortcuts();
            initToolTips();
        }

        /// <summary>
        /// Date changes from the Run drop-down go to the game as commands rather than being applied
        /// directly.
        /// </summary>
        private void startDateChanged(DateTime dt)
        {
            game.EventInput.Add(new SetStartDateCmd(dt));
        }

        private void endDateChanged(DateTime dt)
        {
            game.EventInput.Add(new SetEndDateCmd(dt));
        }

        private void btnResetWorldTimeClicked()
        {
            game.EventInput.Add(new ResetWorldDateCmd());
        }

        /// <summary>
        /// The command is queued only after an explicit Yes.
        /// </summary>
        private void toolStripItemDeleteAllVehicles_Click(object sender, EventArgs e)
        {
            var result = MessageBox.Show("Are you sure? This cannot be undone.", "Delete all vehicles?", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);

            if (result != DialogResult.Yes)
            {
                return;
            }

            game.EventInput.Add(new DeleteAllVehiclesCmd());
        }

        /// <summary>
        /// The slider works in tenths: a value of 25 sends a speed scale of 2.5.
        /// </summary>
        private void timeWarpTrackBar_ValueChanged(object sender, EventArgs e)
        {
            var t = sender as TrackBar;
            float scale = (float)t.Value / 10;
            game.EventInput.Add(new SpeedScaleCmd(scale));
        }

        private void sampleItem_Click(object sender, EventArgs e)
        {
            // The Tag was set to the Sample in Form1_Load.
            var sample = (sender as ToolStripItem).Tag as Sample;
            WindowsGame1.CityXaml_1_0_7.City city = sample.GetSample();
            switchCityHelper(city);
        }

        /// <summary>
        /// Common path for New, Open and samples. It queues any pending log start before
        /// LoadGameCmd, so logging covers the load. The Inspect button is checked here, but no
        /// ModeCmd is sent.
        /// </summary>
        private void switchCityHelper(WindowsGame1.CityXaml_1_0_7.City city)
        {
            var tb = runButtonDropDown.TimeWarpLabeledBar.TrackBar;

            // The handler is detached while the slider is reset to 1, so the reset sends no
            // SpeedScaleCmd.
            tb.ValueChanged -= timeWarpTrackBar_ValueChanged;
            tb.Value = 1;
            tb.ValueChanged += timeWarpTrackBar_ValueChanged;

            if (pendingLogStart != null)
            {
                // Start the pending log before loading the new city
                game.EventInput.Add(new StartInputLoggingCmd(pendingLogStart));
                pendingLogStart = null;
            }

            setCheckedGameMode(toolStripButtonInspect);
            game.EventInput.Add(new LoadGameCmd(city));
        }

        /// <summary>
        /// Only available while stopped, since the Run toggle disables Step during a run.
        /// </summary>
        private void toolStripButtonStep_Click(object sender, EventArgs e)
        {
            game.EventInput.Add(new DoSingleTimestepCmd());
        }

        /// <summary>
        /// Binds each toolbar or menu item to a key combination. The third argument is the text
        /// shown in tooltips; the File menu items pass null.
        /// </summary>
        private void initKeyboardShortcuts()
        {
            keyboardShortcuts = new List<KeyboardShortcut>();

            // File menu
            keyboardShortcuts.Add(
                new KeyboardShortcut(newToolStripMenuItemNew, Keys.Control | Keys.N, null)
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(openToolStripMenuItem1, Keys.Control | Keys.O, null)
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(saveToolStripMenuItem1, Keys.Control | Keys.S, null)
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(saveAsToolStripMenuItem, Keys.Shift | Keys.Control | Keys.S, null)
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(showTreeToolStripMenuItem, Keys.Control | Keys.Oemtilde, null)
            );

            // Mode altering: shown in tooltips
            // Edit
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonEdit, Keys.Control | Keys.E, "Ctrl+E")
            );

            // Road Segments
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonRoads, Keys.Control | Keys.R, "Ctrl+R")
            );

            // Entry/Exit
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonEntryExit, Keys.Control | Keys.T, "Ctrl+T")
            );

            // New Crossing
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonNewCrossing, Keys.Control | Keys.X, "Ctrl+X")
            );

            // Cars
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonCars, Keys.Control | Keys.C, "Ctrl+C")
            );

            // Delete
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonDelete, Keys.Control | Keys.Delete, "Ctrl+Del")
            );

            // Main controls
            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonUndo, Keys.Control | Keys.Z, "Ctrl+Z")
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonRedo, Keys.Control | Keys.Y, "Ctrl+Y")
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonRun, Keys.F9, "F9")
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonStep, Keys.F10, "F10")
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonStats, Keys.F11, "F11")
            );

            keyboardShortcuts.Add(
                new KeyboardShortcut(toolStripButtonAerial, Keys.F12, "F12")
            );

            // Setup runs only once the full list is built.
            foreach (KeyboardShortcut ks in keyboardShortcuts)
            {
                ks.Setup();
            }

            // Keys.Oemtilde has no friendly name of its own, so the menu shows this text instead.
            showTreeToolStripMenuItem.ShortcutKeyDisplayString = "Ctrl+~";
        }

        /// <summary>
        /// Moves each button's standard tooltip text into the title of a rich tooltip, then clears
        /// the original so two tooltips do not appear. Undo and Redo get a title with an empty
        /// body.
        /// </summary>
        private void initToolTips()
        {
            Ai.Control.ToolTip tip = new Ai.Control.ToolTip
            {
                EnableAutoClose = false,
                AnimationSpeed = 0
            };

            // Edit
            string toolText = toolStripButtonEdit.ToolTipText;
            toolStripButtonEdit.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonEdit, toolText);

            string tip_editString = "Click and drag red circles to change geometry." + Environment.NewLine;
            tip_editString += Environment.NewLine + "Double-click on an object to edit its properties." + Environment.NewLine;
            tip_editString += Environment.NewLine + "Click on an object and press the Delete key to" + Environment.NewLine;
            tip_editString += "delete it.";

            tip.SetToolTip(toolStripButtonEdit, tip_editString);

            // Road Segments
            toolText = toolStripButtonRoads.ToolTipText;
            toolStripButtonRoads.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonRoads, toolText);

            string tip_roadsString = "Click to set the coordinates of each road segment." + Environment.NewLine;
            tip_roadsString += Environment.NewLine + "Hold Shift to lock a segment's radius to the previous" + Environment.NewLine;
            tip_roadsString += "segment's radius." + Environment.NewLine;
            tip_roadsString += Environment.NewLine + "Hold Ctrl to lock to 90 and 45 degree angles." + Environment.NewLine;
            tip_roadsString += Environment.NewLine + "Hold Alt to start a new segment at the end point of" + Environment.NewLine;
            tip_roadsString += "an existing segment." + Environment.NewLine;
            tip_roadsString += Environment.NewLine + "Hold D to show debug info.";

            tip.SetToolTip(toolStripButtonRoads, tip_roadsString);

            // Entry/Exit
            toolText = toolStripButtonEntryExit.ToolTipText;
            toolStripButtonEntryExit.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonEntryExit, toolText);

            string tip_entryString = "Click near the start or end of a road segment." + Environment.NewLine;
            tip_entryString += "(that is not already linked to an intersection or to" + Environment.NewLine;
            tip_entryString += "another road segment) to create an Entry/Exit point." + Environment.NewLine;
            tip_entryString += Environment.NewLine + "Double-click on created Entry points to set the amount" + Environment.NewLine;
            tip_entryString += "of generated traffic.";

            tip.SetToolTip(toolStripButtonEntryExit, tip_entryString);

            // New Crossing
            toolText = toolStripButtonNewCrossing.ToolTipText;
            toolStripButtonNewCrossing.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonNewCrossing, toolText);

            string tip_crossingString = "To create a new intersection crossing, click at" + Environment.NewLine;
            tip_crossingString += "the end of the source road segment, and then at the" + Environment.NewLine;
            tip_crossingString += "beginning of the destination segment." + Environment.NewLine;
            tip_crossingString += Environment.NewLine + "To select a specific source lane, hold Control," + Environment.NewLine;
            tip_crossingString += "or for a lane group, hold Shift. Otherwise," + Environment.NewLine;
            tip_crossingString += "it will be chosen automatically." + Environment.NewLine;
            tip_crossingString += Environment.NewLine + "Click on the background to cancel.";

            tip.SetToolTip(toolStripButtonNewCrossing, tip_crossingString);

            // Cars
            toolText = toolStripButtonCars.ToolTipText;
            toolStripButtonCars.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonCars, toolText);

            string tip_carsString = "Click on a road to add a new car at that location." + Environment.NewLine;
            tip_carsString += Environment.NewLine + "Or to continuously add cars, hold down C while" + Environment.NewLine;
            tip_carsString += "running the simulation or moving the mouse.";

            tip.SetToolTip(toolStripButtonCars, tip_carsString);

            // Delete
            toolText = toolStripButtonDelete.ToolTipText;
            toolStripButtonDelete.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonDelete, toolText);

            string tip_deleteString = "Click on any object to delete it.";

            tip.SetToolTip(toolStripButtonDelete, tip_deleteString);

            // Undo
            toolText = toolStripButtonUndo.ToolTipText;
            toolStripButtonUndo.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonUndo, toolText);

            string tip_undoString = "";

            tip.SetToolTip(toolStripButtonUndo, tip_undoString);

            // Redo
            toolText = toolStripButtonRedo.ToolTipText;
            toolStripButtonRedo.ToolTipText = "";
            tip.SetToolTipTitle(toolStripButtonRedo, toolText);

            string tip_redoString = "";

            tip.SetToolTip(toolStripButtonRedo, tip_redoString);
        }

        /// <summary>
        /// Shortcuts are matched before normal key processing. A matched key returns true, so it
        /// never reaches Form1_KeyDown or the game's KeyInput.
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            foreach (KeyboardShortcut ks in keyboardShortcuts)
            {
                if (ks.HandleIfMatch(keyData))
                {
                    return true;
                }
            }

            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// The tree is forced visible, because statistics are picked from it. Undo and Redo are
        /// disabled while stats are shown.
        /// </summary>
        private void toolStripButtonStats_Click(object sender, EventArgs e)
        {
            setActiveDisplay(new StatsDisplay());

            if (!treeView1.Visible)
            {
                toggleTreeToolStripMenuItem_Click(null, null);
            }

            toolStripButtonUndo.Enabled = false;
            toolStripButtonRedo.Enabled = false;
        }

        /// <summary>
        /// Undo and Redo are re-enabled only if their lists, kept current by
        /// game_History_CountUpdated, have entries.
        /// </summary>
        private void toolStripButtonAerial_Click(object sender, EventArgs e)
        {
            setActiveDisplay(new AerialDisplay());
            toolStripButtonUndo.Enabled = toolStripButtonUndo.DropDownItems.Count > 0;
            toolStripButtonRedo.Enabled = toolStripButtonRedo.DropDownItems.Count > 0;
        }

        private void performanceTimelineToolStripMenuItem_Click(object sender, EventArgs e)
        {
            setActiveDisplay(new WindowsGame1.TimelineDisplay(game.Performance));
        }

        /// <summary>
        /// The picture box serves both the aerial and the timeline displays; the chart is used only
        /// for stats. Focus moves back to the form after the toolbar click.
        /// </summary>
        private void setActiveDisplay(Display disp)
        {
            pictureBox1.Visible = disp is AerialDisplay || disp is TimelineDisplay;
            chart1.Visible = disp is StatsDisplay;

            toolStripButtonAerial.Checked = disp is AerialDisplay;
            toolStripButtonStats.Checked = disp is StatsDisplay;
            performanceTimelinehorizontalToolStripMenuItem.Checked = disp is TimelineDisplay;

            game.ActiveDisplay = disp;
            Focus();
        }

        /// <summary>
        /// Every control that setCheckedGameMode keeps mutually exclusive: the fixed mode buttons,
        /// plus Debug items whose Tag is a GameMode. Debug items such as logging have no mode Tag
        /// and are skipped.
        /// </summary>
        private IEnumerable<Component> gameModeButtons
        {
            get
            {
                yield return toolStripButtonEdit;
                yield return toolStripButtonInspect;
                yield return toolStripButtonDelete;
                yield return toolStripButtonRoads;
                yield return toolStripButtonEntryExit;
                yield return toolStripButtonNewCrossing;
                yield return toolStripButtonCars;

                foreach (ToolStripItem item in toolStripDropDownButtonDebug.DropDownItems)
                {
                    if (item is ToolStripMenuItem && item.Tag is GameMode)
                    {
                        yield return item;
                    }
                }
            }
        }

        public bool ShowDebugMenu
        {
            get
            {
                return toolStripDropDownButtonDebug.Visible;
            }

            set
            {
                toolStripDropDownButtonDebug.Visible = value;
            }
        }

        /// <summary>
        /// Each mode button follows the same pattern: find the first mode of its type in ModeList,
        /// queue ModeCmd, then update the checked states.
        /// </summary>
        private void toolStripButtonEdit_Click(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is EditMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonEdit);
        }

        private void toolStripButtonInspect_Click(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is InspectMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonInspect);
        }

        private void toolStripButtonDelete_Click(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is DeleteMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonDelete);
        }

        private void toolStripButtonDebug_Click(object sender, EventArgs e)
        {

        }

        private void toolStripButtonRoads_ButtonClick(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is RoadsCreateMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonRoads);
        }

        private void toolStripButtonEntryExit_Click(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is EntryExitAddMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonEntryExit);
        }

        private void toolStripButtonCars_Click(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is CarsAddMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonCars);
        }

        private void toolStripButtonNewCrossing_Click(object sender, EventArgs e)
        {
            GameMode mode = game.ModeList.First(m => m is NewCrossingMode);
            game.EventInput.Add(new ModeCmd(mode));
            setCheckedGameMode(toolStripButtonNewCrossing);
        }

        /// <summary>
        /// Exactly one entry, the selected one, ends up checked. ToolStripSplitButton is not a
        /// ToolStripButton and has no Checked property, so it takes its own branch using
        /// EmulateChecked.
        /// </summary>
        private void setCheckedGameMode(Component selected)
        {
            // Remove Checked flag from all items
            foreach (Component item in gameModeButtons)
            {
                if (item is ToolStripMenuItem)
                {
                    (item as ToolStripMenuItem).Checked = (item == selected);
                }
                else if (item is ToolStripButton)
                {
                    (item as ToolStripButton).Checked = (item == selected);
                }
                else if (item is ToolStripSplitButton)
                {
                    (item as ToolStripSplitButton).EmulateChecked(item == selected);
                }
            }

            // Highlight the debug menu when one of its test modes is selected
            if (selected is ToolStripMenuItem)
            {
                // Only a Debug test-mode item is a ToolStripMenuItem among these, so a blue Debug
                // button means a test mode is active.
                toolStripDropDownButtonDebug.BackColor = Color.LightBlue;
            }
            else
            {
                toolStripDropDownButtonDebug.BackColor = System.Drawing.SystemColors.Control;
            }
        }

        /// <summary>
        /// Whether the save happened is ignored here; only the close and open prompts use the
        /// result.
        /// </summary>
        private void saveToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            save();
        }

        private void saveAsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            saveAs();
        }

        /// <summary>
        /// Attempts to save. Returns true if save occurred, false otherwise.
        /// </summary>
        private bool save()
        {
            // Sample and new cities carry FILENAME_SAMPLE_INDICATOR at the start of their name, so
            // Save goes to Save As instead of writing over a sample's name.
            if (game.City.FileName == null || game.City.FileName.StartsWith(Sample.FILENAME_SAMPLE_INDICATOR))
            {
                return saveAs();
            }

            saveHelper();
            return true;
        }

        /// <summary>
        /// Saves with new name. Returns true if saved, false if cancelled.
        /// </summary>
        private bool saveAs()
        {
            // The dialog is reset each time because it is shared with the log-file picker, which
            // sets its own filter and extension.
            saveFileDialog1.FileName = "";
            saveFileDialog1.Filter = saveOpenFilter;
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.DefaultExt = "trfgame";
            var ret = saveFileDialog1.ShowDialog();

            if (ret != DialogResult.OK)
            {
                return false;
            }

            // The city takes the new name before the write, so the title and later saves use it.
            game.City.FileName = saveFileDialog1.FileName;
            saveHelper();
            return true;
        }

        /// <summary>
        /// Saving "a.trfgame" writes "a.trfgame.tmp", deletes "a.trfgame", then renames the temp
        /// file. File.Delete does nothing for a missing file. File.Move fails if the target exists,
        /// which is why the delete comes first. Nothing here catches exceptions; if a step throws,
        /// UnsavedChanges stays true.
        /// </summary>
        private void saveHelper()
        {
            // The city is written beside the file first, so the previous copy is replaced only once
            // the new one is complete.
            string tempFile = game.City.FileName + ".tmp";
            FilesHelper.SerializeCity(game.City, tempFile);
            File.Delete(game.City.FileName);
            File.Move(tempFile, game.City.FileName);
            game.City.UnsavedChanges = false;
            updateTitleBar();
        }

        /// <summary>
        /// Unsaved changes are offered for saving before the file dialog. A failed load is reported
        /// to Bugsnag, and the current city stays loaded.
        /// </summary>
        private void openToolStripMenuItem1_Click(object sender, EventArgs e)
        {
            if (promptSaveChangesIfNeeded())
            {
                return;
            }

            openFileDialog1.FileName = "";
            openFileDialog1.Filter = saveOpenFilter;

            var ret = openFileDialog1.ShowDialog();

            if (ret != DialogResult.OK)
            {
                return;
            }

            string fileName = openFileDialog1.FileName;

            try
            {
                WindowsGame1.CityXaml_1_0_7.City city = FilesHelper.DeserializeCity(fileName);
                switchCityHelper(city);
            }
            catch (Exception ex)
            {
                bugsnag.Notify(ex);
            }
        }

        /// <summary>
        /// The sample marker is removed from the file name and "*" is appended when there are
        /// unsaved changes. A new city shows as "Traffic Game &lt;version&gt; - Untitled*".
        /// </summary>
        private void updateTitleBar()
        {
            if (game == null || game.City == null)
            {
                Text = titleBarBase;
            }
            else
            {
                Text = $"{titleBarBase} - {game.City.FileName.Replace(Sample.FILENAME_SAMPLE_INDICATOR, "")}{(game.City.UnsavedChanges ? "*" : "")}";
            }
        }

        private void newToolStripMenuItemNew_Click(object sender, EventArgs e)
        {
            if (promptSaveChangesIfNeeded())
            {
                return;
            }

            // The marker prefix makes the first Save go through Save As.
            WindowsGame1.CityXaml_1_0_7.City newCity = new WindowsGame1.CityXaml_1_0_7.City();
            newCity.FileName = $"{Sample.FILENAME_SAMPLE_INDICATOR}Untitled";
            switchCityHelper(newCity);
        }

        /// <summary>
        /// Moves and resizes the picture box by the tree's width so it fills the freed space or
        /// makes room again. With the tree at 358 pixels, a box at X=358 and 920 wide becomes X=0
        /// and 1278 wide. The width change raises SizeChanged, which resizes the game's back
        /// buffer.
        /// </summary>
        private void toggleTreeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (treeView1.Visible)
            {
                treeView1.Visible = false;
                showTreeToolStripMenuItem.Checked = false;
                pictureBox1.Location = new Point(pictureBox1.Location.X - treeView1.Width, pictureBox1.Location.Y);
                pictureBox1.Width += treeView1.Width;
            }
            else
            {
                treeView1.Visible = true;
                showTreeToolStripMenuItem.Checked = true;
                pictureBox1.Location = new Point(pictureBox1.Location.X + treeView1.Width, pictureBox1.Location.Y);
                pictureBox1.Width -= treeView1.Width;
            }
        }

        /// <summary>
        /// Only user selections are handled. In the aerial and timeline views, an Editable is sent
        /// as a tree selection, and a Stage is sent with its parent node's Tag as the controller.
        /// In the stats view, the statistic or sub-statistic is drawn, and anything else clears the
        /// chart.
        /// </summary>
        private void treeView1_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (e.Action == TreeViewAction.Unknown)
            {
                return;
            }

            if (game.ActiveDisplay is AerialDisplay || game.ActiveDisplay is TimelineDisplay)
            {
                if (treeView1.SelectedNode != null)
                {
                    if (treeView1.SelectedNode.Tag is Editable)
                    {
                        game.EventInput.Add(new TreeSelectionCmd(treeView1.SelectedNode.Tag));
                    }
                    else if (treeView1.SelectedNode.Tag is Stage)
                    {
                        game.EventInput.Add(new SetControllerStageCmd(treeView1.SelectedNode.Tag as Stage, treeView1.SelectedNode.Parent.Tag));
                    }
                }
            }
            else if (game.ActiveDisplay is StatsDisplay)
            {
                if (treeView1.SelectedNode?.Tag is Statistic)
                {
                    displaySelectedStat(treeView1.SelectedNode.Tag as Statistic);
                }
                else if (treeView1.SelectedNode?.Tag is SubstatSelection)
                {
                    displaySubstat(treeView1.SelectedNode.Tag as SubstatSelection);
                }
                else
                {
                    displaySelectedStat(null);
                }
            }
        }

        /// <summary>
        /// SelectedNode still holds the outgoing node at this point, so the deselect and unset
        /// commands refer to the previous selection, before AfterSelect sends the new one.
        /// </summary>
        private void treeView1_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // As in AfterSelect, a selection set in code is not echoed back as a deselection.
            if (e.Action == TreeViewAction.Unknown)
                return;
            if (game.ActiveDisplay is AerialDisplay || game.ActiveDisplay is TimelineDisplay)
            {
                if (treeView1.SelectedNode != null)
                {
                    if (treeView1.SelectedNode.Tag is Editable)
                    {
                        game.EventInput.Add(new TreeDeselectionCmd(treeView1.SelectedNode.Tag));
                    }
                    else if (treeView1.SelectedNode.Tag is Stage)
                    {
                        game.EventInput.Add(new UnsetControllerStageCmd(treeView1.SelectedNode.Tag as Stage, treeView1.SelectedNode.Parent.Tag));
                    }
                }
            }
        }

        /// <summary>
        /// The button face always undoes one step; the drop-down items undo several.
        /// </summary>
        private void toolStripButtonUndo_Click(object sender, EventArgs e)
        {
            game.EventInput.Add(new UndoCmd(1));
        }

        private void toolStripButtonRedo_Click(object sender, EventArgs e)
        {
            game.EventInput.Add(new RedoCmd(1));
        }

        private void toolStripButtonUndo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Tag holds the 1-based position set in game_History_CountUpdated.
            game.EventInput.Add(new UndoCmd((int)e.ClickedItem.Tag));
        }

        private void toolStripButtonRedo_DropDownItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            game.EventInput.Add(new RedoCmd((int)e.ClickedItem.Tag));
        }

        /// <summary>
        /// Passes the raw wheel delta, commonly 120 per notch, and leaves the conversion to the
        /// game.
        /// </summary>
        private void Form1_MouseWheel(object sender, MouseEventArgs e)
        {
            game.EventInput.Add(new ScrollDeltaCmd(e.Delta));
        }

        private void pictureBox1_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Only a left-button double-click sends DoubleClickCmd.
        /// </summary>
        private void pictureBox1_DoubleClick(object sender, EventArgs e)
        {
            if ((e as MouseEventArgs).Button == MouseButtons.Left)
            {
                game.EventInput.Add(new DoubleClickCmd());
            }
        }

        private void pictureBox1_MouseClick(object sender, MouseEventArgs e)
        {
            // A left click counts only if the mouse did not move since mouse-down.
            if (mouseStill && e.Button == MouseButtons.Left)
            {
                game.EventInput.Add(new ClickCmd());
            }
        }

        private void pictureBox1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                game.EventInput.Add(new DoubleClickCmd());
            }
        }

        /// <summary>
        /// The game's mouse position is updated before the command is queued, so the game sees
        /// where the press happened. Left press arms mouseStill; right press sends RightClickCmd.
        /// </summary>
        private void pictureBox1_MouseDown(object sender, MouseEventArgs e)
        {
            // Converts the current screen cursor position into picture-box coordinates instead of
            // using e.Location.
            Point pt = pictureBox1.PointToClient(Control.MousePosition);
            game.MouseLocationX = pt.X;
            game.MouseLocationY = pt.Y;

            if (e.Button == MouseButtons.Left)
            {
                mouseStill = true;
                game.EventInput.Add(new MouseDownCmd());
            }
            else if (e.Button == MouseButtons.Right)
            {
                game.EventInput.Add(new RightClickCmd());
            }

            // Modifier state is read from Control.ModifierKeys, because mouse events carry no key
            // flags.
            game.KeyInput.UpdateModifierStates((ModifierKeys & Keys.Alt) == Keys.Alt, (ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Shift) == Keys.Shift);
        }

        private void pictureBox1_MouseHover(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Updates modifiers and cursor position, clears mouseStill once the point changes, and
        /// shows or hides the game's cursor text next to the pointer.
        /// </summary>
        private void pictureBox1_MouseMove(object sender, MouseEventArgs e)
        {
            game.KeyInput.UpdateModifierStates((ModifierKeys & Keys.Alt) == Keys.Alt, (ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Shift) == Keys.Shift);

            Point pt = pictureBox1.PointToClient(Control.MousePosition);
            game.MouseLocationX = pt.X;
            game.MouseLocationY = pt.Y;

            if (prevLoc.HasValue)
            {
                if (prevLoc.Value.X != pt.X || prevLoc.Value.Y != pt.Y)
                {
                    mouseStill = false;
                }
            }

            if (tipGameRequested == null)
            {
                tipGameRequested = new System.Windows.Forms.ToolTip();
            }

            if (string.IsNullOrEmpty(game.CursorText))
            {
                tipGameRequested.Hide(this);
            }
            else
            {
                // A duration of int.MaxValue milliseconds keeps the tip up until the next move
                // hides or replaces it.
                tipGameRequested.Show(game.CursorText, this, pt, int.MaxValue);
            }

            prevLoc = pt;
        }

        private void pictureBox1_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                game.EventInput.Add(new MouseUpCmd());
            }

            game.KeyInput.UpdateModifierStates((ModifierKeys & Keys.Alt) == Keys.Alt, (ModifierKeys & Keys.Control) == Keys.Control, (ModifierKeys & Keys.Shift) == Keys.Shift);
        }

        /// <summary>
        /// The dialog edits the form's own Options instance.
        /// </summary>
        private void optionsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            new FormOptions { Options = this.Options }.ShowDialog();
        }

        /// <summary>
        /// With KeyPreview on, the form sees keys before its child controls. Alt+F4 and Alt+Space
        /// return early and stay unhandled, so Windows still processes them. Every other key is
        /// marked handled and its KeyPress is suppressed.
        /// </summary>
        private void Form1_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F4 && e.Alt)
            {
                // Let Alt+F4 close the window.
                return;
            }

            if (e.KeyCode == Keys.Space && e.Alt)
            {
                // Let Alt+Space open the system menu.
                return;
            }

            if (!_ignoreKeys.Contains(e.KeyCode))
            {
                // KeyValue is the integer key code, so the game receives the same number for a key
                // whatever the keyboard layout produces as text.
                game.KeyInput.KeyDown(e.KeyValue);
            }

            game.KeyInput.UpdateModifierStates(e.Alt, e.Control, e.Shift);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        /// <summary>
        /// Mirrors KeyDown, so the game sees a release for each forwarded key.
        /// </summary>
        private void Form1_KeyUp(object sender, KeyEventArgs e)
        {
            if (!_ignoreKeys.Contains(e.KeyCode))
            {
                game.KeyInput.KeyUp(e.KeyValue);
            }

            game.KeyInput.UpdateModifierStates(e.Alt, e.Control, e.Shift);
            e.Handled = true;
            e.SuppressKeyPress = true;
        }

        private void checkForUpdatesToolStripMenuItem_Click(object sender, EventArgs e)
        {
            Program.CheckForUpdates();
        }

        private void inputStatusToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // When off, the next status update blanks the two labels.
            showInputStatusInStatusBar = !showInputStatusInStatusBar;
            inputStatusToolStripMenuItem.Checked = showInputStatusInStatusBar;
        }

        /// <summary>
        /// Unchecked means idle: the user picks a file and the item goes indeterminate until a city
        /// loads. Clicking again either cancels the pending path, or, once switchCityHelper has
        /// consumed it, sends StopInputLoggingCmd.
        /// </summary>
        private void loggingToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (loggingToolStripMenuItem.CheckState != CheckState.Unchecked)
            {
                // Checked or indeterminate state
                if (pendingLogStart != null)
                {
                    // Cancel pending log
                    pendingLogStart = null;
                    loggingToolStripMenuItem.CheckState = CheckState.Unchecked;
                }
                else
                {
                    game.EventInput.Add(new StopInputLoggingCmd());
                    loggingToolStripMenuItem.CheckState = CheckState.Unchecked;
                }

                return;
            }

            saveFileDialog1.FileName = "";
            saveFileDialog1.Filter = "Traffic Game debug log (*.log)|*.log";
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.DefaultExt = "log";
            var ret = saveFileDialog1.ShowDialog();

            if (ret != DialogResult.OK)
            {
                return;
            }

            // Don't create files until a change-city command actually arrives
            pendingLogStart = saveFileDialog1.FileName;
            // Indeterminate until logging actually starts
            loggingToolStripMenuItem.CheckState = CheckState.Indeterminate;
            MessageBox.Show("Logging will start upon the next change-city command.");
        }

        private void pictureBox1_MouseCaptureChanged(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Loads the city's speed into the slider in tenths, 1.5 becoming 15. The value is
        /// truncated, so 0.15 becomes 1.
        /// </summary>
        private void toolStripButtonRun_DropDownOpening(object sender, EventArgs e)
        {
            var dd = toolStripButtonRun.DropDown as HostedRunButtonDropDown;
            dd.TimeWarpLabeledBar.TrackBar.Value = (int)(game.City.SpeedScaleFactor * 10);
        }

        /// <summary>
        /// The attributes editor opens with the road mode's current defaults.
        /// </summary>
        private void toolStripButtonRoads_DropDownOpening(object sender, EventArgs e)
        {
            var mode = game.ModeList.First(m => m is RoadsCreateMode) as RoadsCreateMode;
            var d = toolStripButtonRoads.DropDown as HostedRoadAttributesControl;
            d.RoadAttributesControl.ForwardAttributes = mode.AttrDefault;
        }

        /// <summary>
        /// Edits made in the drop-down reach the game only when it closes, as a queued
        /// SetRoadCreationAttrCmd.
        /// </summary>
        private void toolStripButtonRoads_DropDownClosed(object sender, EventArgs e)
        {
            var d = (toolStripButtonRoads.DropDown as HostedRoadAttributesControl).RoadAttributesControl;
            game.EventInput.Add(new SetRoadCreationAttrCmd(d.ForwardAttributes));
        }
    }
}
