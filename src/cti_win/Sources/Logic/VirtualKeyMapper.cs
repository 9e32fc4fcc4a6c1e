/*
 * Turns key names in text into Windows.System.VirtualKey values and converts between VirtualKey
 * and the WindowsInput VirtualKeyCode in both directions. Parsing first rewrites the string when
 * the from3CX flag is true, then uses case-insensitive enum name parsing. The two conversion
 * methods are hand-written switch tables that list the same key pairs in opposite directions, so a
 * key added to one table needs a matching arm in the other for round trips to keep working. Keys
 * with no arm come back as null instead of throwing, and null inputs pass through as null. The
 * class keeps no state, so its methods can be called in any order.
 */
using System;
using System.Text.RegularExpressions;
using Windows.System;
using WindowsInput;

namespace cti_win.Sources.Logic
{
    /// <summary>
    /// Static helpers with no fields; every method is a pure function of its arguments. Callers
    /// typically chain GetVirtualKeyFromString into ToVirtualKeyCode, and since both return null on
    /// failure, that null carries through the chain.
    /// </summary>
    public static class VirtualKeyMapper
    {
        /// <summary>
        /// Attempts to parse a string into the corresponding VirtualKey enum value.
        /// </summary>
        /// <param name="keyString">The string to parse, e.g., "A" or "Enter".</param>
        /// <param name="from3CX">true if keyString comes from 3CX</param>
        /// <returns>The corresponding VirtualKey enum value or null if parsing fails.</returns>
        public static VirtualKey? GetVirtualKeyFromString(string? keyString, bool? from3CX)
        {
            // Null and empty strings stop here. A whitespace-only string is not caught, but
            // Enum.TryParse rejects it further down, so it also ends in null.
            if (string.IsNullOrEmpty(keyString))
            {
                // Null means "no key" to callers, the same result as an unparseable name, so they
                // cannot tell the two cases apart.
                return null;
            }

            // A null from3CX is treated like false: the string skips the rewriting below and goes
            // straight to enum name parsing.
            if (from3CX.HasValue && (bool)from3CX)
            {
                // This test is a plain prefix check, so it also matches names that are already
                // spelled out. With from3CX true, "Number5" becomes "NumberPadber5" and
                // "NumberPad5" becomes "NumberPadPad5". Neither matches a VirtualKey name, so both
                // return null.
                if (keyString.StartsWith("num", StringComparison.OrdinalIgnoreCase))
                {
                    // Only a leading "num" is replaced, in any letter case, so "num5" or "NUM5"
                    // becomes "NumberPad5" and parses to VirtualKey.NumberPad5. The rest of the
                    // string is kept as it is: "numlock" becomes "NumberPadlock", which matches no
                    // enum name and gives null rather than NumberKeyLock.
                    keyString = Regex.Replace(keyString, "^num", "NumberPad", RegexOptions.IgnoreCase);
                }
                else if (int.TryParse(keyString, out _))
                {
                    // A bare integer maps to a top-row digit: "7" becomes "Number7" and parses to
                    // VirtualKey.Number7. Any other integer int.TryParse accepts also gets the
                    // prefix: "12" becomes "Number12" and "-1" becomes "Number-1". Neither is an
                    // enum name, so both give null. Without this step, "7" would reach
                    // Enum.TryParse as a number and be read as the raw enum value 7.
                    keyString = $"Number{keyString}";
                }
            }

            // Enum.TryParse is case-insensitive here, so "enter", "ENTER" and "Enter" all give
            // VirtualKey.Enter. It also accepts numeric strings as raw values, including values
            // with no named member. With from3CX false, "5" gives (VirtualKey)5, which is
            // XButton1, not the digit key. "65" gives VirtualKey.A. A number with no named member,
            // such as "300", still succeeds.
            if (Enum.TryParse(keyString, true, out VirtualKey result))
            {
                // The parsed value is returned as-is. A value that succeeded only through the
                // numeric path may have no arm in ToVirtualKeyCode, which then turns it into null.
                return result;
            }
            // Reached for names that match no member after any rewriting, such as "NumberPadlock"
            // or "Number12".
            return null;
        }

