using System;
using System.IO;
using CommonHelper;
using SulsimConverterCoreNamespace;
using Xunit;

namespace SulsimConverter.Tests
{
    public class SulsimConverterCoreTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public SulsimConverterCoreTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Replaces any existing file, so a test can rewrite a case in place under the same path.
        /// </summary>
        private string WriteCase(string name, params string[] lines)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllLines(path, lines);
            return path;
        }

        [Fact]
        public void Convert_BuildsTheTargetFromTheSourceUnits()
        {
            ISulsimConverterCore core = new SulsimConverterCore();
            // The comment line and the blank line are not counted, so the five units give total 5.
            // The name r-1 repeats R-1 in another letter case, which SimulationCase.AddOperation
            // refuses, and ABS-1 later shows up in the status text.
            string source = WriteCase("plant.s71",
                "# Claus train", "ReactionFurnace,RF-100", "", "WasteHeatBoiler,WHB-100",
                "Converter,R-1", "Absorber,ABS-1", "Condenser,r-1");
            string target = Path.Combine(_folder, "plant.hsc");

            Assert.True(core.LaunchHYSYSApplication());
            Assert.True(core.GenerateInput(source));
            // With three of the five units written, the expected result is SucceedWithWarning.
            Assert.Equal(ConversionResult.SucceedWithWarning, core.ConvertCaseToHYSYS(source, target, ConversionType.File2File));

            int total = 0, converted = 0, failed = 0, notConverted = 0;
            core.GetConversionResult(source, ref total, ref converted, ref failed, ref notConverted);
            Assert.Equal(new[] { 5, 3, 1, 1 }, new[] { total, converted, failed, notConverted });
            Assert.Equal(new[] { "Case", "SulsimReactionFurnaceOp,RF-100", "SulsimWasteHeatBoilerOp,WHB-100", "SulsimCatalyticConverterOp,R-1" },
                File.ReadAllLines(target));
            Assert.Contains("ABS-1", core.GetConversionStatusInfo(source));
            Assert.True(core.IsFileConvertered(source));

            // Removal resets the counts to zero and the status text to empty, and the file no
            // longer counts as converted.
            core.RemoveConversionResult(source);
            Assert.False(core.IsFileConvertered(source));
            core.GetConversionResult(source, ref total, ref converted, ref failed, ref notConverted);
            Assert.Equal(new[] { 0, 0, 0, 0 }, new[] { total, converted, failed, notConverted });
            Assert.Equal(string.Empty, core.GetConversionStatusInfo(source));

            string clean = WriteCase("tail.s70", "Reheater,RH-1", "Incinerator,INC-1");
            string template = Path.Combine(_folder, "tail.sru");
            Assert.True(core.GenerateInput(clean));
            // With every unit converted the result is Success, and the template target starts with
            // Template instead of Case.
            Assert.Equal(ConversionResult.Success, core.ConvertCaseToHYSYS(clean, template, ConversionType.File2SRUTemplate));
            Assert.Equal(new[] { "Template", "SulsimReheaterOp,RH-1", "SulsimIncineratorOp,INC-1" }, File.ReadAllLines(template));

            core.QuitHYSYSApplication();
            Assert.False(core.IsHYSYSLaunched);
        }

        [Fact]
        public void Convert_FailsCriticallyWithoutInputOrSimulator()
        {
            ISulsimConverterCore core = new SulsimConverterCore();
            string target = Path.Combine(_folder, "out.hsc");
            string source = WriteCase("plant.s71", "Condenser,C-1");
            Assert.False(core.IsFileConvertered(null));

            Assert.True(core.GenerateInput(source));
            // GenerateInput succeeded, but with no simulator launched the conversion is still a
            // critical error.
            Assert.Equal(ConversionResult.CriticalError, core.ConvertCaseToHYSYS(source, target, ConversionType.EmbeddedNew));
            Assert.True(core.LaunchHYSYSApplication());

            Assert.False(core.GenerateInput(Path.Combine(_folder, "missing.s71")));
            Assert.Equal(ConversionResult.CriticalError, core.ConvertCaseToHYSYS(Path.Combine(_folder, "missing.s71"), target, ConversionType.EmbeddedNew));

            // Only a comment and a blank line remain, so input generation fails and the conversion
            // stays critical.
            WriteCase("plant.s71", "# no unit left", "");
            Assert.False(core.GenerateInput(source));
            Assert.Equal(ConversionResult.CriticalError, core.ConvertCaseToHYSYS(source, target, ConversionType.EmbeddedNew));

            string unmapped = WriteCase("other.s60", "Absorber,ABS-1");
            Assert.True(core.GenerateInput(unmapped));
            // Input from an Absorber-only case is accepted, yet the conversion of it is critical.
            Assert.Equal(ConversionResult.CriticalError, core.ConvertCaseToHYSYS(unmapped, target, ConversionType.EmbeddedNew));
            // Every failed call above used this same target path, so this shows that none of them
            // left a file.
            Assert.False(File.Exists(target));
        }
    }
}
