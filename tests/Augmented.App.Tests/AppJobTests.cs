/*
 * Runs the whole app through the head for each job a user sees. These jobs are opening and sizing
 * the window, loading the page or showing the offline screen, routing links, signing the page's
 * sign-in request, answering bridge requests, offering updates and keeping window geometry. Each
 * test starts a server, starts a head against its address, drives it with text commands through
 * RunAsync, and then reads what the head printed, the log folder or the data files. Telemetry is
 * checked by sending it to that same server.
 */
using System.Runtime.CompilerServices;
using System.Text.Json;
using Augmented.API;
using Augmented.API.Dto;
using Augmented.App.Auth;
using Augmented.App.Hosting;
using Augmented.App.Telemetry;
using Microsoft.Extensions.DependencyInjection;

namespace Augmented.App.Tests;

/// <summary>Each job of the app, run from the head as a user would.</summary>
public class AppJobTests : AppHarness
{
    [Fact]
    public async Task Start_logs_the_run_and_fits_the_window_to_the_display()
    {
        (_, string url) = await StartServerAsync();

        // The window opens at the display's size divided by its density: 2560 / 2 by 1440 / 2
        // gives 1280 by 720 at the origin.
        var head = await StartHeadAsync(url, 2560, 1440, 2);
        await head.RunAsync("post not a frame");

        Assert.Contains("window: 1280 x 720 at 0, 0", Printed);
        Assert.Contains($"screen: page: {url}", Printed);
        // Exactly one log file exists for the run. A frame with no id is recorded there as
        // dropped, not answered.
        string log = Assert.Single(Directory.GetFiles(AppPaths.LogsFolder, "app-*.log"));
        Assert.Contains("Dropped a bridge frame with no request id to answer on: not a frame", File.ReadAllText(log));
    }

    [Fact]
    public async Task The_page_loads_and_an_unreachable_one_shows_offline_until_retried()
    {
        // Nothing listens on this port yet, so the first load fails and the offline screen is
        // shown. A server started later on the same port is then loaded by the retry.
        int port = FreePort();
        var head = await StartHeadAsync($"http://127.0.0.1:{port}/");
        Assert.Contains("screen: offline: Can't reach Augmented | The app's page could not be loaded. Check your connection and try again. | [Try again]", Printed);

        (_, string url) = await StartServerAsync(port: port);
        await head.RunAsync("retry");

        Assert.Equal($"screen: page: {url}", LastLine("screen:"));
    }

    [Fact]
    public async Task Own_links_stay_and_foreign_ones_go_to_the_browser()
    {
        (_, string url) = await StartServerAsync();
        var head = await StartHeadAsync(url);

        // A link inside the page's origin navigates in place, while foreign http or https links
        // and popups go to the browser. The non-http popup and the file link go nowhere, so
        // exactly two browser lines appear.
        await head.RunAsync($"link {url}?view=laps");
        await head.RunAsync("link https://example.com/news");
        await head.RunAsync("popup https://example.org/standings");
        await head.RunAsync("popup ftp://example.org/file");
        await head.RunAsync("link file:///etc/passwd");

        Assert.Equal($"screen: page: {url}?view=laps", LastLine("screen:"));
        Assert.Equal(["browser: https://example.com/news", "browser: https://example.org/standings"],
            Printed.Split(Environment.NewLine).Where(line => line.StartsWith("browser:")));
    }

    [Fact]
    public async Task The_page_sign_in_goes_out_signed_and_other_requests_unsigned()
    {
        (_, string url) = await StartServerAsync();
        var head = await StartHeadAsync(url);

        // The first send is to the page's own origin and goes out signed. The second reaches the
        // same server under another host name, which is outside the origin, so it goes unsigned
        // and gets 401.
        await head.RunAsync($"send {url}api/auth2");
        await head.RunAsync($"send {url.Replace("127.0.0.1", "localhost")}api/auth2");

        string signed = LastLine("response: 200 ");
        // The 200 line carries, as JSON, the headers the server received. They must name this
        // installation and verify under the app's key.
        var headers = JsonSerializer.Deserialize<Dictionary<string, string>>(signed["response: 200 ".Length..])!;
        Assert.Equal(new AppInstallation().Id, headers[InstallationSignInHeaders.Installation]);
        Assert.True(InstallationSignature.Verify(AppKey.Read(), headers[InstallationSignInHeaders.Nonce],
            headers[InstallationSignInHeaders.Installation], headers[InstallationSignInHeaders.Signature]));
        Assert.Contains("response: 401", Printed);
    }

