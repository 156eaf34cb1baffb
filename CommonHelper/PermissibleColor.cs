namespace CommonHelper
{
    /// <summary>
    /// Colours a message may take in the output pane. Success is shown in green.
    /// </summary>
    public enum PermissibleColor
    {
        Black,
        Green,
        Red,
        Yellow,
        Blue,
        Success = Green
    }
}
