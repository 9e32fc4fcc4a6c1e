// Replacement for H.InputSimulator (no registry here serves it): InputSimulator.Keyboard.ModifiedKeyStroke
// and the VirtualKeyCode members that VirtualKeyMapper names, at their Win32 virtual-key values. The
// modifier downs, the key down and up, and the modifier ups go out in one user32 SendInput call.
using System.ComponentModel;
using System.Runtime.InteropServices;

namespace WindowsInput;

public class InputSimulator
{
    public KeyboardSimulator Keyboard { get; } = new KeyboardSimulator();
}

public class KeyboardSimulator
{
    public void ModifiedKeyStroke(VirtualKeyCode modifierKeyCode, VirtualKeyCode keyCode)
        => ModifiedKeyStroke(new[] { modifierKeyCode }, keyCode);

    public void ModifiedKeyStroke(IEnumerable<VirtualKeyCode> modifierKeyCodes, VirtualKeyCode keyCode)
    {
        var modifiers = modifierKeyCodes.ToList();
        INPUT[] inputs = modifiers.Select(k => Key(k, false))
            .Append(Key(keyCode, false))
            .Append(Key(keyCode, true))
            .Concat(Enumerable.Reverse(modifiers).Select(k => Key(k, true)))
            .ToArray();

        if (SendInput((uint)inputs.Length, inputs, Marshal.SizeOf<INPUT>()) != inputs.Length)
        {
            throw new Win32Exception(Marshal.GetLastWin32Error());
        }
    }

    private static readonly HashSet<VirtualKeyCode> ExtendedKeys = new()
    {
        VirtualKeyCode.RMENU, VirtualKeyCode.RCONTROL, VirtualKeyCode.INSERT, VirtualKeyCode.DELETE,
        VirtualKeyCode.HOME, VirtualKeyCode.END, VirtualKeyCode.PRIOR, VirtualKeyCode.NEXT,
        VirtualKeyCode.LEFT, VirtualKeyCode.UP, VirtualKeyCode.RIGHT, VirtualKeyCode.DOWN,
        VirtualKeyCode.NUMLOCK, VirtualKeyCode.CANCEL, VirtualKeyCode.SNAPSHOT, VirtualKeyCode.DIVIDE,
        VirtualKeyCode.LWIN, VirtualKeyCode.RWIN, VirtualKeyCode.APPS,
    };

    private static INPUT Key(VirtualKeyCode key, bool up) => new()
    {
        type = INPUT_KEYBOARD,
        u = new InputUnion
        {
            ki = new KEYBDINPUT
            {
                wVk = (ushort)key,
                dwFlags = (up ? KEYEVENTF_KEYUP : 0) | (ExtendedKeys.Contains(key) ? KEYEVENTF_EXTENDEDKEY : 0),
            },
        },
    };

    private const uint INPUT_KEYBOARD = 1, KEYEVENTF_EXTENDEDKEY = 0x1, KEYEVENTF_KEYUP = 0x2;

    private struct INPUT
    {
        public uint type;
        public InputUnion u;
    }

    /// <summary>Sized by its largest member, MOUSEINPUT, as SendInput checks the INPUT size.</summary>
    [StructLayout(LayoutKind.Explicit)]
    private struct InputUnion
    {
        [FieldOffset(0)] public MOUSEINPUT mi;
        [FieldOffset(0)] public KEYBDINPUT ki;
    }

#pragma warning disable CS0649 // filled by the layout only, to give INPUT its size
    private struct MOUSEINPUT
    {
        public int dx, dy;
        public uint mouseData, dwFlags, time;
        public nint dwExtraInfo;
    }

    private struct KEYBDINPUT
    {
        public ushort wVk, wScan;
        public uint dwFlags, time;
        public nint dwExtraInfo;
    }
#pragma warning restore CS0649

    [DllImport("user32.dll", SetLastError = true)]
    private static extern uint SendInput(uint nInputs, INPUT[] pInputs, int cbSize);
}

public enum VirtualKeyCode : ushort
{
    NONE = 0x00, LBUTTON = 0x01, RBUTTON = 0x02, CANCEL = 0x03, MBUTTON = 0x04, XBUTTON1 = 0x05, XBUTTON2 = 0x06,
    BACK = 0x08, TAB = 0x09, CLEAR = 0x0C, RETURN = 0x0D,
    SHIFT = 0x10, CONTROL = 0x11, MENU = 0x12, PAUSE = 0x13, CAPITAL = 0x14, KANA = 0x15, JUNJA = 0x17, FINAL = 0x18, HANJA = 0x19,
    ESCAPE = 0x1B, CONVERT = 0x1C, NONCONVERT = 0x1D, ACCEPT = 0x1E, MODECHANGE = 0x1F,
    SPACE = 0x20, PRIOR = 0x21, NEXT = 0x22, END = 0x23, HOME = 0x24, LEFT = 0x25, UP = 0x26, RIGHT = 0x27, DOWN = 0x28,
    SELECT = 0x29, PRINT = 0x2A, EXECUTE = 0x2B, SNAPSHOT = 0x2C, INSERT = 0x2D, DELETE = 0x2E, HELP = 0x2F,
    VK_0 = 0x30, VK_1, VK_2, VK_3, VK_4, VK_5, VK_6, VK_7, VK_8, VK_9,
    VK_A = 0x41, VK_B, VK_C, VK_D, VK_E, VK_F, VK_G, VK_H, VK_I, VK_J, VK_K, VK_L, VK_M,
    VK_N, VK_O, VK_P, VK_Q, VK_R, VK_S, VK_T, VK_U, VK_V, VK_W, VK_X, VK_Y, VK_Z,
    LWIN = 0x5B, RWIN = 0x5C, APPS = 0x5D, SLEEP = 0x5F,
    NUMPAD0 = 0x60, NUMPAD1, NUMPAD2, NUMPAD3, NUMPAD4, NUMPAD5, NUMPAD6, NUMPAD7, NUMPAD8, NUMPAD9,
    MULTIPLY = 0x6A, ADD = 0x6B, SEPARATOR = 0x6C, SUBTRACT = 0x6D, DECIMAL = 0x6E, DIVIDE = 0x6F,
    F1 = 0x70, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    F13, F14, F15, F16, F17, F18, F19, F20, F21, F22, F23, F24,
    NUMLOCK = 0x90, SCROLL = 0x91,
    LSHIFT = 0xA0, RSHIFT = 0xA1, LCONTROL = 0xA2, RCONTROL = 0xA3, LMENU = 0xA4, RMENU = 0xA5,
}
