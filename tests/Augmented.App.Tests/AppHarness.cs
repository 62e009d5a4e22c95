using System.Net;
using System.Net.Sockets;
using System.Text.Json;
using Augmented.API.Dto;
using HeadlessHost;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Augmented.App.Tests;

/// <summary>
/// Runs the app as the head starts it, against the server stand-in on a free port of this
/// machine, with a data folder of its own.
/// </summary>
public abstract class AppHarness : IAsyncLifetime
{
    private readonly StringWriter _screen = new();
    private readonly List<IDisposable> _heads = [];
    private readonly List<WebApplication> _servers = [];
    private readonly string _dataRoot = Directory.CreateTempSubdirectory("augmented-").FullName;

    // Application Insights keeps what it could not send under the temp folder and sends it first on
    // a later run, to the dead server of an earlier one, backing off from the new report too. Each
    // run of these tests gets a temp folder of its own.
    static AppHarness() =>
        Environment.SetEnvironmentVariable("TMPDIR", Directory.CreateTempSubdirectory("augmented-run-").FullName);

    protected AppHarness()
    {
        // Where LocalApplicationData lies on Linux, and so the app's data folder.
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", _dataRoot);
        Output = TextWriter.Synchronized(_screen);
    }

    /// <summary>What the head has printed.</summary>
    protected TextWriter Output { get; }

    protected string Printed
    {
        get { lock (Output) return _screen.ToString(); }
    }

    /// <summary>The last line the head printed that starts with <paramref name="prefix"/>.</summary>
    protected string LastLine(string prefix) =>
        Printed.Split(Environment.NewLine).Last(line => line.StartsWith(prefix, StringComparison.Ordinal));

    protected static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    /// <summary>Starts the server stand-in; its address ends in a slash.</summary>
    protected async Task<(WebApplication Server, string Url)> StartServerAsync(string latestVersion = "1.0.0", int port = 0)
    {
        WebApplication server = AppServer.Create(["--urls", $"http://127.0.0.1:{port}", "--LatestVersion", latestVersion]);
        await server.StartAsync();
        _servers.Add(server);
        return (server, server.Urls.Single() + "/");
    }

    /// <summary>Writes the app's appsettings.json, which it reads from beside itself.</summary>
    protected static void WriteSettings(string webUrl, object? applicationInsights = null) =>
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), JsonSerializer.Serialize(new
        {
            App = new { WebUrl = webUrl },
            Resources = new { LatestVersionUrl = webUrl + "api/app/latest" },
            ApplicationInsights = applicationInsights,
        }));

    protected async Task<Head> StartHeadAsync(string webUrl, int width = 1920, int height = 1080, double density = 1)
    {
        WriteSettings(webUrl);
        Head head = await Head.StartAsync(Output, width, height, density);
        _heads.Add(head);
        return head;
    }

    /// <summary>Waits for the app's start to reach <paramref name="phase"/>.</summary>
    protected static async Task WaitForPhaseAsync(Head head, EAppPhase phase)
    {
        var bootstrap = head.App.Services.GetRequiredService<AppBootstrap>();
        for (int attempt = 0; attempt < 200 && bootstrap.Phase != phase; attempt++)
            await Task.Delay(50);
    }

    /// <summary>Waits for the head to print <paramref name="text"/>.</summary>
    protected async Task WaitForAsync(string text)
    {
        for (int attempt = 0; attempt < 200 && !Printed.Contains(text); attempt++)
            await Task.Delay(50);
        Assert.Contains(text, Printed);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    public async Task DisposeAsync()
    {
        _heads.ForEach(head => head.Dispose());
        foreach (WebApplication server in _servers)
            await server.DisposeAsync();
        Directory.Delete(_dataRoot, recursive: true);
    }
}
