using cti_win.Sources.Datas;
using Newtonsoft.Json;

namespace CtiWin.Tests;

/// <summary>
/// Incoming call: the caller from the launch arguments, handed to the WebView page as JSON.
/// </summary>
public class IncomingCallTests
{
    [Fact]
    public void Caller_IsReadFromBothArgumentForms()
    {
        // Environment.GetCommandLineArgs() of the first launch: the program path comes first.
        var first = new GardedexCtiArgs(new[] { @"C:\Program Files\WindowsApps\cti\cti_win.dll", "0612345678", "Jean", "Dupont" });
        // A later launch redirected to the main instance: CtiLink's argument string split on spaces.
        var redirected = new GardedexCtiArgs("0612345678 Jean Dupont ".Split(' '));
        var quotedPath = new GardedexCtiArgs(@"""C:\Program Files\cti\cti_win.exe"" +33612345678 Jean".Split(' '));
        // A launch through the execution alias by CtiLink: the whole command line, the alias quoted first.
        var alias = new GardedexCtiArgs(@"""gardedex-cti"" 0612345678 Jean Dupont ".Split(' '));

        Assert.True(first.IsValid());
        Assert.Equal(("0612345678", "Jean Dupont"), (first.callerNumber, first.callerName));
        Assert.True(redirected.IsValid());
        Assert.Equal(("0612345678", "Jean Dupont"), (redirected.callerNumber, redirected.callerName));
        Assert.True(quotedPath.IsValid());
        Assert.Equal(("+33612345678", "Jean"), (quotedPath.callerNumber, quotedPath.callerName));
        Assert.True(alias.IsValid());
        Assert.Equal(("0612345678", "Jean Dupont"), (alias.callerNumber, alias.callerName));
    }

    [Fact]
    public void ANormalLaunch_IsNotACall()
    {
        Assert.False(new GardedexCtiArgs(new[] { "/opt/cti/cti_win.dll" }).IsValid());
        Assert.False(new GardedexCtiArgs("".Split(' ')).IsValid());
        Assert.False(new GardedexCtiArgs(new[] { "-ToastActivated" }).IsValid());
    }

    [Fact]
    public void Caller_SurvivesTheWebViewParameter()
    {
        var parameter = new WebViewParameter { _updateAvailable = true, _gardedexCtiArgs = new GardedexCtiArgs("0612345678 Jean Dupont".Split(' ')) };

        WebViewParameter read = JsonConvert.DeserializeObject<WebViewParameter>(JsonConvert.SerializeObject(parameter))!;

        Assert.True(read._updateAvailable);
        Assert.True(read._gardedexCtiArgs!.IsValid());
        Assert.Equal(("0612345678", "Jean Dupont"), (read._gardedexCtiArgs.callerNumber, read._gardedexCtiArgs.callerName));
    }
}
