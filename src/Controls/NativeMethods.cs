/*
 * Imports the Win32 GetDoubleClickTime call, which returns the system double-click interval in
 * milliseconds.
 */
using System.Runtime.InteropServices;
using System.Security;

namespace Elnolin.Plugins.FaceRecognition.Controls
{
    internal static class NativeMethods
    {
        [DllImport("user32.dll", EntryPoint = "GetDoubleClickTime")]
        internal static extern int GetDoubleClickTime();
    }
}
