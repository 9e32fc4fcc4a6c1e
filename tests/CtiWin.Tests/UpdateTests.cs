using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Xml.Linq;
using cti_win.Sources.Datas;
using cti_win.Sources.Logic;
using cti_win.Sources.Utils;

namespace CtiWin.Tests;

/// <summary>
/// The stub configuration/update server of stubs/VendorServer, started on a free port of this machine;
/// the settings point the app at it.
/// </summary>
public sealed class VendorServerFixture : IDisposable
{
    private readonly Process _server;
    public readonly string BaseUrl;

    public VendorServerFixture()
    {
        // Binding to port 0 lets the OS choose a free loopback port; the listener is stopped right
        // away so the server process can bind that port itself.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        BaseUrl = $"http://localhost:{port}";

        _server = Process.Start(new ProcessStartInfo("dotnet") { ArgumentList = { TestEnvironment.BuiltPath("VendorServer"), "--urls", BaseUrl }, UseShellExecute = false })!;
        using var client = new HttpClient();
        // Polls every 100 ms. After 300 failed tries (about 30 s), or once the server process has
        // exited, the filter lets the exception through and the fixture fails.
        for (int i = 0; ; i++)
        {
            try
            {
                // Wait() wraps failures in an AggregateException, which the filter on Exception
                // still catches.
                client.GetStringAsync(BaseUrl + "/update/windows/latest").Wait();
                break;
            }
            catch (Exception) when (i < 300 && !_server.HasExited)
            {
                Thread.Sleep(100);
            }
        }
    }

    public void PointSettingsAtServer()
    {
        MyUtils.AddUpdateAppSettings("GetUrlEntryPoint", BaseUrl + "/config");
        MyUtils.AddUpdateAppSettings("CheckUpdateEntryPoint", BaseUrl + "/update");
        // xUnit builds a new test class for each test, so this runs before every test and clears
        // the "partner" origin that another test sets.
        MyUtils.AddUpdateAppSettings("ClientOrigin", null);
    }

    public void Dispose()
    {
        // The server process is shared by every test in the class and lives until the fixture is
        // disposed.
        _server.Kill();
        _server.Dispose();
    }
}

/// <summary>
/// Update and configuration fetch (splash screen, settings dialog, update dialog) through ApiCommunication.
/// </summary>
public class UpdateTests : IClassFixture<VendorServerFixture>
{
    private readonly VendorServerFixture _server;

    public UpdateTests(VendorServerFixture server)
    {
        _server = server;
        _server.PointSettingsAtServer();
    }

    [Fact]
    public async Task GetUrl_GivesTheOriginsCtiPageAndSavesItsLogos()
    {
        GetUrlResult result = await new ApiCommunication().GetUrl(null);

        Assert.True(result.Result);
        Assert.Equal(_server.BaseUrl + "/cti/index.html", result.Urls!.Single(u => u.Name == UrlType.CTI.ToValue()).Link);
        Assert.Contains(result.Urls!, u => u.Name!.StartsWith("OPEN_BLANK"));
        Assert.True(File.Exists(result.IntegratorLogoDarkLocalPath));
        Assert.True(File.Exists(result.IntegratorLogoWhiteLocalPath));

        MyUtils.AddUpdateAppSettings("ClientOrigin", "partner");
        Assert.EndsWith("?origin=partner", (await new ApiCommunication().GetUrl(null)).Urls!.Single(u => u.Name == "CTI").Link);
        Assert.False((await new ApiCommunication().GetUrl("unknown")).Result);
    }

    [Fact]
    public async Task Update_IsFoundDownloadedAndChecked()
    {
        var api = new ApiCommunication();
        CheckUpdateResult check = await api.CheckUpdate();
        Assert.True(check.Result);
        Assert.Equal("1.1.0", check.Version);
        Assert.True(MyUtils.ConvertToInt(check.Version) > MyUtils.ConvertToInt(MyUtils.GetAppVersion()));

        UpdateHashResult hash = await api.GetUpdateHash(check.Version!);
        Assert.True(hash.Result);
        Assert.Equal($"cti_win_1.1.0_{MyUtils.getCPU()}.msix", hash.FileName);

        var progress = new List<(long Total, long Done, double Percent)>();
        api.DownloadProgressChanged += (_, total, done, percent) => progress.Add((total, done, percent));
        DownloadUpdateResult download = await api.DownloadUpdate(check.Version!, hash.FileName!);

        Assert.True(download.Result);
        Assert.Equal(new FileInfo(download.FilePath!).Length, progress[^1].Total);
        // The last progress event must report the whole file as done, at exactly 100 percent.
        Assert.Equal((progress[^1].Total, 100.0), (progress[^1].Done, progress[^1].Percent));
        Assert.Equal(hash.FileHash, MyUtils.CalculateMD5(download.FilePath!));
    }

    [Fact]
    public async Task UnknownVersion_GivesFailedResults()
    {
        var api = new ApiCommunication();
        Assert.False((await api.GetUpdateHash("9.9.9")).Result);
        Assert.False((await api.DownloadUpdate("9.9.9", "cti_win_9.9.9.msix")).Result);
    }

    [Fact]
    public void Versions_AreOrderedPartByPart()
    {
        Assert.True(MyUtils.ConvertToInt("1.10.0") > MyUtils.ConvertToInt("1.9.0"));
        Assert.True(MyUtils.ConvertToInt("2.0.0") > MyUtils.ConvertToInt("1.999.999"));
        // A trailing ".0" part does not change the value, so these two compare equal.
        Assert.Equal(MyUtils.ConvertToInt("1.2.3"), MyUtils.ConvertToInt("1.2.3.0"));
        // Text that is not a version converts to 0.
        Assert.Equal(0, MyUtils.ConvertToInt("not a version"));
    }

    [Fact]
    public void AppVersion_IsThePackageVersion()
    {
        XNamespace ns = "http://schemas.microsoft.com/appx/manifest/foundation/windows10";
        string manifestVersion = (string)XDocument.Load(TestEnvironment.BuiltPath("Manifest")).Root!.Element(ns + "Identity")!.Attribute("Version")!;

        Assert.Equal(Version.Parse(manifestVersion).ToString(3), MyUtils.GetAppVersion());
    }
}
