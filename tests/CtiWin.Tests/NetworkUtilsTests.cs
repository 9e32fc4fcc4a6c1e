using cti_win.Sources.Utils;

namespace CtiWin.Tests;

/// <summary>
/// The CTI page's domain decides permissions and where new windows open.
/// </summary>
public class NetworkUtilsTests
{
    [Theory]
    [InlineData("https://cti.example.com/app", "https://login.example.com/x", true)]
    [InlineData("http://localhost:5080/cti/index.html", "http://localhost:5081/other", true)]
    [InlineData("https://cti.example.com/", "https://cti.example.org/", false)]
    [InlineData("https://example.com/", "https://badexample.com/", false)]
    [InlineData("ms-appx:///Ressources/ErrorPage.html", "ms-appx:///Ressources/ErrorPage.html", false)]
    public void IsSameBaseDomain(string url1, string url2, bool same)
    {
        Assert.Equal(same, NetworkUtils.IsSameBaseDomain(url1, url2));
    }
}
