/*
 * Counts frames and turns them into a frames-per-second reading. The reading is refreshed whenever
 * more than a quarter second has built up since the last one.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace WindowsGame1
{
    /// <summary>
    /// Useful for performance tuning.  Counts Frames/second.
    /// </summary>
    public class FrameCounter
    {
        int framesSinceLastUpdate;
        double totalSeconds = 0;
        double prevTotalSeconds = 0;

        /// <summary>
        /// How much time to accumulate before updating the clock
        /// </summary>
        double threshold = .25;

        public FrameCounter()
        {
        }

        public int AverageFramesPerSecond { get; private set; }

        public void Update(double deltaSeconds)
        {
            totalSeconds += deltaSeconds;
            framesSinceLastUpdate++;

            var currentSecond = totalSeconds - prevTotalSeconds;
            if (currentSecond > threshold)
            {
                // Rounds to the nearest integer by adding 0.5. For example, 16 frames over 0.26 s
                // gives 61.5 + 0.5, which truncates to 62.
                AverageFramesPerSecond = (int)(framesSinceLastUpdate / currentSecond + .5);
                framesSinceLastUpdate = 0;
                prevTotalSeconds = totalSeconds;
            }
        }
    }
}
