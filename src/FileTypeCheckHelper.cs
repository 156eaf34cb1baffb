/*
 * Decides whether a source file's extension is one of the supported ones, and shows a message box
 * with the supported-types tip, using title and tip text from the shared resources.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using CommonHelper;

namespace SulsimConverterGUI
{
    public static class FileTypeCheckHelper
    {
        private static readonly string _productName = CommonHelper.SulsimConverterResources.SulsimConverter_AppTitle;
        private static readonly string _supportedTip = CommonHelper.SulsimConverterResources.SupportedTip;

        public static List<string> _supportedExtensions = new List<string>() { ".S71", ".S70", ".S60", ".S50" };

        public static void ShowSupportedMsg()
        {
            MessageBox.Show(GlobalInstanceHelper.Resolve<Window>(), _supportedTip, _productName, MessageBoxButton.OK,
                MessageBoxImage.Hand);
        }

        public static bool IsFileTypeSupported(string sourceFile)
        {
            // Upper-casing makes the test case-insensitive: "plant.s71" gives ".S71", which is
            // listed, so the result is true; a name with no extension gives an empty string and
            // false.
            var extension = System.IO.Path.GetExtension(sourceFile).ToUpper();
            if (_supportedExtensions.Contains(extension))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
