/*
 * Runs two tests on the TIntersection sample: one sends controller commands through undo and redo
 * and checks the intersection's light after each, the other swaps the dialog display for a
 * callback that drives the portal form, then applies the command that form queues. Each test sets
 * the static MyUIManager.Instance first, since its value carries over between tests.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using WindowsGame1;
using WindowsGame1.CityXaml_1_0_7;
using WindowsGame1.CityXaml_1_0_7.TrafficControllers;
using WindowsGame1.MyUI;
using WindowsGame1.TestData;
using WinFormsGameUi;
using Xunit;

namespace Tests
{
    public class ControlTests
    {
        /// <summary>
        /// A light with a green time given to an intersection that had none goes away again on
        /// undo and comes back on redo.
        /// </summary>
        [Fact]
        public void IntersectionController_GivenWithGreenTime_WhereNoneWas_UndoesAndRedoes()
        {
            MyUIManager.Instance = null;
            City city = new TIntersection().GetSample();
            Intersection isec = city.Intersections.Single();
            // Clears any controller first, so the undo below has no light to return to.
            new SetIntersectionControllerCmd(isec.ID.Value, null, null, null).Process(city);

            new SetIntersectionControllerCmd(isec.ID.Value, nameof(TimedTrafficLight), 2, 20).Process(city);
            // Undoes one step, the command just above, leaving the state set by the clearing
            // command.
            new UndoCmd(1).Process(city);
            Assert.Null(isec.Controller);

            new RedoCmd(1).Process(city);
            Assert.IsType<TimedTrafficLight>(isec.Controller);
            Assert.Equal(new[] { 20.0, 20.0 }, isec.Controller.Stages.Select(s => s.TimeGreen.TotalSeconds));
        }

        /// <summary>
        /// In the portal dialog the user sets the shares by hand and drags every slider to 0: each
        /// destination then gets no traffic.
        /// </summary>
        [Fact]
        public void PortalDialog_EverySliderAtZero_GivesPortionsOfZero()
        {
            MyUIManager.Instance = new MyWinFormsPlatformUIManager();
            City city = new TIntersection().GetSample();
            Portal entry = city.Portals.First();
            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                // The callback runs in place of showing the form, then reports it closed as a user
                // would.
                MyUIManager.Instance.ShowDialog = req =>
                {
                    ((IFormPortal)req.Form).DestModeManual = true;
                    foreach (var bar in ((Form)req.Form).Controls.OfType<Panel>().Single().Controls.OfType<TrackBar>())
                    {
                        bar.Value = 0;
                        // Setting Value does not raise Scroll, and OnScroll is protected, so
                        // reflection calls it to act like a drag.
                        typeof(TrackBar).GetMethod("OnScroll", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(bar, new object[] { EventArgs.Empty });
                    }
                    req.Closed(req.Form);
                };
                // The dialog's result is queued as exactly one command in EventInput, not applied,
                // so the test applies it.
                ShowWindowHelper.ShowPortalWindow(entry, game);
                ((ChangePortalAttrCmd)game.EventInput.Single()).Process(city);

                // Without this, Assert.All would pass on an empty list.
                Assert.NotEmpty(entry.Destinations);
                Assert.All(entry.Destinations, d => Assert.Equal(0.0, d.Portion));
            }
        }
    }
}
