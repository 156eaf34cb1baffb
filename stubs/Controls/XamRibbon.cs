// Stand-in for the third-party ribbon: it shows its tab item area toolbar, whose tools are
// buttons with a caption and a command.
using System.Windows.Controls;

namespace Infragistics.Windows.Ribbon
{
    public class XamRibbon : ContentControl
    {
        public TabItemAreaToolbar TabItemAreaToolbar
        {
            get { return Content as TabItemAreaToolbar; }
            set { Content = value; }
        }
    }

    public class TabItemAreaToolbar : ToolBar
    {
    }

    public class ButtonTool : Button
    {
        public string Caption
        {
            get { return Content as string; }
            set { Content = value; }
        }
    }
}
