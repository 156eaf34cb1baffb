/*
 * Version constants; OutVersion is embedded in the file-association ProgID name.
 */
namespace SulsimConverterGUI.Helpers
{
    public static class VersionHelper
    {
        public const string OutVersion = "V12";
        public const string InternalVersion = "38.0";
    }
}
