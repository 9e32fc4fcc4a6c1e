using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using cti_win.Sources.Logic;
using Microsoft.UI.Windowing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace cti_win.Sources.Utils;

/// <summary>
/// The app's settings, version and files. The settings are a JSON object in the user's local
/// application data, read once and written back on every change; InitLocalSettings adds the keys it
/// lacks from default_settings.json, shipped beside the app.
/// </summary>
public static class MyUtils
{
    private const string ShortcutName = "CTI";
    private const string Protocol = "gardedex-cti";

    private static readonly object _lock = new();
    private static JObject? _settings;

    internal static string AppDataFolder => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "telrovel", "CTI");

    private static string SettingsPath => Path.Combine(AppDataFolder, "settings.json");

    private static string DesktopShortcutPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory), ShortcutName + ".url");

    /// <summary>
    /// Must be used under _lock.
    /// </summary>
    private static JObject Settings => _settings ??= LoadJson(SettingsPath);

    private static JObject LoadJson(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                return JObject.Parse(File.ReadAllText(path));
            }
        }
        catch (Exception e)
        {
            Logger.Instance.Error("MyUtils", $"LoadJson {path}", e);
        }
        return new JObject();
    }

    /// <summary>
    /// Must be called under _lock.
    /// </summary>
    private static void Save()
    {
        Directory.CreateDirectory(AppDataFolder);
        File.WriteAllText(SettingsPath, Settings.ToString());
    }

    public static void InitLocalSettings()
    {
        try
        {
            lock (_lock)
            {
                _settings = LoadJson(SettingsPath);
                foreach (JProperty property in LoadJson(Path.Combine(AppContext.BaseDirectory, "default_settings.json")).Properties())
                {
                    if (_settings[property.Name] == null)
                    {
                        _settings[property.Name] = property.Value;
                    }
                }
                Save();
            }
        }
        catch (Exception e)
        {
            Logger.Instance.Error("MyUtils", "InitLocalSettings", e);
        }
    }

    /// <summary>
    /// Saves a value (bool, int, double?, string…); false when it could not be written.
    /// </summary>
    public static bool AddUpdateAppSettings(string key, object? value)
    {
        try
        {
            lock (_lock)
            {
                Settings[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
                Save();
            }
            return true;
        }
        catch (Exception e)
        {
            Logger.Instance.Error("MyUtils", $"AddUpdateAppSettings {key}", e);
        }
        return false;
    }

    /// <summary>
    /// Saves an object as its JSON text.
    /// </summary>
    public static bool AddUpdateAppSettingsObject<T>(string key, T? value)
    {
        return AddUpdateAppSettings(key, JsonConvert.SerializeObject(value));
    }

    /// <summary>
    /// The value of the key as T, or null when the key is missing or its value doesn't convert.
    /// </summary>
    private static T? ReadSetting<T>(string key)
    {
        try
        {
            lock (_lock)
            {
                JToken? token = Settings[key];
                return token == null ? default : token.ToObject<T>();
            }
        }
        catch (Exception e)
        {
            Logger.Instance.Error("MyUtils", $"ReadSetting {key}", e);
        }
        return default;
    }

    public static string? ReadSettingAsString(string key)
    {
        return ReadSetting<string>(key);
    }

    public static bool? ReadSettingAsBool(string key)
    {
        return ReadSetting<bool?>(key);
    }

    public static double? ReadSettingAsDouble(string key)
    {
        return ReadSetting<double?>(key);
    }

    /// <summary>
    /// An object saved by AddUpdateAppSettingsObject, or null.
    /// </summary>
    public static T? ReadSettingAs<T>(string key) where T : class
    {
        try
        {
            string? json = ReadSettingAsString(key);
            return json == null ? null : JsonConvert.DeserializeObject<T>(json);
        }
        catch (Exception e)
        {
            Logger.Instance.Error("MyUtils", $"ReadSettingAs {key}", e);
        }
        return null;
    }

    public static void DisplayAllSettings(string version)
    {
        Logger.Instance.Debug("MyUtils", $"DisplayAllSettings: version [{version}]");
        lock (_lock)
        {
            foreach (JProperty property in Settings.Properties())
            {
                Logger.Instance.Debug("MyUtils", $"DisplayAllSettings: {property.Name} = {property.Value.ToString(Formatting.None)}");
            }
        }
    }

    /// <summary>
    /// The app's version, "major.minor.build" (the assembly version, kept equal to the package's).
    /// </summary>
    public static string GetAppVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version?.ToString(3) ?? "0.0.0";
    }

    /// <summary>
    /// "major.minor.build[.revision]" as one int that orders versions: major, minor and build take
    /// three digits each (1.10.0 gives 1010000, above 1.9.0 with 1009000); the revision is not counted.
    /// A version that can't be read gives 0.
    /// </summary>
    public static int ConvertToInt(string? version)
    {
        string[] parts = (version ?? "").Split('.');
        int result = 0;
        for (int i = 0; i < 3; i++)
        {
            int part = 0;
            if (i < parts.Length && !int.TryParse(parts[i], out part))
            {
                return 0;
            }
            result = result * 1000 + part;
        }
        return result;
    }

    /// <summary>
    /// The file's MD5 digest in lower-case hex, as the update server publishes it.
    /// </summary>
    public static string CalculateMD5(string path)
    {
        using FileStream stream = File.OpenRead(path);
        return Convert.ToHexString(MD5.HashData(stream)).ToLowerInvariant();
    }

    /// <summary>
    /// A byte count for people, e.g. "1.5 MB".
    /// </summary>
    public static string BytesToString(long bytes)
    {
        string[] units = { "B", "KB", "MB", "GB", "TB" };
        double size = bytes;
        int unit = 0;
        while (size >= 1024 && unit < units.Length - 1)
        {
            size /= 1024;
            unit++;
        }
        return $"{size:0.#} {units[unit]}";
    }

    /// <summary>
    /// The system's processor architecture as the update server names it: x64, x86 or arm64.
    /// </summary>
    public static string getCPU()
    {
        return RuntimeInformation.OSArchitecture.ToString().ToLowerInvariant();
    }

    /// <summary>
    /// The primary display's work area, or with real the area that all displays' work areas cover.
    /// </summary>
    public static Windows.Foundation.Rect GetWorkingArea(bool real = false)
    {
        IReadOnlyList<DisplayArea> displays = real ? DisplayArea.FindAll() : new[] { DisplayArea.Primary };
        Windows.Foundation.Rect area = Windows.Foundation.Rect.Empty;
        for (int i = 0; i < displays.Count; i++)
        {
            Windows.Graphics.RectInt32 workArea = displays[i].WorkArea;
            area.Union(new Windows.Foundation.Rect(workArea.X, workArea.Y, workArea.Width, workArea.Height));
        }
        return area;
    }

    /// <summary>
    /// Puts a shortcut on the desktop that starts the app through its protocol; an existing one is kept
    /// unless overwrite is set.
    /// </summary>
    public static void CreateShortcut(bool overwrite)
    {
        try
        {
            if (overwrite || !File.Exists(DesktopShortcutPath))
            {
                Logger.Instance.Debug("MyUtils", $"CreateShortcut: {DesktopShortcutPath}");
                File.WriteAllText(DesktopShortcutPath, $"[InternetShortcut]\r\nURL={Protocol}:\r\nIconIndex=0\r\nIconFile={Path.Combine(AppContext.BaseDirectory, "Images", "icon.ico")}\r\n");
            }
        }
        catch (Exception e)
        {
            Logger.Instance.Error("MyUtils", "CreateShortcut", e);
        }
    }

    /// <summary>
    /// Removes what the old packaged version left: its desktop shortcut.
    /// </summary>
    public static void CleanOldFiles()
    {
        foreach (string path in new[] { DesktopShortcutPath, Path.ChangeExtension(DesktopShortcutPath, ".lnk") })
        {
            try
            {
                if (File.Exists(path))
                {
                    Logger.Instance.Debug("MyUtils", $"CleanOldFiles: deleting {path}");
                    File.Delete(path);
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("MyUtils", "CleanOldFiles", e);
            }
        }
    }

    /// <summary>
    /// Makes sure the CtiLink helper that the app carries (its CtiLink folder) is in the folder of the
    /// log, a fixed path for the 3CX client to launch; a missing or different file is copied there.
    /// </summary>
    public static Task CheckCtiLinkAsync()
    {
        return Task.Run(() =>
        {
            try
            {
                string target = Logger.GetLogPath();
                Directory.CreateDirectory(target);
                foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "CtiLink")))
                {
                    string copy = Path.Combine(target, Path.GetFileName(file));
                    if (!File.Exists(copy) || CalculateMD5(copy) != CalculateMD5(file))
                    {
                        Logger.Instance.Debug("MyUtils", $"CheckCtiLinkAsync: copying {file} to {copy}");
                        File.Copy(file, copy, true);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Instance.Error("MyUtils", "CheckCtiLinkAsync", e);
            }
        });
    }
}
