using System;
using System.Runtime.InteropServices;

namespace WinFormsGameUi
{
    /// <summary>
    /// On a laptop with NVIDIA Optimus, loading the NVIDIA driver's API library makes the driver
    /// run the program on the discrete GPU.
    /// </summary>
    static class NvidiaHelpers
    {
        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string fileName);

        /// <summary>
        /// Does nothing off Windows or without the NVIDIA driver.
        /// </summary>
        public static void TryForceHighPerformanceGpu()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return;
            }

            try
            {
                LoadLibrary(Environment.Is64BitProcess ? "nvapi64.dll" : "nvapi.dll");
            }
            catch (DllNotFoundException)
            {
            }
            catch (EntryPointNotFoundException)
            {
            }
        }
    }
}
