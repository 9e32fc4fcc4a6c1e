/*
 * Reads shortcut definitions out of an external desktop app's log, stores them as JSON in app
 * settings, and replays them as synthetic keystrokes. Parse3CXLogAndStoreShortcutDataAsync finds
 * the last shortcut block in the log, rewrites its object literal into JSON, marks every entry as
 * coming from the log and saves it under the "3cx_shortcuts" setting. GetShortcutFromId reads that
 * same setting back, and SimulateShortcut turns one entry into a modifier-plus-key stroke through
 * InputSimulator. Clipboard copy and a Ctrl+V paste are offered alongside, so text can be placed
 * and then pasted into the focused window. Every public method catches its own exceptions, logs
 * them and reports failure instead of throwing.
 */
using cti_win.Sources.Datas;
using H.NotifyIcon.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using WinRT.Interop;
using WindowsInput;
using Windows.ApplicationModel.DataTransfer;
using Windows.System;
using DataPackage = Windows.ApplicationModel.DataTransfer.DataPackage;

namespace cti_win.Sources.Logic
{
    /// <summary>
    /// Static helpers with no fields of their own; the only shared state is the "3cx_shortcuts"
    /// setting, written by WriteShortcutDataIntoSettings and read by ReadShortcutDataFromSettings.
    /// </summary>
    public class ShortcutUtils
    {
        #region Log Const
        /// <summary>
        /// Lazily matches from an opening brace, any other keys of the same object (no brace) and
        /// a whitespace before "shortcuts: [", to the first "} ] }" run. Each gap needs at least
        /// one whitespace character, so a compact one-line dump gives no match.
        /// </summary>
        const string pattern = @"{[^{}]*?\sshortcuts: \[.*?\}\s+\]\s+\}";
        /// <summary>
        /// Relative path that starts with a backslash, so plain concatenation onto the roaming
        /// ApplicationData folder path gives a full file path without Path.Combine.
        /// </summary>
        const string mainLog = @"\3CXDesktopApp\logs\main.log";
        #endregion

        /// <summary>
        /// Reloads and deserializes the setting on every call, then returns the first non-null
        /// shortcut whose Id compares equal to id; returns null when the setting is missing,
        /// unparsable, has no list, or no entry matches. A shortcut with a null Id never matches,
        /// since the null-conditional yields null and null == 0 is false.
        /// </summary>
        public static Shortcut GetShortcutFromId(string id)
        {
            ShortcutsData shortcutsData = ReadShortcutDataFromSettings();
            if (shortcutsData != null && shortcutsData.Shortcuts != null)
            {
                foreach (Shortcut s in shortcutsData.Shortcuts)
                {
                    if (s != null)
                    {
                        if (s.Id?.CompareTo(id) == 0)
                        {
                            return s;
                        }
                    }
                }
            }
            return null;
        }

        public static bool SimulateShortcut(Shortcut? shortcut, out string message)
        {
            try
            {
                // A null or disabled shortcut is rejected before any key lookup, with the same
                // generic message used for exceptions.
                if (shortcut == null || !shortcut.Enabled)
                {
                    message = "Unknown error";
                    return false;
                }

                Logger.Instance.Debug("ShortcutUtils", "SimulateShortcut : simulating shortcut[" + shortcut.ToStringForTextBox() + "]...");

                // Two-step mapping: the stored InputKey string, read together with the From3CX
                // flag, becomes a WinRT VirtualKey, and that becomes an InputSimulator key code;
                // either step returning null ends the method with its own message.
                VirtualKey? virtualKey = VirtualKeyMapper.GetVirtualKeyFromString(shortcut?.InputKey, shortcut?.From3CX);
                if (virtualKey != null)
                {
                    Logger.Instance.Debug("ShortcutUtils", $"SimulateShortcut : found virtualKey[{virtualKey}]");

                    // if some modifiers are required; storing them
                    List<VirtualKeyCode> modifiers = new List<VirtualKeyCode>();
                    // Modifiers are collected in Control, Alt, Shift order; MENU is the Windows
                    // key code for Alt. With none set the list stays empty and only the main key
                    // is pressed.
                    if (shortcut?.CommandOrControl == true)
                        modifiers.Add(VirtualKeyCode.CONTROL);
                    if (shortcut?.Alt == true)
                        modifiers.Add(VirtualKeyCode.MENU);
                    if (shortcut?.Shift == true)
                        modifiers.Add(VirtualKeyCode.SHIFT);

                    VirtualKeyCode? vkc = VirtualKeyMapper.ToVirtualKeyCode(virtualKey);
                    if (vkc != null)
                    {
                        Logger.Instance.Debug("ShortcutUtils", $"SimulateShortcut : found virtualKeyCode[{vkc}]");

                        // ModifiedKeyStroke holds every modifier down, presses and releases the
                        // key, then releases the modifiers, so CommandOrControl and Shift with key
                        // A becomes Ctrl+Shift+A.
                        InputSimulator inp = new InputSimulator();
                        // perform shortcut 
                        inp.Keyboard.ModifiedKeyStroke(modifiers, vkc.Value);
                        message = "";
                        return true;
                    }
                    else
                    {
                        Logger.Instance.Debug("ShortcutUtils", "SimulateShortcut : can't found virtualKeyCode");
                        message = "Can't found virtualKeyCode";
                        return false;
                    }
                }
                else
                {
                    Logger.Instance.Debug("ShortcutUtils", "SimulateShortcut : can't found virtualKey");
                    message = "Can't found virtualKey";
                    return false;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "SimulateShortcut", ex);
            }
            message = "Unknown error";
            return false;
        }

