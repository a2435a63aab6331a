using System;
using System.Runtime.InteropServices;
using System.Text;

namespace WinFormsGameUi
{
    /// <summary>
    /// Tells whether the program runs as a packaged (Microsoft Store) app.
    /// </summary>
    class DesktopBridgeHelpers
    {
        private const int APPMODEL_ERROR_NO_PACKAGE = 15700;

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int GetCurrentPackageFullName(ref int packageFullNameLength, StringBuilder packageFullName);

        /// <summary>
        /// A process has a package name only when it runs from a package; off Windows, or on a
        /// Windows without packages, it is never packaged.
        /// </summary>
        public bool IsRunningAsUwp()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
            {
                return false;
            }

            try
            {
                int length = 0;
                var name = new StringBuilder(0);
                return GetCurrentPackageFullName(ref length, name) != APPMODEL_ERROR_NO_PACKAGE;
            }
            catch (DllNotFoundException)
            {
                return false;
            }
            catch (EntryPointNotFoundException)
            {
                return false;
            }
        }
    }
}