        /// <summary>
        /// Converts a Windows.System.VirtualKey to H.InputSimulator.VirtualKeyCode.
        /// </summary>
        public static VirtualKeyCode? ToVirtualKeyCode(VirtualKey? virtualKey)
        {
            // A null input gives null, so a failed GetVirtualKeyFromString result can be passed
            // straight in without a separate check.
            if (virtualKey == null)
            {
                // Null in, null out. The caller decides whether a missing key is an error.
                return null;
            }

            // This is a one-to-one lookup from each handled VirtualKey member to its
            // VirtualKeyCode. Several pairs differ in name: Enter becomes RETURN, PageUp becomes
            // PRIOR, PageDown becomes NEXT, CapitalLock becomes CAPITAL, Application becomes APPS
            // and NumberKeyLock becomes NUMLOCK. Number0 to Number9 map to VK_0 to VK_9, and A to
            // Z map to VK_A to VK_Z. Any value without an arm falls to the discard and gives null.
            // When you add an arm here, add its reverse to ToVirtualKey as well.
            return virtualKey switch
            {
                VirtualKey.None => VirtualKeyCode.NONE,
                VirtualKey.LeftButton => VirtualKeyCode.LBUTTON,
                VirtualKey.RightButton => VirtualKeyCode.RBUTTON,
                VirtualKey.Cancel => VirtualKeyCode.CANCEL,
                VirtualKey.MiddleButton => VirtualKeyCode.MBUTTON,
                VirtualKey.XButton1 => VirtualKeyCode.XBUTTON1,
                VirtualKey.XButton2 => VirtualKeyCode.XBUTTON2,
                VirtualKey.Back => VirtualKeyCode.BACK,
                VirtualKey.Tab => VirtualKeyCode.TAB,
                VirtualKey.Clear => VirtualKeyCode.CLEAR,
                VirtualKey.Enter => VirtualKeyCode.RETURN,
                VirtualKey.Menu => VirtualKeyCode.MENU,
                VirtualKey.Shift => VirtualKeyCode.SHIFT,
                VirtualKey.Control => VirtualKeyCode.CONTROL,
                VirtualKey.Pause => VirtualKeyCode.PAUSE,
                VirtualKey.CapitalLock => VirtualKeyCode.CAPITAL,
                VirtualKey.Kana => VirtualKeyCode.KANA,
                VirtualKey.Junja => VirtualKeyCode.JUNJA,
                VirtualKey.Final => VirtualKeyCode.FINAL,
                VirtualKey.Hanja => VirtualKeyCode.HANJA,
                VirtualKey.Escape => VirtualKeyCode.ESCAPE,
                VirtualKey.Convert => VirtualKeyCode.CONVERT,
                VirtualKey.NonConvert => VirtualKeyCode.NONCONVERT,
                VirtualKey.Accept => VirtualKeyCode.ACCEPT,
                VirtualKey.ModeChange => VirtualKeyCode.MODECHANGE,
                VirtualKey.Space => VirtualKeyCode.SPACE,
                VirtualKey.PageUp => VirtualKeyCode.PRIOR,
                VirtualKey.PageDown => VirtualKeyCode.NEXT,
                VirtualKey.End => VirtualKeyCode.END,
                VirtualKey.Home => VirtualKeyCode.HOME,
                VirtualKey.Left => VirtualKeyCode.LEFT,
                VirtualKey.Up => VirtualKeyCode.UP,
                VirtualKey.Right => VirtualKeyCode.RIGHT,
                VirtualKey.Down => VirtualKeyCode.DOWN,
                VirtualKey.Select => VirtualKeyCode.SELECT,
                VirtualKey.Print => VirtualKeyCode.PRINT,
                VirtualKey.Execute => VirtualKeyCode.EXECUTE,
                VirtualKey.Snapshot => VirtualKeyCode.SNAPSHOT,
                VirtualKey.Insert => VirtualKeyCode.INSERT,
                VirtualKey.Delete => VirtualKeyCode.DELETE,
                VirtualKey.Help => VirtualKeyCode.HELP,
                VirtualKey.Number0 => VirtualKeyCode.VK_0,
                VirtualKey.Number1 => VirtualKeyCode.VK_1,
                VirtualKey.Number2 => VirtualKeyCode.VK_2,
                VirtualKey.Number3 => VirtualKeyCode.VK_3,
                VirtualKey.Number4 => VirtualKeyCode.VK_4,
                VirtualKey.Number5 => VirtualKeyCode.VK_5,
                VirtualKey.Number6 => VirtualKeyCode.VK_6,
                VirtualKey.Number7 => VirtualKeyCode.VK_7,
                VirtualKey.Number8 => VirtualKeyCode.VK_8,
                VirtualKey.Number9 => VirtualKeyCode.VK_9,
                VirtualKey.A => VirtualKeyCode.VK_A,
                VirtualKey.B => VirtualKeyCode.VK_B,
                VirtualKey.C => VirtualKeyCode.VK_C,
                VirtualKey.D => VirtualKeyCode.VK_D,
                VirtualKey.E => VirtualKeyCode.VK_E,
                VirtualKey.F => VirtualKeyCode.VK_F,
                VirtualKey.G => VirtualKeyCode.VK_G,
                VirtualKey.H => VirtualKeyCode.VK_H,
                VirtualKey.I => VirtualKeyCode.VK_I,
                VirtualKey.J => VirtualKeyCode.VK_J,
                VirtualKey.K => VirtualKeyCode.VK_K,
                VirtualKey.L => VirtualKeyCode.VK_L,
                VirtualKey.M => VirtualKeyCode.VK_M,
                VirtualKey.N => VirtualKeyCode.VK_N,
                VirtualKey.O => VirtualKeyCode.VK_O,
                VirtualKey.P => VirtualKeyCode.VK_P,
                VirtualKey.Q => VirtualKeyCode.VK_Q,
                VirtualKey.R => VirtualKeyCode.VK_R,
                VirtualKey.S => VirtualKeyCode.VK_S,
                VirtualKey.T => VirtualKeyCode.VK_T,
                VirtualKey.U => VirtualKeyCode.VK_U,
                VirtualKey.V => VirtualKeyCode.VK_V,
                VirtualKey.W => VirtualKeyCode.VK_W,
                VirtualKey.X => VirtualKeyCode.VK_X,
                VirtualKey.Y => VirtualKeyCode.VK_Y,
                VirtualKey.Z => VirtualKeyCode.VK_Z,
                VirtualKey.LeftWindows => VirtualKeyCode.LWIN,
                VirtualKey.RightWindows => VirtualKeyCode.RWIN,
                VirtualKey.Application => VirtualKeyCode.APPS,
                VirtualKey.Sleep => VirtualKeyCode.SLEEP,
                VirtualKey.NumberPad0 => VirtualKeyCode.NUMPAD0,
                VirtualKey.NumberPad1 => VirtualKeyCode.NUMPAD1,
                VirtualKey.NumberPad2 => VirtualKeyCode.NUMPAD2,
                VirtualKey.NumberPad3 => VirtualKeyCode.NUMPAD3,
                VirtualKey.NumberPad4 => VirtualKeyCode.NUMPAD4,
                VirtualKey.NumberPad5 => VirtualKeyCode.NUMPAD5,
                VirtualKey.NumberPad6 => VirtualKeyCode.NUMPAD6,
                VirtualKey.NumberPad7 => VirtualKeyCode.NUMPAD7,
                VirtualKey.NumberPad8 => VirtualKeyCode.NUMPAD8,
                VirtualKey.NumberPad9 => VirtualKeyCode.NUMPAD9,
                VirtualKey.Multiply => VirtualKeyCode.MULTIPLY,
                VirtualKey.Add => VirtualKeyCode.ADD,
                VirtualKey.Separator => VirtualKeyCode.SEPARATOR,
                VirtualKey.Subtract => VirtualKeyCode.SUBTRACT,
                VirtualKey.Decimal => VirtualKeyCode.DECIMAL,
                VirtualKey.Divide => VirtualKeyCode.DIVIDE,
                VirtualKey.F1 => VirtualKeyCode.F1,
                VirtualKey.F2 => VirtualKeyCode.F2,
                VirtualKey.F3 => VirtualKeyCode.F3,
                VirtualKey.F4 => VirtualKeyCode.F4,
                VirtualKey.F5 => VirtualKeyCode.F5,
                VirtualKey.F6 => VirtualKeyCode.F6,
                VirtualKey.F7 => VirtualKeyCode.F7,
                VirtualKey.F8 => VirtualKeyCode.F8,
                VirtualKey.F9 => VirtualKeyCode.F9,
                VirtualKey.F10 => VirtualKeyCode.F10,
                VirtualKey.F11 => VirtualKeyCode.F11,
                VirtualKey.F12 => VirtualKeyCode.F12,
                VirtualKey.F13 => VirtualKeyCode.F13,
                VirtualKey.F14 => VirtualKeyCode.F14,
                VirtualKey.F15 => VirtualKeyCode.F15,
                VirtualKey.F16 => VirtualKeyCode.F16,
                VirtualKey.F17 => VirtualKeyCode.F17,
                VirtualKey.F18 => VirtualKeyCode.F18,
                VirtualKey.F19 => VirtualKeyCode.F19,
                VirtualKey.F20 => VirtualKeyCode.F20,
                VirtualKey.F21 => VirtualKeyCode.F21,
                VirtualKey.F22 => VirtualKeyCode.F22,
                VirtualKey.F23 => VirtualKeyCode.F23,
                VirtualKey.F24 => VirtualKeyCode.F24,
                VirtualKey.NumberKeyLock => VirtualKeyCode.NUMLOCK,
                VirtualKey.Scroll => VirtualKeyCode.SCROLL,
                VirtualKey.LeftShift => VirtualKeyCode.LSHIFT,
                VirtualKey.RightShift => VirtualKeyCode.RSHIFT,
                VirtualKey.LeftControl => VirtualKeyCode.LCONTROL,
                VirtualKey.RightControl => VirtualKeyCode.RCONTROL,
                VirtualKey.LeftMenu => VirtualKeyCode.LMENU,
                VirtualKey.RightMenu => VirtualKeyCode.RMENU,
                _ => null
            };
        }

