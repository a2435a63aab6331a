using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using WindowsGame1;
using WindowsGame1.Stats;
using Xunit;

namespace Tests
{
    public class RuntimeTests
    {
        /// <summary>
        /// Alt+Left in the performance timeline, opened right after the first frame when no frame
        /// is complete yet, finds no frame to move from and leaves the camera be.
        /// </summary>
        [Fact]
        public void Timeline_AltArrow_WithNoFrameSpans_KeepsRunning()
        {
            using (var surface = new Panel())
            using (var game = new Game1(surface.Handle, null))
            {
                int index = 0;
                game.IsMouseInWindow = () => false;
                game.GetMockFrame = () => new FrameDebugInfo
                {
                    ElapsedMilliseconds = 16,
                    Keys = index == 1 ? new[] { Keys.LeftAlt, Keys.Left } : null,
                    MouseRay = new RayXaml { PositionZ = 100, DirectionZ = -1 }
                };
                game.AfterMockFrameProcessed = () =>
                {
                    // As the Debug menu's Performance timeline item does.
                    if (index == 0)
                        game.ActiveDisplay = new TimelineDisplay(game.Performance);
                    if (++index == 3)
                        game.Exit();
                };
                game.Run();

                Assert.Equal(3, index);
            }
        }

        /// <summary>
        /// With two simulation threads, a worker that fails on the background task makes
        /// RunWorkers throw instead of returning as if the collection were done.
        /// </summary>
        [Fact]
        public void ParallelRunner_BackgroundWorkerFailure_IsThrown()
        {
            new NumThreadsCmd(2).Process(null);
            try
            {
                int caller = Thread.CurrentThread.ManagedThreadId;
                int callerRuns = 0;
                var runner = new ParallelRunner<string>
                {
                    Worker = (input, getNext) =>
                    {
                        // Only the caller's own first run works; any other run is the background one.
                        if (Thread.CurrentThread.ManagedThreadId != caller || callerRuns++ > 0)
                            throw new InvalidOperationException("worker failed");
                        while (getNext() != null) { }
                        return new ParallelRunner<string>.Result();
                    }
                };

                AggregateException thrown = null;
                try
                {
                    runner.RunWorkers(new[] { "a", "b", "c" }, null, Performance.TimedFunction.Update_Traffic, null);
                }
                catch (AggregateException e)
                {
                    thrown = e;
                }
                Assert.IsType<InvalidOperationException>(thrown?.InnerException);
            }
            finally
            {
                new NumThreadsCmd(null).Process(null);
            }
        }
    }
}
