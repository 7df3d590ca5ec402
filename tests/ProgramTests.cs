/*
 * Runs the built program end to end against the Python stub site and checks the task file it
 * writes. xUnit builds a new instance per test, so each test gets its own temp folder and stub
 * site on a fresh loopback port. The constructor waits until the stub accepts connections. Run
 * feeds keystrokes, waits for the download manager line, then sends q. Dispose kills the stub and
 * deletes the folder.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

// Runs the built program as a user does, in a terminal (script), with stubs/site.py as its HTTP proxy
// and stubs/ first on PATH, so that the task file opens in the xdg-open stand-in.
public class ProgramTests : IDisposable
{
    static readonly string Stubs = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../stubs"));
    readonly string folder = Directory.CreateTempSubdirectory().FullName;
    readonly int port;
    readonly Process site;

    public ProgramTests()
    {
        // Port 0 makes the OS pick a free port; the listener stops so the stub can bind it.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        site = Process.Start("python3", [Path.Combine(Stubs, "site.py"), port.ToString()]);
        // Polls every 100 ms; once tries reaches 100 the filter fails and the SocketException
        // escapes, after about ten seconds.
        for (var tries = 0; ; tries++)
        {
            try { using var client = new TcpClient("127.0.0.1", port); break; }
            catch (SocketException) when (tries < 100) { Thread.Sleep(100); }
        }
    }

    public void Dispose()
    {
        site.Kill();
        site.WaitForExit();
        Directory.Delete(folder, true);
    }

    (int ExitCode, string Output) Run(string input)
    {
        var dll = Path.Combine(AppContext.BaseDirectory, "Program.dll");
        // script gives the program a terminal; -e passes its exit code back, and the typescript
        // goes to /dev/null.
        var start = new ProcessStartInfo("script", ["-qec", $"dotnet '{dll}'", "/dev/null"])
        {
            WorkingDirectory = folder,
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        };
        start.Environment["http_proxy"] = "http://127.0.0.1:" + port;
        start.Environment["PATH"] = Stubs + ":" + start.Environment["PATH"];
        using var program = Process.Start(start)!;
        var output = new StringBuilder();
        var reported = new TaskCompletionSource();
        program.OutputDataReceived += (_, e) =>
        {
            lock (output) output.AppendLine(e.Data);
            // e.Data is null at end of stream, hence the null check.
            if (e.Data?.Contains("download manager:") == true) reported.TrySetResult();
        };
        program.BeginOutputReadLine();
        program.StandardInput.Write(input);
        program.StandardInput.Flush();
        // The closing key goes only after the download manager has reported the task file.
        Task.WaitAny([reported.Task, program.WaitForExitAsync()], TimeSpan.FromSeconds(60));
        // A program that already exited, as after a failed page, gets no key.
        if (!program.HasExited) program.StandardInput.Write("q");
        Assert.True(program.WaitForExit(60000));
        // The untimed wait also waits for redirected output to drain, so output is complete.
        program.WaitForExit();
        lock (output) return (program.ExitCode, output.ToString());
    }

    // The task file's text, with the site's address taken off each link.
    string TaskFile() =>
        Regex.Replace(File.ReadAllText(Assert.Single(Directory.GetFiles(folder, "*.downlist"))), "http://[^/]+/", "");

    /// <summary>
    /// Each link ends with a literal CRLF and then the platform newline, e.g.
    /// "wallpaper/0905/harbour_dawn_1280x800.jpg|\r\n\n" on Linux.
    /// </summary>
    static string Links(string size, params string[] wallpapers) =>
        string.Concat(wallpapers.Select(w => $"wallpaper/{w}_{size}.jpg|\r\n" + Environment.NewLine));

    [Fact]
    public void WritesTheLinksOfEachPageAndOpensTheTaskFile()
    {
        var (exitCode, output) = Run("4\n2\n");

        Assert.Equal(Links("1920x1200", "0905/harbour_dawn", "0904/pine_ridge", "0903/salt_flats", "0902/city_rain"), TaskFile());
        Assert.Contains("download manager: 4 tasks in", output);
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void AsksAgainForAChoiceOrPageCountOutOfRange()
    {
        // 9 and an empty line are rejected as choices and 8 is taken; x and 0 are rejected as page
        // counts and 1 is taken.
        var (exitCode, output) = Run("9\n\n8\nx\n0\n1\n");

        Assert.Equal(2, Regex.Matches(output, "输入无效!请重新输入分辨率序号:").Count);
        Assert.Equal(2, Regex.Matches(output, "输入无效!请重新输入页数:").Count);
        Assert.Equal(Links("1280x800", "0905/harbour_dawn", "0904/pine_ridge"), TaskFile());
        Assert.Equal(0, exitCode);
    }

    [Fact]
    public void AFailedPageEndsTheRunWithoutATaskFile()
    {
        var (exitCode, _) = Run("4\n4\n");

        Assert.NotEqual(0, exitCode);
        Assert.Empty(Directory.GetFiles(folder, "*.downlist"));
    }
}
