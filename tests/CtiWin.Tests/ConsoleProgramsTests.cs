namespace CtiWin.Tests;

/// <summary>
/// The two net48 helpers, run under Mono as the README starts them.
/// </summary>
public class ConsoleProgramsTests
{
    private static readonly string LogFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "telrovel", "CTI", "cti_link.log");

    /// <summary>A folder holding a "gardedex-cti" script that records its arguments, one per line.</summary>
    private static (string Folder, string Record) FakeApp()
    {
        string folder = Path.Combine(TestEnvironment.Root, "bin_" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        string record = Path.Combine(folder, "arguments.txt");
        string script = Path.Combine(folder, "gardedex-cti");
        File.WriteAllText(script, $"#!/bin/sh\nprintf '%s\\n' \"$@\" > '{record}.tmp' && mv '{record}.tmp' '{record}'\n");
        File.SetUnixFileMode(script, UnixFileMode.UserRead | UnixFileMode.UserWrite | UnixFileMode.UserExecute);
        return (folder, record);
    }

    private static (int ExitCode, string Output) RunCtiLink(string pathFolder, params string[] arguments)
    {
        return TestEnvironment.Run("mono", new[] { TestEnvironment.BuiltPath("CtiLink") }.Concat(arguments), new Dictionary<string, string>
        {
            ["PATH"] = pathFolder + ":" + Environment.GetEnvironmentVariable("PATH"),
            ["MONO_IOMAP"] = "all",
        });
    }

    [Fact]
    public void CtiLink_StartsTheAppAliasWithTheJoinedArgumentsAndLogsThem()
    {
        var (folder, record) = FakeApp();
        string number = Random.Shared.NextInt64(100000000, 999999999).ToString();

        var (exitCode, _) = RunCtiLink(folder, number, "Jean Dupont");

        Assert.Equal(0, exitCode);
        for (int i = 0; i < 100 && !File.Exists(record); i++)
        {
            Thread.Sleep(100);
        }
        // The arguments are handed on as one string, "<number> Jean Dupont ", which the system splits.
        Assert.Equal(new[] { number, "Jean", "Dupont" }, File.ReadAllLines(record));
        string log = File.ReadAllText(LogFile);
        Assert.Contains($"CtiLink=> arguments: {number} Jean Dupont ", log);
        Assert.Contains("CtiLink=> ARG: Jean Dupont", log);
    }

    [Fact]
    public void CtiLink_WithoutArgumentsExitsZeroAndStartsNothing()
    {
        var (folder, record) = FakeApp();

        var (exitCode, output) = RunCtiLink(folder);

        Assert.Equal(0, exitCode);
        Assert.Contains("No args, nothing to do !", output);
        Thread.Sleep(1000);
        Assert.False(File.Exists(record));
    }

    [Fact]
    public void Cti_WithOneArgumentPrintsTheErrorAndReturnsWhenInputCloses()
    {
        var (exitCode, output) = TestEnvironment.Run("mono", new[] { TestEnvironment.BuiltPath("cti"), "tel" });

        Assert.Equal(0, exitCode);
        Assert.Equal(new IndexOutOfRangeException().Message, output);
    }
}
