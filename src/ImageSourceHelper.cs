/*
 * Lazily builds one BitmapImage for the in-progress indicator from the application's Images
 * folder, then returns that same instance on every later read.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SulsimConverterGUI
{
    public static class ImageSourceHelper
    {
        private static ImageSource _source_InProgress;

        public static ImageSource Source_InProgress
        {
            get
            {
                if (_source_InProgress == null)
                {
                    BitmapImage image = new BitmapImage();
                    // UriSource can only be set between BeginInit and EndInit.
                    image.BeginInit();
                    image.UriSource = new Uri("pack://application:,,,/Images/circular_processing_icon.png", UriKind.Absolute);
                    image.EndInit();
                    _source_InProgress = image;
                }

                return _source_InProgress;
            }
        }
    }
}
