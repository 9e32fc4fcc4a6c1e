using cti_win.Sources.Datas;
using cti_win.Sources.Utils;

namespace CtiWin.Tests;

/// <summary>
/// Start: App() loads the local settings and fills them from the shipped defaults.
/// </summary>
public class SettingsTests
{
    private static readonly string SettingsFile = Path.Combine(TestEnvironment.Root, "data", "telrovel", "CTI", "settings.json");

    [Fact]
    public void InitLocalSettings_FillsTheShippedDefaultsOnceAndKeepsChangedValues()
    {
        File.Delete(SettingsFile);

        MyUtils.InitLocalSettings();
        Assert.Equal("http://localhost:5080/cti/index.html", MyUtils.ReadSettingAsString("Default_CTI"));
        Assert.NotNull(MyUtils.ReadSettingAsString("GetUrlEntryPoint"));
        Assert.NotNull(MyUtils.ReadSettingAsString("CheckUpdateEntryPoint"));

        Assert.True(MyUtils.AddUpdateAppSettings("Default_CTI", "http://localhost:1/changed"));
        MyUtils.InitLocalSettings();
        Assert.Equal("http://localhost:1/changed", MyUtils.ReadSettingAsString("Default_CTI"));
        Assert.Contains("http://localhost:1/changed", File.ReadAllText(SettingsFile));
    }

    [Fact]
    public void Settings_RoundTripThroughTheFileWithTypedReaders()
    {
        MyUtils.AddUpdateAppSettings("w_left", 120);
        MyUtils.AddUpdateAppSettings("real_w_width", (double?)812.5);
        MyUtils.AddUpdateAppSettings("w_maximized", true);
        MyUtils.AddUpdateAppSettings("ClientOrigin", "partner");
        var saved = new GetUrlResult { Result = true, Urls = new List<UrlEntry> { new UrlEntry { Name = "CTI", Link = "http://localhost/cti" } } };
        Assert.True(MyUtils.AddUpdateAppSettingsObject("CtiUrl", saved));

        MyUtils.InitLocalSettings(); // read back from the file

        Assert.Equal(120.0, MyUtils.ReadSettingAsDouble("w_left")); // saved as int by SaveSize, read as double
        Assert.Equal(812.5, MyUtils.ReadSettingAsDouble("real_w_width"));
        Assert.True(MyUtils.ReadSettingAsBool("w_maximized"));
        Assert.Equal("partner", MyUtils.ReadSettingAsString("ClientOrigin"));
        GetUrlResult? read = MyUtils.ReadSettingAs<GetUrlResult>("CtiUrl");
        Assert.Equal("http://localhost/cti", Assert.Single(read!.Urls!).Link);

        Assert.Null(MyUtils.ReadSettingAsBool("missing"));
        Assert.Null(MyUtils.ReadSettingAsDouble("ClientOrigin")); // not convertible
        Assert.Null(MyUtils.ReadSettingAs<GetUrlResult>("ClientOrigin"));
    }
}
