/*
 * Contract for adding one source-to-target file pair with a conversion type, reporting success as
 * a bool.
 */
using CommonHelper;

namespace SulsimConverterGUI
{
    interface IFileAdd
    {
        bool AddFile(string sourceFilePath, string targetFilePath, ConversionType conversionType);
    }
}
