namespace CommonHelper
{
    /// <summary>
    /// Outcome of converting one source case.
    /// </summary>
    public enum ConversionResult
    {
        Success,
        SucceedWithWarning,
        CriticalError
    }
}