        /// <summary>
        /// Sends Ctrl+V to whichever window has focus, so it pastes what CopyToClipboard placed
        /// only into the window in front; message is empty on success.
        /// </summary>
        public static bool SimulatePaste(out string message)
        {
            try
            {
                Logger.Instance.Debug("ShortcutUtils", "SimulatePaste...");
                InputSimulator inp = new InputSimulator();
                inp.Keyboard.ModifiedKeyStroke(VirtualKeyCode.CONTROL, VirtualKeyCode.VK_V);
                message = "";
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "SimulatePaste", ex);
            }
            message = "Unknown error";
            return false;
        }


        /// <summary>
        /// Replaces the system clipboard content with a plain-text package; returns false and logs
        /// if any clipboard call throws.
        /// </summary>
        public static bool CopyToClipboard(string text)
        {
            Logger.Instance.Debug("ShortcutUtils", "CopyToClipboard: "+text);

            try
            {
                var dataPackage = new DataPackage();
                dataPackage.SetText(text);
                Clipboard.SetContent(dataPackage);
                // Flush hands the content to the system so it stays available after this app
                // closes.
                Clipboard.Flush();
                return true;
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "CopyToClipboard", ex);
            }

            return false;
        }


        /// <summary>
        /// Outcomes of the log import; SHORTCUT_UNKNOWN_ERROR also covers a failed settings write
        /// and any exception during conversion or parsing.
        /// </summary>
        public enum Parse3CXLogAndStoreShortcutResultEnum
        {
            SHORTCUT_DATA_NOT_FOUND,
            SHORTCUT_LOG_NOT_FOUND,
            SHORTCUT_LOG_EMPTY,
            SHORTCUT_SAVED,
            SHORTCUT_UNKNOWN_ERROR,
        }


        /*
         * {
                mode: 'installed',
                version: '20.0.1072.0',
                shortcuts: [
                    {
                    id: 'answer',
                    OSX: {
                        CommandOrControl: true,
                        Alt: false,
                        Shift: false,
                        InputKey: 'MediaPlayPause'
                    },
                    Windows: {
                        CommandOrControl: false,
                        Alt: false,
                        Shift: false,
                        InputKey: 'MediaPlayPause'
                    }
                    }
                ]
            }
         */
        public static async Task<Parse3CXLogAndStoreShortcutResultEnum> Parse3CXLogAndStoreShortcutDataAsync()
        {
            // Checks run in order: a missing file gives SHORTCUT_LOG_NOT_FOUND, empty text gives
            // SHORTCUT_LOG_EMPTY, no regex match or a null deserialization gives
            // SHORTCUT_DATA_NOT_FOUND, and a successful write gives SHORTCUT_SAVED.
            try
            {
                string path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + mainLog;
                Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : checking if file "+path+ " exists...");
                if (File.Exists(path))
                {
                    Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : log file found, searching shortcut configuration...");
                    string logText = await File.ReadAllTextAsync(path);
                    if (!String.IsNullOrEmpty(logText))
                    {
                        RegexOptions options = RegexOptions.Multiline | RegexOptions.Singleline;
                        // Singleline lets the lazy .*? of pattern cross newlines, which a dumped
                        // object spread over several lines needs; the log may hold several dumps
                        // and all of them are collected.
                        MatchCollection mc = Regex.Matches(logText, pattern, options);
                        if (mc.Count > 0)
                        {
                            Logger.Instance.Debug("ShortcutUtils", $"Parse3CXLogAndStoreShortcutDataAsync : found {mc.Count} shortcut configuration(s)");

                            // Only the last match is used, so the most recent dump in the file
                            // wins over earlier ones.
                            try
                            {
                                // keeping last configuration
                                string convert = ConvertToJsonValidFormat(mc.Last().Value);
                                Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : JSON : " + convert);

                                ShortcutsData? shortcutsData = JSONToShortcutData(convert);
                                if (shortcutsData == null)
                                {
                                    Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : ShortcutData not found");
                                    return Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_DATA_NOT_FOUND;
                                }

                                 // modified by 3cx logs
                                shortcutsData.ModifiedByCTI = false;
                                // Entries loaded this way are flagged From3CX, which
                                // SimulateShortcut passes on to the key mapper; ModifiedByCTI is
                                // cleared just above so the stored data reads as coming from the
                                // log.
                                if (shortcutsData.Shortcuts != null && shortcutsData.Shortcuts.Count > 0)
                                {
                                    foreach(Shortcut s in shortcutsData.Shortcuts)
                                    {
                                        s.From3CX = true;
                                    }
                                }

                                Logger.Instance.Debug("ShortcutUtils", $"Parse3CXLogAndStoreShortcutDataAsync : ShortcutsData {(shortcutsData.Shortcuts != null?shortcutsData.Shortcuts.Count:0)}");
                                // If saving fails the method falls through to
                                // SHORTCUT_UNKNOWN_ERROR rather than reporting a distinct status.
                                if (WriteShortcutDataIntoSettings(shortcutsData))
                                {
                                    Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : ShortcutData saved !");
                                    return Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_SAVED;
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.Instance.Error("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync", ex);
                            }
                        }
                        else
                        {
                            Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : ShortcutData not found");
                            return Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_DATA_NOT_FOUND;
                        }
                    }
                    else
                    {
                        Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : log file is empty, maybe 3CX is not installed");
                        return Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_LOG_EMPTY;
                    }
                }
                else
                {
                    Logger.Instance.Debug("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync : log file not found, maybe 3CX is not installed");
                    return Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_LOG_NOT_FOUND;
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "Parse3CXLogAndStoreShortcutDataAsync", ex);
            }

            return Parse3CXLogAndStoreShortcutResultEnum.SHORTCUT_UNKNOWN_ERROR;
        }

        /// <summary>
        /// Turns the logged object literal into JSON with three text rewrites; it does no parsing,
        /// so it relies on the dump having single-quoted values and bare word keys.
        /// </summary>
        private static string ConvertToJsonValidFormat(string input)
        {
            // Single quotes become double quotes, and a closing brace followed by whitespace and
            // an opening brace gets a comma, as in "} {" becoming "},{" between array entries.
            string result = Regex.Replace(input.Replace("'", "\""), @"}\s*{", "},{");
            // Every run of word characters followed by a colon gets quoted: { id: "a", OSX: { Alt:
            // false } } becomes { "id": "a", "OSX": { "Alt": false } }.
            result = Regex.Replace(result, @"(\w+):", "\"$1\":");
            return result;
        }

        /// <summary>
        /// Deserializes ShortcutsData with case-insensitive property matching, so lower-case keys
        /// such as id bind to properties that differ only in case; empty input, invalid JSON or a
        /// null result all yield null.
        /// </summary>
        public static ShortcutsData? JSONToShortcutData(string json)
        {
            try
            {
                if (!String.IsNullOrEmpty(json))
                {
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                    };
                    return JsonSerializer.Deserialize<ShortcutsData>(json, options);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "JSONToShortcutData:", ex);
            }

            return null;
        }

        /// <summary>
        /// Uses the same options as JSONToShortcutData but reads from the "3cx_shortcuts" setting;
        /// a missing or empty setting returns null without logging.
        /// </summary>
        public static ShortcutsData? ReadShortcutDataFromSettings()
        {
            try
            {
                string str = Utils.MyUtils.ReadSettingAsString("3cx_shortcuts");
                if (!String.IsNullOrEmpty(str))
                {
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                    };
                    return JsonSerializer.Deserialize<ShortcutsData>(str, options);
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "ReadShortcutDataFromSettings:", ex);
            }

            return null;
        }

        /// <summary>
        /// Serializes with null-valued properties left out and stores the text under
        /// "3cx_shortcuts", the key ReadShortcutDataFromSettings reads; returns false for null
        /// input, empty output, a failed settings write or an exception.
        /// </summary>
        public static bool WriteShortcutDataIntoSettings(ShortcutsData shortcutsData)
        {
            try
            {
                if (shortcutsData != null)
                {
                    var options = new JsonSerializerOptions
                    {
                        PropertyNameCaseInsensitive = true,
                        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull
                    };
                    string str = JsonSerializer.Serialize(shortcutsData, options);
                    if(!String.IsNullOrEmpty(str))
                    {
                        if (Utils.MyUtils.AddUpdateAppSettings("3cx_shortcuts", str))
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Instance.Error("ShortcutUtils", "WriteShortcutDataIntoSettings:", ex);
            }
            return false;
        }

    }

}
