using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace Selvavex.Tests;

/// <summary>
/// Starts the program with start.sh on free ports and a fresh run folder (a fresh database), waits
/// until the site answers, and stops it when the tests are done.
/// </summary>
public sealed class SiteFixture : IDisposable
{
    private readonly Process process;
    public string RunDir { get; }
    public int Port { get; }
    public string BaseUrl => $"http://127.0.0.1:{Port}";

    public SiteFixture()
    {
        string root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../../.."));
        RunDir = Directory.CreateTempSubdirectory("selvavex-").FullName;
        Port = FreePort();
        var start = new ProcessStartInfo("bash", Path.Combine(root, "start.sh"))
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.Environment["PORT"] = Port.ToString();
        start.Environment["FCGI_PORT"] = FreePort().ToString();
        start.Environment["SQL_PORT"] = FreePort().ToString();
        start.Environment["SMTP_PORT"] = FreePort().ToString();
        start.Environment["RUN_DIR"] = RunDir;
        process = Process.Start(start);
        process.OutputDataReceived += (_, e) => { };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();

        using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(60) };
        var until = DateTime.UtcNow.AddMinutes(3);
        while (true)
        {
            if (process.HasExited) throw new Exception("start.sh ended with " + process.ExitCode);
            try
            {
                var response = client.GetAsync(BaseUrl + "/api.API").Result;
                if (response.StatusCode != HttpStatusCode.BadGateway) break;
            }
            catch (Exception) when (DateTime.UtcNow < until) { }
            Thread.Sleep(500);
        }
    }

    public Browser NewBrowser() => new Browser(BaseUrl);

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public void Dispose()
    {
        if (!process.HasExited)
        {
            Process.Start("kill", process.Id.ToString()).WaitForExit();
            if (!process.WaitForExit(15000)) process.Kill(true);
        }
    }
}

[CollectionDefinition("site")]
public class SiteCollection : ICollectionFixture<SiteFixture> { }
