namespace CommonHelper
{
    /// <summary>
    /// The source case types the converter reads.
    /// </summary>
    public static class SupportedSulsimFileTypesDefine
    {
        /// <summary>
        /// The pattern part of an open-file dialog filter.
        /// </summary>
        public const string SupportedSulsimFileTypes = "*.s71;*.s70;*.s60;*.s50";

        /// <summary>
        /// Matched exactly and case-sensitively, so each extension is listed in both cases.
        /// </summary>
        public static readonly string[] SupportedSulsimFileTypes_Array = { ".s71", ".S71", ".s70", ".S70", ".s60", ".S60", ".s50", ".S50" };
    }
}
