/*
 * Holds the converter's fixed user-facing texts as read-only static properties, grouped into
 * regions for general captions, file association, adding conversions and converting. Each property
 * is expression-bodied and returns a string literal, so every read yields the same interned string
 * and nothing can change it at run time. The texts documented with {n} slots are templates for
 * string.Format, while the rest contain no braces and can be shown as they are.
 */
namespace CommonHelper
{
    /// <summary>
    /// Texts the program shows and logs. A text with {n} takes exactly the arguments its callers
    /// pass to string.Format.
    /// </summary>
    public static class SulsimConverterResources
    {
        #region General
        /// <summary>
        /// A caption with no slot. No lookup stands behind these properties, so editing the literal
        /// changes the text wherever it is read.
        /// </summary>
        public static string SulsimConverter_AppTitle => "Sulsim Converter";
        /// <summary>
        /// Single-word captions, like SulsimConverter_Error below, with no format slots.
        /// </summary>
        public static string SulsimConverter_Warning => "Warning";
        public static string SulsimConverter_Error => "Error";
        /// <summary>
        /// Names the same four extensions as
        /// SupportedSulsimFileTypesDefine.SupportedSulsimFileTypes, in lower case only. The two are
        /// separate literals, so a new extension has to be added to both.
        /// </summary>
        public static string SupportedTip => "Supported source files are Sulsim cases (*.s71, *.s70, *.s60, *.s50).";
        /// <summary>
        /// A complete sentence with no slot, unlike the lower-case fragments further down.
        /// </summary>
        public static string SulsimConverter_AddYourSulsimFilesToConversionListToDoConversion => "Add your Sulsim files to the conversion list to do a conversion.";
        #endregion

        #region File association
        /// <summary>
        /// A sentence reporting the association, while SulSimConverter_SuccessFileAssociation below
        /// is the short heading in the same region.
        /// </summary>
        public static string SulsimConverter_AddFileAssociationSucceed => "Sulsim case files are now opened with Sulsim Converter.";
        public static string SulSimConverter_SuccessFileAssociation => "File association";
        #endregion

        #region Adding conversions
        /// <summary>{0}: source path.</summary>
        public static string SulsimConverter_SourceFileSelected => "Source file selected: {0}";
        /// <summary>{0}: target path.</summary>
        public static string SulsimConverter_TargetFileSelected => "Target file selected: {0}";
        /// <summary>{0}: conversion type.</summary>
        public static string SulsimConverter_ConversionTypeIs => "Conversion type is {0}";
        /// <summary>
        /// Lower-case fragments rather than sentences, so they read as parts of a longer line. For
        /// example, formatting SulsimConverter_ConversionTypeIs with this text gives "Conversion
        /// type is new case".
        /// </summary>
        public static string SulsimConverter_NewCase => "new case";
        public static string SulsimConverter_ConversionAddSuccessfully => "conversion added";
        public static string SulsimConverter_ConversionEditSuccessfully => "conversion edited";
        /// <summary>{0}: source path.</summary>
        public static string SulsimConverter_Error_FileAlreadyAdded => "The file {0} is already in the conversion list.";
        /// <summary>{0}: source file name.</summary>
        public static string SulsimConverter_Error_FileWithSameNameHasAlreadyBeenAdded => "A conversion of {0} has already been added.";
        /// <summary>{0}: source path.</summary>
        public static string SulsimConverter_Error_InvalidSourceFilePath => "The source file {0} is missing or not supported.";
        /// <summary>{0}: target path.</summary>
        public static string SulsimConverter_Error_ErrorWhileProcessingFile => "An error occurred while processing the file {0}.";
        /// <summary>
        /// A yes/no question about replacing an existing target, with no slot for its path.
        /// </summary>
        public static string SulsimConverter_Warning_HYSYSCaseExists => "The target case already exists. Do you want to overwrite it?";
        /// <summary>
        /// Guidance sentences without slots, the counterparts of the formatted errors above that
        /// name the offending path.
        /// </summary>
        public static string SulsimConverter_InvalidSourceFilePath => "Choose an existing, supported source file.";
        public static string SulsimConverter_InvalidTargetFilePath => "Choose a target file in an existing folder.";
        public static string SulsimConverter_FileAlreadyAdded => "This source file is already in the conversion list.";
        public static string SulsimConverter_FileAlreadyConverted => "This source file has already been converted.";
        public static string SulsimConverter_ClickToAddThisConversion => "Click to add this conversion.";
        public static string SulsimConverter_ClickToFinishEditingThisConversion => "Click to finish editing this conversion.";
        #endregion

        #region Converting
        /// <summary>
        /// Short words for buttons or status, with no slots.
        /// </summary>
        public static string SulsimConverter_Convert => "Convert";
        public static string SulsimConverter_Converting2 => "Converting";
        public static string SulsimConverter_InProgress => "In progress";
        /// <summary>
        /// Ends with "Continue?", so the reply it asks for is a yes or a no.
        /// </summary>
        public static string SulsimConverter_Warning_HYSYSProcessDetected => "The simulator is already running. Converting may disturb its open cases. Continue?";
        /// <summary>{0}: file index.</summary>
        public static string SulsimConverter_StartConversion => "Start conversion of file {0}";
        /// <summary>{0}: source name, {1}: target name.</summary>
        public static string SulsimConverter_SourceTarget => "Source: {0}, target: {1}";
        /// <summary>
        /// The progress line and the failure line of a launch; the time taken has its own formatted
        /// text below.
        /// </summary>
        public static string SulsimConverter_LaunchHYSYS => "Launching the simulator";
        public static string SulsimConverter_LaunchHYSYSFailed => "The simulator could not be launched.";
        /// <summary>{0}: seconds.</summary>
        public static string SulsimConverter_LaunchHYSYStake => "Launching the simulator took {0} s";
        public static string SulsimConverter_ConversionStopped => "Conversion stopped.";
        /// <summary>
        /// The three result words are lower case, fitting slot {1} of
        /// SulsimConverter_ConversionFinished. With file 2, "succeeded", 6 units, 6 converted, 0
        /// failed and 0 not converted, it reads "Conversion of file 2 succeeded: 6 units, 6
        /// converted, 0 failed, 0 not converted".
        /// </summary>
        public static string SulsimConverter_Successfully => "succeeded";
        public static string SulsimConverter_CompletedWithWarning => "completed with warnings";
        public static string SulsimConverter_Failed => "failed";
        /// <summary>{0}: file index, {1}: result, {2}: total, {3}: converted, {4}: failed, {5}: not converted units.</summary>
        public static string SulsimConverter_ConversionFinished => "Conversion of file {0} {1}: {2} units, {3} converted, {4} failed, {5} not converted";
        /// <summary>{0}: seconds.</summary>
        public static string SulsimConverter_CurrentConversionElapsedTime => "Elapsed time of this conversion: {0} s";
        /// <summary>{0}: source name.</summary>
        public static string SulsimConverter_Status_Embedded => "Converted from {0}";
        /// <summary>{0}: target name.</summary>
        public static string SulsimConverter_Status_SRUTemplate => "Saved as SRU template {0}";
        /// <summary>{0}: target path.</summary>
        public static string SulsimConverter_ConvertedFile => "Converted to {0}";
        /// <summary>{0}: target path.</summary>
        public static string SulsimConverter_FileConvertedWithWarning => "Converted to {0} with warnings";
        /// <summary>{0}: source path.</summary>
        public static string SulsimConverterResources_InvalidSourceFile => "Invalid source file {0}";
        #endregion
    }
}
