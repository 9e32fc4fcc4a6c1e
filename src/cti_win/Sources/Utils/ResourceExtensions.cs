using Microsoft.Windows.ApplicationModel.Resources;

namespace cti_win.Sources.Utils;

public static class ResourceExtensions
{
    private static readonly Lazy<ResourceLoader> _resourceLoader = new(() => new ResourceLoader());

    /// <summary>
    /// The app's resource string (Strings/&lt;language&gt;/Resources.resw) named by this key.
    /// </summary>
    public static string GetLocalized(this string resourceKey)
    {
        return _resourceLoader.Value.GetString(resourceKey);
    }
}