    [Fact]
    public async Task The_bridge_answers_the_phase_and_the_app_info_on_their_ids()
    {
        (_, string url) = await StartServerAsync();
        var head = await StartHeadAsync(url);
        // Waiting for Ready first means the phase answer is known in advance.
        await WaitForPhaseAsync(head, EAppPhase.Ready);

        await head.RunAsync("""post {"id":1,"channel":"appPhase"}""");
        await head.RunAsync("""post {"id":2,"channel":"app"}""");

        var telemetry = head.App.Services.GetRequiredService<AppTelemetry>();
        Assert.Contains("""page <- {"id":1,"payload":{"phase":"ready"},"type":"response"}""", Printed);
        // The app channel answers with version, session id, installation id and UI culture, in
        // that order.
        Assert.Contains($$"""page <- {"id":2,"payload":{"version":"1.0.0","sessionId":"{{telemetry.SessionId}}","installationId":"{{new AppInstallation().Id}}","culture":"{{Thread.CurrentThread.CurrentUICulture.Name}}"},"type":"response"}""", Printed);
    }

    [Fact]
    public async Task A_newer_version_is_offered_downloaded_or_declined()
    {
        (_, string url) = await StartServerAsync(latestVersion: "9.0.0");
        var head = await StartHeadAsync(url);
        // A reported latest version of 9.0.0 is newer than the app's 1.0.0, so the start settles
        // in UpdateAvailable.
        await WaitForPhaseAsync(head, EAppPhase.UpdateAvailable);

        // The start's own check has ended, so what follows answers the retry alone.
        await head.RunAsync("""post {"id":1,"command":"retry"}""");
        await WaitForPhaseAsync(head, EAppPhase.UpdateAvailable);
        // downloadUpdate opens the version's download file in the browser.
        // continueWithCurrentVersion then moves on, so the last pushed phase is ready, after the
        // retry had pushed loading.
        await head.RunAsync("""post {"id":2,"command":"downloadUpdate"}""");
        await WaitForAsync($"browser: {url}download/augmented-9.0.0.msix");
        await head.RunAsync("""post {"id":3,"command":"continueWithCurrentVersion"}""");

        Assert.Contains("""page <- {"channel":"appPhase","payload":{"phase":"loading"},"type":"push"}""", Printed);
        Assert.Equal("""page <- {"channel":"appPhase","payload":{"phase":"ready"},"type":"push"}""", LastLine("page <- {\"channel\""));
    }

    [Fact]
    public async Task The_window_geometry_is_kept_for_each_display()
    {
        (_, string url) = await StartServerAsync();
        // Each display keeps its own geometry. The 1920-wide display stores 1200 by 1050 at x 192
        // (1920 / 10), and the 3840-wide one stores 800 by 600 at x 384. A later start on the
        // default 1920 display restores the first entry.
        foreach ((int width, int height, double density, string size) in new[] { (1920, 1080, 1.0, "1200 1050"), (3840, 2160, 2.0, "800 600") })
        {
            var head = await StartHeadAsync(url, width, height, density);
            await head.RunAsync($"size {size}");
            await head.RunAsync($"move {width / 10} 30");
            await head.RunAsync("close");
        }

        await StartHeadAsync(url);

        Assert.Equal("window: 1200 x 1050 at 192, 30", LastLine("window:"));
        // The preferences file holds one entry for each of the two displays.
        Assert.Equal(2, JsonDocument.Parse(File.ReadAllText(AppPaths.WindowPreferencesFile)).RootElement.GetProperty("monitors").GetArrayLength());
    }

    [Fact]
    public async Task An_exception_nothing_caught_is_reported_with_session_and_installation()
    {
        (var server, string url) = await StartServerAsync();
        // Telemetry is sent to the test server's address, with the live metric stream and the
        // instance metadata module turned off.
        WriteSettings(url, new
        {
            ConnectionString = $"InstrumentationKey=00000000-0000-0000-0000-000000000001;IngestionEndpoint={url};LiveEndpoint={url}",
            EnableQuickPulseMetricStream = false,
            EnableAzureInstanceMetadataTelemetryModule = false,
        });
        // Left running: its crash handlers outlive this test.
        var telemetry = MauiProgram.CreateMauiApp().Services.GetRequiredService<AppTelemetry>();
        // The server collects what it receives, so the report can be looked for there.
        var received = server.Services.GetRequiredService<ReceivedTelemetry>();

        // Nothing awaits the faulted task, so the runtime reports its exception as unobserved only
        // once the task is collected. The loop forces collections and finalizers until the report
        // arrives or 100 tries pass.
        AbandonFaultedTask();
        for (int attempt = 0; attempt < 100 && !received.Items.Any(item => item.Contains("nothing caught this")); attempt++)
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            await Task.Delay(50);
        }

        // Exactly one report must arrive, tagged with the app's session id and installation id.
        string report = Assert.Single(received.Items, item => item.Contains("nothing caught this"));
        Assert.Contains($"\"ai.session.id\":\"{telemetry.SessionId}\"", report);
        Assert.Contains($"\"InstallationId\":\"{telemetry.InstallationId}\"", report);
    }

    /// <summary>
    /// Made in a separate, non-inlined method so that the test's own frame holds no reference to
    /// the task while collections run.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private static void AbandonFaultedTask() =>
        _ = Task.Run(() => throw new InvalidOperationException("nothing caught this"));
}
