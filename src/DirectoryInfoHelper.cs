/*
 * Adds an extension method that lazily lists files directly inside a directory whose Extension
 * equals one of the given strings exactly, including the dot and the case, so ".S71" does not
 * match "a.s71".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace SulsimConverterGUI
{
    public static class DirectoryInfoHelper
    {
        public static IEnumerable<System.IO.FileInfo> GetFilesByExtensions(this DirectoryInfo dir, params string[] extensions)
        {
            if (extensions == null)
            {
                throw new ArgumentNullException("extensions");
            }

            return dir.EnumerateFiles().Where(f =>
                extensions.Contains(f.Extension));
        }
    }
}
