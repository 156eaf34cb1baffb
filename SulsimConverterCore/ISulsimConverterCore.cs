using CommonHelper;

namespace SulsimConverterCoreNamespace
{
    /// <summary>
    /// Converts source cases into simulator cases. Inputs and outcomes are kept per source path.
    /// </summary>
    public interface ISulsimConverterCore
    {
        bool IsHYSYSLaunched { get; }

        /// <summary>
        /// Returns false, and logs why, when the simulator can't be started.
        /// </summary>
        bool LaunchHYSYSApplication();

        /// <summary>
        /// Does nothing when the simulator is not running.
        /// </summary>
        void QuitHYSYSApplication();

        /// <summary>
        /// Reads the units of the source case. False when the file can't be read or holds no unit.
        /// </summary>
        bool GenerateInput(string sourcePath);

        /// <summary>
        /// Builds a case from the input of sourcePath, one operation per unit, and saves it to
        /// targetPath. The outcome is recorded for sourcePath.
        /// </summary>
        ConversionResult ConvertCaseToHYSYS(string sourcePath, string targetPath, ConversionType conversionType);

        /// <summary>
        /// True once an outcome is recorded for sourcePath; false for null.
        /// </summary>
        bool IsFileConvertered(string sourcePath);

        void RemoveConversionResult(string sourcePath);

        /// <summary>
        /// The recorded unit counts, zeros when none is recorded.
        /// </summary>
        void GetConversionResult(string sourcePath, ref int totalUnits, ref int convertedUnits, ref int failedUnits, ref int noConvertedUnits);

        /// <summary>
        /// One line per unit outcome, each ending with a line break; empty when none is recorded.
        /// </summary>
        string GetConversionStatusInfo(string sourcePath);
    }
}
