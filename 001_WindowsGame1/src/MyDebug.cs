using System;
using System.ComponentModel.Design.Serialization;
using System.Diagnostics;
using System.IO;

namespace WindowsGame1
{
    // Helper to replace Debug.Assert so a failed assert stops right away under the debugger
    internal class MyDebug
    {
        /// <summary>
        /// Neither field is read by the methods shown.
        /// </summary>
        private static bool streamOpen = false;
        private static StreamWriter writer;
        // Public property to let us know asserts have failed
        // Unfortunately this doesn't pass as an exit code so we need to check for it
        public static bool AssertFailed { get; private set; }

        // Our overridden assert
        [Conditional("DEBUG")]
        public static void Assert(bool condition, string msg)
        {
            if (!condition)
            {
                // Set our property bool to know an assert failed
                AssertFailed = true;
                if (Debugger.IsAttached)
                {
                    throw new Exception(msg);
                }
            }
        }

        [Conditional("DEBUG")]
        public static void Log(string msg)
        {
        }

        /// <summary>
        /// This overload does nothing, even when the condition is false.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Assert(bool condition)
        {
        }
    }
}
