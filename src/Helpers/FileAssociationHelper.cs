using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SulsimConverterGUI.Helpers
{
    /// <summary>
    /// Registers the source extensions under HKLM\Software\Classes so they open in this tool;
    /// writing there needs administrator rights.
    /// </summary>
    public static class FileAssociationHelper
    {
        /// <summary>
        /// Every extension maps to the same ProgID, so adding one here is enough to associate it.
        /// </summary>
        private static readonly string[] fileExtensions = new[] { ".S70", ".S71", ".S60", ".S50" };
        /// <summary>
        /// The ProgID carries the version, so installs of different versions register separate
        /// keys.
        /// </summary>
        private static readonly string ApplicationName = $"SulsimConverter {VersionHelper.OutVersion}";

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Points each extension at the ProgID, then gives the ProgID an icon and an open command.
        /// CreateSubKey before OpenSubKey keeps the opens from returning null on first run.
        /// </summary>
        public static bool AddFileAssociation()
        {
            foreach (var fileExtension in fileExtensions)
            {
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
                softwareKey.CreateSubKey("Classes");
                RegistryKey classKey = softwareKey.OpenSubKey("Classes", true);
                classKey.CreateSubKey(fileExtension);
                RegistryKey commandKey5 = classKey.OpenSubKey(fileExtension, true);
                commandKey5.SetValue("", ApplicationName);
                commandKey5.Close();

                RegistryKey softwareKey1 = Registry.LocalMachine.OpenSubKey("Software", true);
                softwareKey1.CreateSubKey("Classes");
                RegistryKey classKey1 = softwareKey1.OpenSubKey("Classes", true);
                classKey1.CreateSubKey(ApplicationName);
                RegistryKey commandKey1 = classKey1.OpenSubKey(ApplicationName, true);
                commandKey1.CreateSubKey("DefaultIcon");
                RegistryKey commandKey2 = commandKey1.OpenSubKey("DefaultIcon", true);

                // Built from the AppDomain base folder and application name, so the path follows
                // wherever the executable is run from.
                var executablePath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, AppDomain.CurrentDomain.SetupInformation.ApplicationName);
                // Interpolating {0} puts the literal index 0 after the comma, giving "path, 0".
                var iconLocation = $"{executablePath}, {0}"; // icon index 0
                commandKey2.SetValue("", iconLocation);
                commandKey2.Close();

                RegistryKey softwareKey2 = Registry.LocalMachine.OpenSubKey("Software", true);
                softwareKey2.CreateSubKey("Classes");
                RegistryKey classKey2 = softwareKey2.OpenSubKey("Classes", true);
                classKey2.CreateSubKey(ApplicationName);
                RegistryKey commandKey3 = classKey2.OpenSubKey(ApplicationName, true);
                commandKey3.CreateSubKey("shell");
                RegistryKey commandKey6 = commandKey3.OpenSubKey("shell", true);
                commandKey6.CreateSubKey("open");
                RegistryKey commandKey4 = commandKey6.OpenSubKey("open", true);
                commandKey4.CreateSubKey("command");
                RegistryKey commandKey7 = commandKey4.OpenSubKey("command", true);
                commandKey7.SetValue("", "\"" + executablePath + "\" \"%1\""); // put in quotes so the command can handle path names with whitespaces
                commandKey7.Close();
            }
            // Tells the shell associations changed so icons and open handlers refresh without a
            // logoff.
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            return true;
        }

        /// <summary>
        /// Blanks each extension's default value rather than deleting its key, then removes the
        /// whole ProgID tree.
        /// </summary>
        public static bool RemoveFileAssociation()
        {
            foreach(var fileExtension in fileExtensions)
            {
                RegistryKey classKey = Registry.LocalMachine.OpenSubKey("Software", true);
                classKey.CreateSubKey("Classes");
                classKey = classKey.OpenSubKey("Classes", true);
                // Extensions that were never registered come back null and are skipped.
                classKey = classKey.OpenSubKey(fileExtension, true);
                if (classKey != null)
                {
                    classKey.SetValue("", "");
                }
            }
            //the program may no longer exist, then it's better to remove the file association entirely
            RegistryKey classKey1 = Registry.LocalMachine.OpenSubKey("Software", true);
            classKey1 = classKey1.OpenSubKey("Classes", true);
            // DeleteSubKeyTree throws if the key is absent, hence the check first.
            if(classKey1.OpenSubKey(ApplicationName)!=null)
                classKey1.DeleteSubKeyTree(ApplicationName);
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            return true;
        }
    }
}
