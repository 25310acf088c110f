// Stand-in for the host's UX library window: a plain window that opens over its owner and sizes to its content.
using System.Windows;

namespace Nero.Framework.UXLibrary.Controls
{
    public class ToolWindow : Window
    {
        public ToolWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
        }
    }
}
