/*
 * Supplies WPF images stored under the assembly's Images folder. It builds a pack URI from the
 * assembly's full name and caches each result in one static dictionary, so later requests reuse
 * the same object. The public properties go through the plain overload, which loads a BitmapImage.
 * The sized overload loads the resource as an icon at a requested size and converts it with
 * IconHelper.ToImageSource.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SulsimConverterGUI
{
    public static class ImageResources
    {
        private static readonly Dictionary<String, ImageSource> _imageSources = new Dictionary<String, ImageSource>();

        private static ImageSource GetImageSource(String imageFileName)
        {
            // The cache key here is the file name alone, so each image is built at most once.
            if (!_imageSources.ContainsKey(imageFileName))
            {
                System.Text.StringBuilder imageFullPath = new System.Text.StringBuilder();
                imageFullPath.Append("pack://application:,,,/");
                imageFullPath.Append(typeof(ImageResources).Assembly.FullName);
                imageFullPath.Append(";component/Images/");
                imageFullPath.Append(imageFileName);

                _imageSources.Add(imageFileName, new BitmapImage(new Uri(imageFullPath.ToString(),
                    System.UriKind.RelativeOrAbsolute)));
            }

            return _imageSources[imageFileName];
        }

        /// <summary>
        /// To handle Windows DPI issue
        /// </summary>
        private static ImageSource GetImageSource(String imageFileName, int width, int height)
        {
            // The key adds the width but not the height: "Success.png" at width 32 gives
            // "Success.png32", and a later call with width 32 and a different height returns that
            // cached entry.
            String resourceKey = imageFileName + width.ToString();
            
            if (!_imageSources.ContainsKey(resourceKey))
            {
                var imageFullPath = new System.Text.StringBuilder();
                imageFullPath.Append("pack://application:,,,/");
                imageFullPath.Append(
                    typeof(ImageResources).Assembly.FullName);
                imageFullPath.Append(";component/Images/");
                imageFullPath.Append(imageFileName);

                // The Icon constructor picks the image in the stream that best matches the
                // requested size.
                var icon = new System.Drawing.Icon(System.Windows.Application.GetResourceStream(new Uri(imageFullPath.ToString())).Stream, new System.Drawing.Size(width, height));

                _imageSources.Add(resourceKey, icon.ToImageSource());
            }

            return _imageSources[resourceKey];
        }

        public static ImageSource ImageSuccess
        {
            get { return GetImageSource("Success.png"); }
        }

        public static ImageSource ImageFailed
        {
            get { return GetImageSource("Failed.png"); }
        }

        public static ImageSource ImageInProgress
        {
            get { return GetImageSource("InProgress.png"); }
        }

        public static ImageSource ImageTeardrop
        {
            get
            {
                return GetImageSource("HYSYS-HYSYSSulsimConverter-256.png");
            }
        }
    }
}
