// Stand-in for the third-party help viewer that MainWindow opens its help with. It is not the
// help system: after init with a help root it hands the topic address to the system's default
// handler, and before init or after close it does nothing.
using System.Diagnostics;

namespace AspenTech.HtmlHelp.StrongNameInvoke
{
    public class HtmlHelpStrongNameInvoker
    {
        private string _helpRoot;

        /// <summary>
        /// Only the help root is used; the other arguments are taken as the callers pass them.
        /// </summary>
        public void HtmlHelpInitWrap(string productName, string productVersion, string internalVersion, string helpRoot, string helpTitle, string helpExtractor, bool extractHelp)
        {
            _helpRoot = helpRoot;
        }

        public void HtmlHelpDisplayTopicWrap(string url)
        {
            if (!string.IsNullOrEmpty(_helpRoot))
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
        }

        public void HtmlHelpCloseWrap()
        {
            _helpRoot = null;
        }
    }
}
