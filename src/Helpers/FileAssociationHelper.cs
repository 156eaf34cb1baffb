/*
 * Registers and unregisters Windows file associations for four extensions under
 * HKEY_LOCAL_MACHINE\Software\Classes. AddFileAssociation points each extension at a ProgID named
 * "SulsimConverter " plus VersionHelper.OutVersion, and gives that ProgID an icon and an open
 * command that runs this executable. RemoveFileAssociation clears the extension defaults and
 * deletes the ProgID tree. Both finish by notifying the shell so Explorer refreshes icons and
 * handlers.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace SulsimConverterGUI.Helpers
{
    public static class FileAssociationHelper
    {
        private static readonly string[] fileExtensions = new[] { ".S70", ".S71", ".S60", ".S50" };
        /// <summary>
        /// Used as the ProgID key name, so changing OutVersion makes RemoveFileAssociation look for
        /// a different key than an earlier Add wrote.
        /// </summary>
        private static readonly string ApplicationName = $"SulsimConverter {VersionHelper.OutVersion}";

        [DllImport("shell32.dll", EntryPoint = "SHChangeNotify", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern void SHChangeNotify(uint wEventId, uint uFlags, IntPtr dwItem1, IntPtr dwItem2);

        /// <summary>
        /// Writing under LocalMachine needs sufficient rights; a refused OpenSubKey throws rather
        /// than returning false, so true is the only value returned. CreateSubKey opens keys that
        /// already exist, so repeating the call, or the ProgID steps for each extension, rewrites
        /// the same values.
        /// </summary>
        public static bool AddFileAssociation()
        {
            foreach (var fileExtension in fileExtensions)
            {
                RegistryKey softwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
                softwareKey.CreateSubKey("Classes");
                RegistryKey classKey = softwareKey.OpenSubKey("Classes", true);
                classKey.CreateSubKey(fileExtension);
                RegistryKey extensionKey = classKey.OpenSubKey(fileExtension, true);
                // The extension's default value names the ProgID that Windows follows to find the
                // icon and the open command.
                extensionKey.SetValue("", ApplicationName);
                extensionKey.Close();

                RegistryKey iconSoftwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
                iconSoftwareKey.CreateSubKey("Classes");
                RegistryKey iconClassKey = iconSoftwareKey.OpenSubKey("Classes", true);
                iconClassKey.CreateSubKey(ApplicationName);
                RegistryKey iconProgIdKey = iconClassKey.OpenSubKey(ApplicationName, true);
                iconProgIdKey.CreateSubKey("DefaultIcon");
                RegistryKey defaultIconKey = iconProgIdKey.OpenSubKey("DefaultIcon", true);

                var executablePath = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, AppDomain.CurrentDomain.SetupInformation.ApplicationName);
                // Interpolating {0} yields "<path>, 0", the executable path followed by icon index
                // 0.
                var iconLocation = $"{executablePath}, {0}"; // icon index 0
                defaultIconKey.SetValue("", iconLocation);
                defaultIconKey.Close();

                RegistryKey shellSoftwareKey = Registry.LocalMachine.OpenSubKey("Software", true);
                shellSoftwareKey.CreateSubKey("Classes");
                RegistryKey shellClassKey = shellSoftwareKey.OpenSubKey("Classes", true);
                shellClassKey.CreateSubKey(ApplicationName);
                RegistryKey shellProgIdKey = shellClassKey.OpenSubKey(ApplicationName, true);
                shellProgIdKey.CreateSubKey("shell");
                RegistryKey shellKey = shellProgIdKey.OpenSubKey("shell", true);
                shellKey.CreateSubKey("open");
                RegistryKey openKey = shellKey.OpenSubKey("open", true);
                openKey.CreateSubKey("command");
                // The shell substitutes the opened file's path for %1 when it runs this command.
                RegistryKey commandKey = openKey.OpenSubKey("command", true);
                commandKey.SetValue("", "\"" + executablePath + "\" \"%1\""); // put in quotes so the command can handle path names with whitespaces
                commandKey.Close();
            }
            // Tells the shell that associations changed, so Explorer picks up new icons and
            // handlers without a restart.
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            return true;
        }

        /// <summary>
        /// Extension keys are kept with an empty default value rather than deleted; an extension
        /// without a key is skipped.
        /// </summary>
        public static bool RemoveFileAssociation()
        {
            foreach(var fileExtension in fileExtensions)
            {
                RegistryKey classKey = Registry.LocalMachine.OpenSubKey("Software", true);
                classKey.CreateSubKey("Classes");
                classKey = classKey.OpenSubKey("Classes", true);
                classKey = classKey.OpenSubKey(fileExtension, true);
                if (classKey != null)
                {
                    classKey.SetValue("", "");
                }
            }
            //the program may no longer exist, then it's better to remove the file association entirely
            RegistryKey classesKey = Registry.LocalMachine.OpenSubKey("Software", true);
            classesKey = classesKey.OpenSubKey("Classes", true);
            // DeleteSubKeyTree throws for a missing key, hence the existence check first.
            if(classesKey.OpenSubKey(ApplicationName)!=null)
                classesKey.DeleteSubKeyTree(ApplicationName);
            SHChangeNotify(0x08000000, 0x0000, IntPtr.Zero, IntPtr.Zero);
            return true;
        }
    }
}
