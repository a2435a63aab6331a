/*
 * Tests the WinForms front end by building real forms and controls, acting on them as a user
 * would, and checking what reaches the game or the edited objects. Each test that involves the
 * game or its windows first sets the shared static MyUIManager.Instance to a fresh
 * MyWinFormsPlatformUIManager, so handlers attached by an earlier test don't carry over. When a
 * dialog runs its own modal loop, a WinForms Timer ticking every 50 ms plays the user from inside
 * that loop and stops itself once it has acted. Private members such as continueInit, toolbar
 * fields and the City property are reached by reflection. Several tests share the helpers type and
 * allControls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.MyUI;
using WindowsGame1.TestData;
using WinFormsGameUi;
using Xunit;

namespace Tests
{
    public class FrontEndTests
    {
        /// <summary>
        /// A bare Form that also implements IMyForm, so it can stand as the form of a queued
        /// ShowDialogRequest.
        /// </summary>
        class TestForm : Form, IMyForm
        {
        }

        [Fact]
        public void KeyboardShortcut_ClicksItsItem_OnlyOnItsKeysAndWhenEnabled()
        {
            // Clicks on the plain button and on the split button's button part are counted
            // separately.
            int clicks = 0, buttonClicks = 0;
            var button = new ToolStripButton("Edit");
            button.Click += (s, e) => clicks++;
            // The third argument is the display text for the keys; Setup appends it to the
            // button's tooltip in parentheses, giving "Edit (Ctrl+E)".
            var edit = new KeyboardShortcut(button, Keys.Control | Keys.E, "Ctrl+E");
            edit.Setup();
            Assert.Equal("Edit (Ctrl+E)", button.ToolTipText);

            // Matching is on the whole key combination: E alone lacks Control and Ctrl+Shift+E has
            // an extra modifier, so neither is handled or clicks.
            Assert.False(edit.HandleIfMatch(Keys.E));
            Assert.False(edit.HandleIfMatch(Keys.Control | Keys.Shift | Keys.E));
            Assert.Equal(0, clicks);
            // A true result means the key was handled; the item's Click fires once.
            Assert.True(edit.HandleIfMatch(Keys.Control | Keys.E));
            Assert.Equal(1, clicks);

            // A disabled item swallows its keys without acting (e.g. Ctrl+Z with nothing to undo).
            button.Enabled = false;
            Assert.True(edit.HandleIfMatch(Keys.Control | Keys.E));
            Assert.Equal(1, clicks);

            // A split button's shortcut acts as a click on its button part.
            var split = new ToolStripSplitButton("Add Roads");
            split.ButtonClick += (s, e) => buttonClicks++;
            // The split button gets no Setup call here; HandleIfMatch alone raises its
            // ButtonClick.
            Assert.True(new KeyboardShortcut(split, Keys.Control | Keys.R, "Ctrl+R").HandleIfMatch(Keys.Control | Keys.R));
            Assert.Equal(1, buttonClicks);

            // Menu entries show their keys instead.
            var menuItem = new ToolStripMenuItem("New");
            // With no display text given, Setup still produces "Ctrl+N" from the keys themselves.
            new KeyboardShortcut(menuItem, Keys.Control | Keys.N, null).Setup();
            Assert.Equal("Ctrl+N", menuItem.ShortcutKeyDisplayString);
        }

        [Fact]
        public void DialogHelper_ShowsQueuedForms_OneAtATime_WhenIdle()
        {
            // One helper queues every request; nothing is shown until App_Idle runs.
            var helper = new DialogHelper();
            var shown = new List<string>();
            var closed = new List<string>();
            // Holds a copy of what had been shown at the moment the first dialog's inner idle ran,
            // so it must be just "first".
            var shownWhileFirstOpen = new List<string>();

            // A visible owner window whose Enabled state is checked after the dialogs are done.
            using (var owner = new Form { ShowInTaskbar = false })
            {
                owner.Show();

                // Builds a request whose form records itself when shown, optionally fires an idle
                // from inside its own modal loop, and then hides itself.
                ShowDialogRequest request(string name, bool idleWhileOpen)
                {
                    var f = new TestForm { Text = name, ShowInTaskbar = false };
                    f.Shown += (s, e) =>
                    {
                        shown.Add(name);
                        if (idleWhileOpen)
                        {
                            // The dialog's own message loop goes idle too; that must not show the next form.
                            helper.App_Idle(null, EventArgs.Empty);
                            shownWhileFirstOpen.AddRange(shown);
                        }
                        // Hidden rather than closed, as the intersection and crossing forms do.
                        f.BeginInvoke((Action)(() => f.Visible = false));
                    };
                    // The Closed callback records the form's Text, giving the order in which
                    // requests finished.
                    return new ShowDialogRequest { Form = f, Closed = x => closed.Add(((Form)x).Text) };
                }

                helper.Enqueue(request("first", true));
                // A null request sits between the two real ones and is passed over without showing
                // anything.
                helper.Enqueue(null);
                helper.Enqueue(request("second", false));
                Assert.Empty(shown);

                // A single idle call works through the whole queue, showing first, then second
                // after first is hidden.
                helper.App_Idle(null, EventArgs.Empty);

                Assert.Equal(new[] { "first" }, shownWhileFirstOpen);
                Assert.Equal(new[] { "first", "second" }, shown);
                Assert.Equal(new[] { "first", "second" }, closed);
                // The owner is enabled again once both modal dialogs have ended.
                Assert.True(owner.Enabled);

                // With the queue empty, a further idle shows nothing more.
                helper.App_Idle(null, EventArgs.Empty);
                Assert.Equal(2, shown.Count);
            }
        }

        [Fact]
        public void RoadDialog_SendsTheEditedCopy_WhenClosed()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            var helper = new DialogHelper();
            // Dialog requests go into the helper's queue, so ShowAuto below only enqueues and the
            // dialog opens on App_Idle.
            MyUIManager.Instance.ShowDialog += helper.Enqueue;

            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                City city = new TIntersection().GetSample();
                RoadSeg seg = city.GetAllSegsInRoads().First();
                int straight = seg.Attributes.NumStraight;
                // The lanes are copied to a list now so the later comparison is against the state
                // before the dialog.
                var lanesBefore = seg.Attributes.Lanes.ToList();

                // The user, seen from inside the dialog's message loop: one more straight lane, then Close.
                Form form = null;
                // Plays the user from inside the road dialog's modal loop.
                var user = new Timer { Interval = 50 };
                user.Tick += (s, e) =>
                {
                    // Ticks that come before the road form is visible find nothing and wait for
                    // the next tick.
                    form = Application.OpenForms.OfType<Form>().FirstOrDefault(f => f is IFormRoad && f.Visible);
                    if (form == null)
                        return;
                    user.Stop();
                    // The lane counts in layout order: left, straight, right, within intersection.
                    allControls(form).OfType<NumericUpDown>().ElementAt(1).Value = straight + 1;
                    form.Close();
                };
                user.Start();

                // Only queues the dialog: no command has reached the game yet.
                ShowWindowHelper.ShowAuto(seg, game);
                Assert.Empty(game.EventInput);
                // Runs the queued dialog modally; it returns after the timer has set the lane
                // count and closed the form.
                helper.App_Idle(null, EventArgs.Empty);
                user.Dispose();
                Assert.NotNull(form);

                // The last event is the command holding the edited copy: the segment's ID, the new
                // straight count, and the unedited fields copied over unchanged.
                var cmd = Assert.IsType<ChangeRoadAttrCmd>(game.EventInput.Last());
                Assert.Equal(seg.ID.Value, cmd.RoadSegID);
                Assert.Equal(straight + 1, cmd.Attributes.NumStraight);
                Assert.Equal(seg.Attributes.NumLeft, cmd.Attributes.NumLeft);
                Assert.Equal(seg.Attributes.LaneWidth, cmd.Attributes.LaneWidth);
                // The road itself changes only when the game runs the command.
                Assert.Equal(straight, seg.Attributes.NumStraight);
                Assert.Equal(lanesBefore, seg.Attributes.Lanes);
            }
        }

        [Fact]
        public void OptionsDialog_SetsTheChangedOptions_WithAutoThreads()
        {
            // A fixed thread count to start from, so the switch to automatic shows as a change to
            // null.
            var options = new Options { NumThreads = 4 };
            string threadsText = null;

            using (var form = new FormOptions { Options = options })
            {
                // Plays the user once the options form is visible inside ShowDialog.
                var user = new Timer { Interval = 50 };
                user.Tick += (s, e) =>
                {
                    if (!form.Visible)
                        return;
                    user.Stop();
                    // Single: the form holds exactly one thread box with an automatic setting.
                    var threads = allControls(form).OfType<WinFormsGameUi.Panels.NumericUpDownWithAuto>().Single();
                    // Typed a letter at a time.
                    threads.Text = "a";
                    threads.Text = "auto";
                    // The first check box in control order is the one that, per the final
                    // assertion, sets ShowDebugMenu.
                    allControls(form).OfType<CheckBox>().First().Checked = true;
                    // OK writes the controls' values into Options and ends the modal loop, letting
                    // ShowDialog return.
                    form.AcceptButton.PerformClick();
                    // Read after OK: the typed "auto" is shown as "Auto".
                    threadsText = threads.Text;
                };
                user.Start();
                // Blocks in the modal loop, where the timer ticks.
                form.ShowDialog();
                user.Dispose();
            }

            // "Auto" is kept as null: one thread per processor.
            Assert.Equal("Auto", threadsText);
            Assert.Null(options.NumThreads);
            Assert.True(options.ShowDebugMenu);
        }

        [Fact]
        public void IntersectionDialog_TakesTheNumbersTypedOnEveryOpening()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            City city = new TIntersection().GetSample();
            // The sample city has one intersection; Single fails otherwise.
            Intersection isec = city.Intersections.Single();
            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                // The one kept form is opened three times; the numbers are typed, then Return or Tab.
                foreach (var (stages, greenSec, pressReturn) in new[] { (2, 45, true), (3, 20, false), (4, 60, true) })
                {
                    // The dialog handler acts synchronously: it checks that the stages box shows
                    // the current stage count, types both numbers, then reports the form closed.
                    MyUIManager.Instance.ShowDialog = req =>
                    {
                        var form = (Form)req.Form;
                        var stagesBox = (NumericUpDown)form.Controls.Find("numericUpDownStages", true).Single();
                        // Proves the reopened form reloads from the intersection, e.g. it shows 2
                        // on the second pass after the first pass set two stages.
                        Assert.Equal(isec.Controller.Stages.Count.ToString(), stagesBox.Text);
                        type(stagesBox, stages, pressReturn);
                        type((NumericUpDown)form.Controls.Find("numericUpDownTimeGreen", true).Single(), greenSec, pressReturn);
                        req.Closed(req.Form);
                    };
                    // Cleared so Single below sees only the command from this opening.
                    game.EventInput.Clear();
                    ShowWindowHelper.ShowIntersectionWindow(isec, game);
                    ((SetIntersectionControllerCmd)game.EventInput.Single()).Process(city);

                    // After the command runs, the stage count and every stage's green time match
                    // what was typed, e.g. 3 stages of 20 s on the second pass.
                    Assert.Equal(stages, isec.Controller.Stages.Count);
                    Assert.All(isec.Controller.Stages, s => Assert.Equal(greenSec, s.TimeGreen.TotalSeconds));
                }
            }
        }

        /// <summary>
        /// Types the number into the box's text box, then presses Return or leaves it as Tab does.
        /// </summary>
        static void type(NumericUpDown box, int number, bool pressReturn)
        {
            // The NumericUpDown's inner edit box; Single assumes it has exactly one TextBox child.
            var textBox = box.Controls.OfType<TextBox>().Single();
            textBox.Text = number.ToString();
            // OnKeyPress and OnLostFocus are protected, so they are called by reflection; a '\r'
            // key press stands for Return, a lost focus for Tab.
            string method = pressReturn ? "OnKeyPress" : "OnLostFocus";
            EventArgs args = pressReturn ? new KeyPressEventArgs('\r') : EventArgs.Empty;
            textBox.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(textBox, new object[] { args });
        }

        /// <summary>
        /// Yields every descendant of c depth-first, each parent before its own children; c itself
        /// is not included.
        /// </summary>
        static IEnumerable<Control> allControls(Control c)
        {
            foreach (Control child in c.Controls)
            {
                yield return child;
                foreach (var grandChild in allControls(child))
                    yield return grandChild;
            }
        }

        [Fact]
        public void Tree_FollowsTheGamesAdditionsRemovalsAndSelection()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            var ui = MyUIManager.Instance;

            using (var form = new Form1())
            using (var game = new Game1(form.PictureBox1.Handle, null))
            {
                form.game = game;
                // continueInit is private and is invoked to finish the form's setup after the game
                // is attached.
                typeof(Form1).GetMethod("continueInit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                TreeView tree = form.Controls.OfType<TreeView>().Single();
                City city = new TIntersection().GetSample();
                var segs = city.GetAllSegsInRoads().ToList();

                // The re-init, the additions and the selection below take effect when
                // ProcessTreeUpdates runs.
                ui.TreeReInit(true, true);
                foreach (var seg in segs)
                    ui.TreeAdd(seg);
                foreach (var portal in city.Portals)
                    ui.TreeAdd(portal);
                ui.ProcessTreeUpdates();

                Assert.Equal(new[] { "Road segs", "Intersections", "Entry/Exits" }, tree.Nodes.Cast<TreeNode>().Select(n => n.Text));
                TreeNode roads = tree.Nodes[0];
                Assert.True(roads.IsExpanded);
                // Each child node's Tag is the added object itself, in the order of adding.
                Assert.Equal(segs, roads.Nodes.Cast<TreeNode>().Select(n => n.Tag));
                Assert.Equal(city.Portals, tree.Nodes[2].Nodes.Cast<TreeNode>().Select(n => n.Tag));

                // With both flags false the existing nodes survive: the roads root held earlier
                // still lists the remaining segments after the removal.
                ui.TreeReInit(false, false);
                ui.TreeRemove(segs[0]);
                ui.TreeSelect(segs[1]);
                ui.ProcessTreeUpdates();

                Assert.Equal(segs.Skip(1), roads.Nodes.Cast<TreeNode>().Select(n => n.Tag));
                // Selecting through the UI manager sets the tree's selected node.
                Assert.Same(segs[1], tree.SelectedNode.Tag);

                // A selection the game makes is not sent back to it as a deselection.
                game.EventInput.Clear();
                ui.TreeSelect(segs[2]);
                ui.ProcessTreeUpdates();
                Assert.Empty(game.EventInput);

                // The stats view has no root for road segments: their removal is skipped.
                game.ActiveDisplay = new StatsDisplay();
                ui.TreeReInit(true, false);
                ui.TreeRemove(segs[3]);
                ui.ProcessTreeUpdates();
                // The aerial display is restored so the rebuild below has the segment roots again.
                game.ActiveDisplay = new AerialDisplay();

                // A rebuild starts from empty roots, without the old selection.
                ui.TreeReInit(true, false);
                ui.ProcessTreeUpdates();

                Assert.Null(tree.SelectedNode);
                // The road root is empty after the rebuild even though segments were in it before.
                Assert.Empty(tree.Nodes[0].Nodes);
            }
        }

        [Fact]
        public void RunAndAddRoadsDropDowns_GiveTheKeysBackToTheMainWindow_WhenClosed()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            using (var form = new Form1())
            using (var game = new Game1(form.PictureBox1.Handle, null))
            {
                form.game = game;
                typeof(Form1).GetMethod("continueInit", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, null);
                // The City property's setter is used by reflection with a sample city, so F9 has
                // something to run.
                typeof(Game1).GetProperty("City").SetValue(game, new TIntersection().GetSample());
                // Shown so its controls can hold focus.
                form.Show();
                // F9 runs the city after the first drop-down, and stops it after the second.
                foreach (var (name, command) in new[] { ("toolStripButtonRun", typeof(RunCmd)), ("toolStripButtonRoads", typeof(StopCmd)) })
                {
                    // The split buttons are private fields of Form1, read by reflection.
                    var button = (ToolStripSplitButton)typeof(Form1).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                    // The form doesn't dispose the drop-down, and Mono's finalizer can't.
                    using (ToolStripDropDown dropDown = button.DropDown)
                    {
                        button.ShowDropDown();
                        // DoEvents lets the drop-down actually open, and after the close lets
                        // focus settle, before it is checked.
                        Application.DoEvents();
                        dropDown.Close(ToolStripDropDownCloseReason.Keyboard);
                        Application.DoEvents();

                        // F9 goes where the focus is, and reaches the city only if that is in the main window.
                        game.EventInput.Clear();
                        var f9 = Message.Create(IntPtr.Zero, 0x100, (IntPtr)Keys.F9, IntPtr.Zero);
                        // Exactly one control, in the form or the drop-down, must have focus; it
                        // must report the key handled.
                        Assert.True(allControls(form).Concat(allControls(dropDown)).Single(c => c.Focused).PreProcessMessage(ref f9));
                        // The command alternates with the run state: RunCmd after the first
                        // drop-down, StopCmd after the second.
                        Assert.IsType(command, game.EventInput.Single());
                    }
                }
            }
        }

        [Fact]
        public void CrossingDialog_ListsOnlyTheCurrentCrossingsOptions_WhenShownForAnother()
        {
            City city = new TIntersection().GetSample();
            var crossings = city.GetAllCrossings().ToList();
            var changes = new List<object>();
            using (var form = new WinFormsGameUi.Panels.FormCrossing())
            {
                // Every change callback records its argument, so any raised while a crossing is
                // shown would land in changes.
                form.SrcFilterChanged = x => changes.Add(x);
                form.DestFilterChanged = x => changes.Add(x);
                form.MappingMethodChanged = x => changes.Add(x);
                ComboBox list(string name) => (ComboBox)form.Controls.Find(name, true).Single();

                // The same form shows one crossing, then another.
                foreach (CrossingInfo cr in new[] { crossings.First(), crossings.Last() })
                {
                    form.Crossing = cr;
                    // Each filter list holds six fixed entries plus one per lane segment of that
                    // side, so a source with two lane segments lists 8.
                    Assert.Equal(6 + cr.Src.LaneSegments.Count, list("comboBoxSrcFilter").Items.Count);
                    Assert.Equal(6 + cr.Dest.LaneSegments.Count, list("comboBoxDestFilter").Items.Count);
                    Assert.Equal(3, list("comboBoxMappingMethod").Items.Count);
                    // The selected entries are the crossing's own filters, not those of the
                    // crossing shown before.
                    Assert.Equal(cr.SrcFilter, list("comboBoxSrcFilter").SelectedItem);
                    Assert.Equal(cr.DestFilter, list("comboBoxDestFilter").SelectedItem);
                }
                // Showing a crossing changes none of them.
                Assert.Empty(changes);
            }
        }

        [Fact]
        public void Save_KeepsThePreviousCopy_WhenTheCityCannotBeWritten()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            using (var form = new Form1())
            using (var game = new Game1(form.PictureBox1.Handle, null))
            {
                form.game = game;
                City city = new TIntersection().GetSample();
                // A fresh file name in the temp folder, so runs don't overwrite each other.
                city.FileName = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".trfgame");
                typeof(Game1).GetProperty("City").SetValue(game, city);
                var save = (ToolStripMenuItem)typeof(Form1).GetField("saveToolStripMenuItem1", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(form);
                // The first save writes a good copy under the city's current name.
                save.PerformClick();
                string name = city.Name;

                // A name pasted with a control character cannot be written as XML.
                city.Name = "Main\u0001";
                bool failed = false;
                try
                {
                    // The failing save throws ArgumentException out of PerformClick.
                    save.PerformClick();
                }
                catch (ArgumentException)
                {
                    failed = true;
                }
                Assert.True(failed);

                // The file still reads back with the first save's name, so the failed save left
                // the earlier copy in place.
                Assert.Equal(name, FilesHelper.DeserializeCity(city.FileName).Name);
            }
        }
    }
}
