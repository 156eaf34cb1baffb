/*
 * Two modes, Add and Edit, for a dialogue.
 */
namespace SulsimConverterGUI
{
    public enum DialogueMode
    {
        Add,
        Edit
    }
}
