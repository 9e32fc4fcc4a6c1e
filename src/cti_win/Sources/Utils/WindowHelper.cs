using System.Runtime.InteropServices;
using Microsoft.UI.Xaml;

namespace cti_win.Sources.Utils;

public static class WindowHelper
{
    /// <summary>
    /// Brings the window to the front of the desktop.
    /// </summary>
    public static void DoSetForegroundWindow(Window window)
    {
        SetForegroundWindow(WinRT.Interop.WindowNative.GetWindowHandle(window));
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool SetForegroundWindow(nint hWnd);
}
