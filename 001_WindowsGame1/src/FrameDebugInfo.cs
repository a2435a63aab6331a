using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace WindowsGame1
{
    /// <summary>
    /// Data collected for debugging and record/replay purposes.  Contains what happened in a given frame of gameplay.
    /// </summary>
    public class FrameDebugInfo
    {
        public FrameDebugInfo()
        {
        }

        public int ID { get; set; }
		public double ElapsedMilliseconds {get;set;}
        public RayXaml MouseRay { get; set; }
        public Keys[] Keys { get; set; }
        /// <summary>
        /// With DefaultValue null, a null list is left out of the saved file.
        /// </summary>
        [DefaultValue(null)]
        public List<UserCmd> EventInput { get; set; }

        /// <summary>
        /// Hidden, so the mouse state is not saved with the frame.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MyMouseState MouseState { get; internal set; }

        /// <summary>
        /// For displaying to the user in a tooltip.
        /// </summary>
        /// <returns></returns>
        public System.Collections.Generic.IDictionary<string, string> EventInputSummary()
        {
            // This returns null rather than an empty dictionary when there is no input.
            if (EventInput == null || EventInput.Count == 0)
                return null;

            int i = 1;
            var result = new Dictionary<string, string>();
            foreach (var c in EventInput)
            {
                // Keys are numbered from 1 in input order: "Evt 1", "Evt 2", and so on.
                result.Add(String.Format("Evt {0}", i++), c.ToString());
            }

            return result;
        }
    }
}
