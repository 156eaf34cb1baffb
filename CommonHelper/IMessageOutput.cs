namespace CommonHelper
{
    /// <summary>
    /// Shows a message to the user; the return value reports whether it was shown.
    /// </summary>
    public interface IMessageOutput
    {
        bool OutputMessage(string message, PermissibleColor permissibleColor = PermissibleColor.Black);
    }
}
