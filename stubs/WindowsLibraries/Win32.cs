// Replacement for the code that Microsoft.Windows.CsWin32 generates (no registry here serves it): the four
// calls MainWindow makes, as DllImports of dwmapi and user32, with the structs and enums it uses.
using System.Runtime.InteropServices;
using Windows.Win32.Foundation;
using Windows.Win32.Graphics.Dwm;
using Windows.Win32.UI.WindowsAndMessaging;

namespace Windows.Win32
{
    public static unsafe class PInvoke
    {
        [DllImport("dwmapi.dll", ExactSpelling = true)]
        public static extern HRESULT DwmGetWindowAttribute(HWND hwnd, DWMWINDOWATTRIBUTE dwAttribute, void* pvAttribute, uint cbAttribute);

        [DllImport("user32.dll", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetWindowRect(HWND hWnd, out RECT lpRect);

        /// <summary>Sets cbSize, which the call requires, before asking.</summary>
        public static bool GetWindowInfo(HWND hwnd, ref WINDOWINFO pwi)
        {
            pwi.cbSize = (uint)sizeof(WINDOWINFO);
            return GetWindowInfoNative(hwnd, ref pwi);
        }

        /// <summary>Sets length, which the call requires, before asking.</summary>
        public static bool GetWindowPlacement(HWND hWnd, ref WINDOWPLACEMENT lpwndpl)
        {
            lpwndpl.length = (uint)sizeof(WINDOWPLACEMENT);
            return GetWindowPlacementNative(hWnd, ref lpwndpl);
        }

        [DllImport("user32.dll", EntryPoint = "GetWindowInfo", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowInfoNative(HWND hwnd, ref WINDOWINFO pwi);

        [DllImport("user32.dll", EntryPoint = "GetWindowPlacement", ExactSpelling = true, SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetWindowPlacementNative(HWND hWnd, ref WINDOWPLACEMENT lpwndpl);
    }
}

namespace Windows.Win32.Foundation
{
    public readonly struct HWND
    {
        public readonly nint Value;
        public HWND(nint value) => Value = value;
        public static explicit operator HWND(nint value) => new(value);
    }

    public readonly struct HRESULT
    {
        public readonly int Value;
        public bool Succeeded => Value >= 0;
    }

    public struct RECT
    {
        public int left, top, right, bottom;
        public int X => left;
        public int Y => top;
        public int Width => right - left;
        public int Height => bottom - top;
    }

    public struct POINT
    {
        public int x, y;
    }
}

namespace Windows.Win32.Graphics.Dwm
{
    public enum DWMWINDOWATTRIBUTE
    {
        DWMWA_EXTENDED_FRAME_BOUNDS = 9,
    }
}

namespace Windows.Win32.UI.WindowsAndMessaging
{
    public enum SHOW_WINDOW_CMD : uint
    {
        SW_SHOWMAXIMIZED = 3,
    }

    public struct WINDOWINFO
    {
        public uint cbSize;
        public RECT rcWindow, rcClient;
        public uint dwStyle, dwExStyle, dwWindowStatus, cxWindowBorders, cyWindowBorders;
        public ushort atomWindowType, wCreatorVersion;
    }

    public struct WINDOWPLACEMENT
    {
        public uint length, flags;
        public SHOW_WINDOW_CMD showCmd;
        public POINT ptMinPosition, ptMaxPosition;
        public RECT rcNormalPosition;
    }
}