        /// <summary>
        /// Converts a H.InputSimulator.VirtualKeyCode to Windows.System.VirtualKey.
        /// </summary>
        public static VirtualKey? ToVirtualKey(VirtualKeyCode? virtualKeyCode)
        {
            // A null input gives null, which matches the null handling of ToVirtualKeyCode above.
            if (virtualKeyCode == null)
            {
                // Null in, null out, so callers can chain conversions without checking each step.
                return null;
            }

            // This is the reverse of the table in ToVirtualKeyCode: every arm here swaps the two
            // sides of an arm there. For example, RETURN gives VirtualKey.Enter, and converting
            // that back gives RETURN again. Codes without an arm fall to the discard and give
            // null. Keeping both tables in step means a key converted one way and back returns to
            // the value it started from.
            return virtualKeyCode switch
            {
                VirtualKeyCode.NONE => VirtualKey.None,
                VirtualKeyCode.LBUTTON => VirtualKey.LeftButton,
                VirtualKeyCode.RBUTTON => VirtualKey.RightButton,
                VirtualKeyCode.CANCEL => VirtualKey.Cancel,
                VirtualKeyCode.MBUTTON => VirtualKey.MiddleButton,
                VirtualKeyCode.XBUTTON1 => VirtualKey.XButton1,
                VirtualKeyCode.XBUTTON2 => VirtualKey.XButton2,
                VirtualKeyCode.BACK => VirtualKey.Back,
                VirtualKeyCode.TAB => VirtualKey.Tab,
                VirtualKeyCode.CLEAR => VirtualKey.Clear,
                VirtualKeyCode.RETURN => VirtualKey.Enter,
                VirtualKeyCode.MENU => VirtualKey.Menu,
                VirtualKeyCode.SHIFT => VirtualKey.Shift,
                VirtualKeyCode.CONTROL => VirtualKey.Control,
                VirtualKeyCode.PAUSE => VirtualKey.Pause,
                VirtualKeyCode.CAPITAL => VirtualKey.CapitalLock,
                VirtualKeyCode.KANA => VirtualKey.Kana,
                VirtualKeyCode.JUNJA => VirtualKey.Junja,
                VirtualKeyCode.FINAL => VirtualKey.Final,
                VirtualKeyCode.HANJA => VirtualKey.Hanja,
                VirtualKeyCode.ESCAPE => VirtualKey.Escape,
                VirtualKeyCode.CONVERT => VirtualKey.Convert,
                VirtualKeyCode.NONCONVERT => VirtualKey.NonConvert,
                VirtualKeyCode.ACCEPT => VirtualKey.Accept,
                VirtualKeyCode.MODECHANGE => VirtualKey.ModeChange,
                VirtualKeyCode.SPACE => VirtualKey.Space,
                VirtualKeyCode.PRIOR => VirtualKey.PageUp,
                VirtualKeyCode.NEXT => VirtualKey.PageDown,
                VirtualKeyCode.END => VirtualKey.End,
                VirtualKeyCode.HOME => VirtualKey.Home,
                VirtualKeyCode.LEFT => VirtualKey.Left,
                VirtualKeyCode.UP => VirtualKey.Up,
                VirtualKeyCode.RIGHT => VirtualKey.Right,
                VirtualKeyCode.DOWN => VirtualKey.Down,
                VirtualKeyCode.SELECT => VirtualKey.Select,
                VirtualKeyCode.PRINT => VirtualKey.Print,
                VirtualKeyCode.EXECUTE => VirtualKey.Execute,
                VirtualKeyCode.SNAPSHOT => VirtualKey.Snapshot,
                VirtualKeyCode.INSERT => VirtualKey.Insert,
                VirtualKeyCode.DELETE => VirtualKey.Delete,
                VirtualKeyCode.HELP => VirtualKey.Help,
                VirtualKeyCode.VK_0 => VirtualKey.Number0,
                VirtualKeyCode.VK_1 => VirtualKey.Number1,
                VirtualKeyCode.VK_2 => VirtualKey.Number2,
                VirtualKeyCode.VK_3 => VirtualKey.Number3,
                VirtualKeyCode.VK_4 => VirtualKey.Number4,
                VirtualKeyCode.VK_5 => VirtualKey.Number5,
                VirtualKeyCode.VK_6 => VirtualKey.Number6,
                VirtualKeyCode.VK_7 => VirtualKey.Number7,
                VirtualKeyCode.VK_8 => VirtualKey.Number8,
                VirtualKeyCode.VK_9 => VirtualKey.Number9,
                VirtualKeyCode.VK_A => VirtualKey.A,
                VirtualKeyCode.VK_B => VirtualKey.B,
                VirtualKeyCode.VK_C => VirtualKey.C,
                VirtualKeyCode.VK_D => VirtualKey.D,
                VirtualKeyCode.VK_E => VirtualKey.E,
                VirtualKeyCode.VK_F => VirtualKey.F,
                VirtualKeyCode.VK_G => VirtualKey.G,
                VirtualKeyCode.VK_H => VirtualKey.H,
                VirtualKeyCode.VK_I => VirtualKey.I,
                VirtualKeyCode.VK_J => VirtualKey.J,
                VirtualKeyCode.VK_K => VirtualKey.K,
                VirtualKeyCode.VK_L => VirtualKey.L,
                VirtualKeyCode.VK_M => VirtualKey.M,
                VirtualKeyCode.VK_N => VirtualKey.N,
                VirtualKeyCode.VK_O => VirtualKey.O,
                VirtualKeyCode.VK_P => VirtualKey.P,
                VirtualKeyCode.VK_Q => VirtualKey.Q,
                VirtualKeyCode.VK_R => VirtualKey.R,
                VirtualKeyCode.VK_S => VirtualKey.S,
                VirtualKeyCode.VK_T => VirtualKey.T,
                VirtualKeyCode.VK_U => VirtualKey.U,
                VirtualKeyCode.VK_V => VirtualKey.V,
                VirtualKeyCode.VK_W => VirtualKey.W,
                VirtualKeyCode.VK_X => VirtualKey.X,
                VirtualKeyCode.VK_Y => VirtualKey.Y,
                VirtualKeyCode.VK_Z => VirtualKey.Z,
                VirtualKeyCode.LWIN => VirtualKey.LeftWindows,
                VirtualKeyCode.RWIN => VirtualKey.RightWindows,
                VirtualKeyCode.APPS => VirtualKey.Application,
                VirtualKeyCode.SLEEP => VirtualKey.Sleep,
                VirtualKeyCode.NUMPAD0 => VirtualKey.NumberPad0,
                VirtualKeyCode.NUMPAD1 => VirtualKey.NumberPad1,
                VirtualKeyCode.NUMPAD2 => VirtualKey.NumberPad2,
                VirtualKeyCode.NUMPAD3 => VirtualKey.NumberPad3,
                VirtualKeyCode.NUMPAD4 => VirtualKey.NumberPad4,
                VirtualKeyCode.NUMPAD5 => VirtualKey.NumberPad5,
                VirtualKeyCode.NUMPAD6 => VirtualKey.NumberPad6,
                VirtualKeyCode.NUMPAD7 => VirtualKey.NumberPad7,
                VirtualKeyCode.NUMPAD8 => VirtualKey.NumberPad8,
                VirtualKeyCode.NUMPAD9 => VirtualKey.NumberPad9,
                VirtualKeyCode.MULTIPLY => VirtualKey.Multiply,
                VirtualKeyCode.ADD => VirtualKey.Add,
                VirtualKeyCode.SEPARATOR => VirtualKey.Separator,
                VirtualKeyCode.SUBTRACT => VirtualKey.Subtract,
                VirtualKeyCode.DECIMAL => VirtualKey.Decimal,
                VirtualKeyCode.DIVIDE => VirtualKey.Divide,
                VirtualKeyCode.F1 => VirtualKey.F1,
                VirtualKeyCode.F2 => VirtualKey.F2,
                VirtualKeyCode.F3 => VirtualKey.F3,
                VirtualKeyCode.F4 => VirtualKey.F4,
                VirtualKeyCode.F5 => VirtualKey.F5,
                VirtualKeyCode.F6 => VirtualKey.F6,
                VirtualKeyCode.F7 => VirtualKey.F7,
                VirtualKeyCode.F8 => VirtualKey.F8,
                VirtualKeyCode.F9 => VirtualKey.F9,
                VirtualKeyCode.F10 => VirtualKey.F10,
                VirtualKeyCode.F11 => VirtualKey.F11,
                VirtualKeyCode.F12 => VirtualKey.F12,
                VirtualKeyCode.F13 => VirtualKey.F13,
                VirtualKeyCode.F14 => VirtualKey.F14,
                VirtualKeyCode.F15 => VirtualKey.F15,
                VirtualKeyCode.F16 => VirtualKey.F16,
                VirtualKeyCode.F17 => VirtualKey.F17,
                VirtualKeyCode.F18 => VirtualKey.F18,
                VirtualKeyCode.F19 => VirtualKey.F19,
                VirtualKeyCode.F20 => VirtualKey.F20,
                VirtualKeyCode.F21 => VirtualKey.F21,
                VirtualKeyCode.F22 => VirtualKey.F22,
                VirtualKeyCode.F23 => VirtualKey.F23,
                VirtualKeyCode.F24 => VirtualKey.F24,
                VirtualKeyCode.NUMLOCK => VirtualKey.NumberKeyLock,
                VirtualKeyCode.SCROLL => VirtualKey.Scroll,
                VirtualKeyCode.LSHIFT => VirtualKey.LeftShift,
                VirtualKeyCode.RSHIFT => VirtualKey.RightShift,
                VirtualKeyCode.LCONTROL => VirtualKey.LeftControl,
                VirtualKeyCode.RCONTROL => VirtualKey.RightControl,
                VirtualKeyCode.LMENU => VirtualKey.LeftMenu,
                VirtualKeyCode.RMENU => VirtualKey.RightMenu,
                _ => null
            };
        }
    }
}
