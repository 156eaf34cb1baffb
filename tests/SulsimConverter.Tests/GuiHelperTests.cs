/*
 * Tests two GUI helpers that need no window: the folder scan for case files and the comparer used
 * to match command-line switches.
 */
using System;
using System.IO;
using System.Linq;
using CommonHelper;
using SulsimConverterGUI;
using SulsimConverterGUI.Helpers;
using Xunit;

namespace SulsimConverter.Tests
{
    /// <summary>
    /// The GUI's own helpers that need no window, compiled in from src/.
    /// </summary>
    public class GuiHelperTests
    {
        [Fact]
        public void MultiSelectScan_FindsCaseFilesInEitherLetterCase()
        {
            DirectoryInfo folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")));
            foreach (string name in new[] { "a.s71", "B.S70", "c.s50", "notes.txt", "d.s72" })
            {
                File.WriteAllText(Path.Combine(folder.FullName, name), string.Empty);
            }

            // Default OrderBy compares by culture, so B.S70 sorts between a and c. The test
            // expects upper-case extensions to be found and the .s72 and .txt files to be skipped.
            string[] found = folder.GetFilesByExtensions(SupportedSulsimFileTypesDefine.SupportedSulsimFileTypes_Array).Select(x => x.Name).OrderBy(x => x).ToArray();

            folder.Delete(true);
            Assert.Equal(new[] { "a.s71", "B.S70", "c.s50" }, found);
        }

        [Fact]
        public void CommandLineSwitches_MatchInAnyLetterCase()
        {
            string[] args = { "/REGF", "-u" };
            // StringComparerHelper lets /regF match /REGF.
            Assert.True(args.Contains("/regF", new StringComparerHelper()));
            Assert.False(args.Contains("/M", new StringComparerHelper()));
        }
    }
}
