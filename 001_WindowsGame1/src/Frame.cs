using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace WindowsGame1 {
	/// <summary>
	/// Ordered list of recorded frames; replay processes them in list order.
	/// </summary>
	public class SimulatedFrames : List<SimulatedFrame> {
	}

	public class SimulatedFrame {
		public FrameDebugInfo Input;

		/// <summary>
		/// This runs after the frame is processed
		/// </summary>
		public Action<Game1> AfterProcessed;
	}
}
