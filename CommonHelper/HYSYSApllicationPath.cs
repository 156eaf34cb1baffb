using Microsoft.Win32;

namespace CommonHelper
{
    /// <summary>
    /// Where the simulator is installed.
    /// </summary>
    public static class HYSYSApllicationPath
    {
        /// <summary>
        /// The folder of the simulator's executable, read without write access from its App Paths
        /// entry in HKLM. Empty when the entry or value is missing, so that the program name alone
        /// is looked up on PATH.
        /// </summary>
        public static string Path
        {
            get
            {
                RegistryKey appPathKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\AspenHysys.exe", false);

                if (appPathKey == null)
                {
                    return string.Empty;
                }

                string path = appPathKey.GetValue("Path") as string ?? string.Empty;
                appPathKey.Close();
                return path;
            }
        }
    }
}
