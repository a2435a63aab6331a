using System;
using Microsoft.Xna.Framework;

namespace WindowsGame1
{
    /// <summary>
    /// What the status bar shows after each frame: world time, speed, frame rate and the raw input.
    /// </summary>
    public class StatusDisplayEventArgs : EventArgs
    {
        public StatusDisplayEventArgs(DateTime worldTime, string timeScale, string fps, int fpsNumber, Vector2 worldMousePos, KeyboardUserInput keyInput)
        {
            WorldTime = worldTime;
            TimeScale = timeScale;
            Fps = fps;
            FpsNumber = fpsNumber;
            DebugMouseAndKeyInput = string.Format("Mouse: {0:0.0}, {1:0.0} Keys: {2}", worldMousePos.X, worldMousePos.Y, keyInput);
        }

        public DateTime WorldTime { get; private set; }

        public string WorldTimeStatusBarString
        {
            get { return WorldTime.ToString("yyyy-MM-dd HH:mm:ss"); }
        }

        public string TimeScale { get; private set; }
        public string Fps { get; private set; }
        public int FpsNumber { get; private set; }
        public string DebugMouseAndKeyInput { get; private set; }
        public string DebugInfo { get; set; }
    }
}
