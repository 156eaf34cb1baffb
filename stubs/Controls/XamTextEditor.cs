// Stand-in for the third-party text editor: a text box whose Text binds two-way.
using System.Windows.Controls;

namespace Infragistics.Windows.Editors
{
    public class XamTextEditor : TextBox
    {
        /// <summary>
        /// Accepting pushes the typed text to the binding source at once; force is not needed by
        /// a text box that never blocks leaving edit mode.
        /// </summary>
        public void EndEditMode(bool acceptChanges, bool force)
        {
            if (acceptChanges)
            {
                GetBindingExpression(TextProperty)?.UpdateSource();
            }
        }
    }
}
