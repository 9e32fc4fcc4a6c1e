using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using WindowsInput;
using static cti_win.Sources.Logic.ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum;

namespace CtiWin.Tests;

/// <summary>
/// Settings dialog and start: the shortcuts imported from the 3CX log, then replayed for the page.
/// </summary>
public class ShortcutTests
{
    // Where ShortcutUtils looks: the roaming application data followed by its own relative path.
    private static readonly string MainLog = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\3CXDesktopApp\logs\main.log";

    private const string Configuration = @"{
  shortcuts: [
    {
      id: 'answerCall',
      OSX: { CommandOrControl: false, Alt: true, Shift: false, InputKey: 'F1' },
      Windows: { CommandOrControl: true, Alt: false, Shift: true, InputKey: 'Num7' }
    },
    {
      id: 'dropCall',
      OSX: { CommandOrControl: false, Alt: false, Shift: false, InputKey: 'F2' },
      Windows: { CommandOrControl: false, Alt: true, Shift: false, InputKey: '5' }
    }
  ]
}";

    private static Task<ShortcutUtils.Parse3CXLogAndStoreShortcutResultEnum> Import(string? log)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(MainLog)!);
        File.Delete(MainLog);
        if (log != null)
        {
            File.WriteAllText(MainLog, log);
        }
        return ShortcutUtils.Parse3CXLogAndStoreShortcutDataAsync();
    }

    [Fact]
    public async Task Import_KeepsTheLastConfigurationWithItsWindowsKeys()
    {
        string older = Configuration.Replace("'Num7'", "'F12'");
        Assert.Equal(SHORTCUT_SAVED, await Import($"[info] shortcuts {older}\n[info] restart\n[info] shortcuts {Configuration}\n"));

        Shortcut? answer = ShortcutUtils.GetShortcutFromId("answerCall");
        Assert.NotNull(answer);
        Assert.True(answer.Enabled);
        Assert.True(answer.From3CX);
        Assert.Equal((true, false, true, "Num7"), (answer.CommandOrControl, answer.Alt, answer.Shift, answer.InputKey));
        Assert.Equal("Ctrl + Shift + Num7", answer.ToStringForTextBox());
        Assert.False(ShortcutUtils.ReadShortcutDataFromSettings()!.ModifiedByCTI);
        Assert.Null(ShortcutUtils.GetShortcutFromId("openDialer"));

        // The documented form: mode and version come before the shortcuts in the same object.
        string documented = "{\n  mode: 'installed',\n  version: '20.0.1072.0'," + Configuration.Substring(1).Replace("'Num7'", "'F9'");
        Assert.Equal(SHORTCUT_SAVED, await Import($"[info] shortcuts {documented}\n"));
        Assert.Equal("F9", ShortcutUtils.GetShortcutFromId("answerCall")!.InputKey);
    }

    [Fact]
    public async Task Import_ReportsAMissingOrEmptyLogOrOneWithoutConfiguration()
    {
        Assert.Equal(SHORTCUT_LOG_NOT_FOUND, await Import(null));
        Assert.Equal(SHORTCUT_LOG_EMPTY, await Import(""));
        Assert.Equal(SHORTCUT_DATA_NOT_FOUND, await Import("[info] started\n[info] no shortcut here\n"));
    }

    [Fact]
    public async Task ImportedKeys_MapToTheKeyCodesThatAreSent()
    {
        await Import(Configuration);

        // The path of SimulateShortcut: the 3CX key name, then VirtualKey, then VirtualKeyCode.
        VirtualKeyCode? Sent(string id)
        {
            Shortcut shortcut = ShortcutUtils.GetShortcutFromId(id);
            return VirtualKeyMapper.ToVirtualKeyCode(VirtualKeyMapper.GetVirtualKeyFromString(shortcut.InputKey, shortcut.From3CX));
        }
        Assert.Equal(VirtualKeyCode.NUMPAD7, Sent("answerCall"));
        Assert.Equal(VirtualKeyCode.VK_5, Sent("dropCall"));
        Assert.Equal(0x67, (int)VirtualKeyCode.NUMPAD7);
        Assert.Equal(0x35, (int)VirtualKeyCode.VK_5);

        // A name typed in the settings dialog is not rewritten.
        Assert.Equal(VirtualKeyCode.F5, VirtualKeyMapper.ToVirtualKeyCode(VirtualKeyMapper.GetVirtualKeyFromString("F5", false)));
        Assert.Null(VirtualKeyMapper.ToVirtualKeyCode(VirtualKeyMapper.GetVirtualKeyFromString("NoSuchKey", true)));
    }
}
