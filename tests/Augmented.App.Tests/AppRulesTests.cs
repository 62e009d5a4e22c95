/*
 * Exercises the rules under the app's jobs and their failure paths. These include required
 * configuration, bridge requests the app cannot answer, silence once the channel server stops, and
 * the transport's origin check. They also include a refused or unreachable sign-in challenge, how
 * the start picks its phase, and window geometry that is too small or unreadable. Some tests drive
 * a full head; others build AppBootstrap, InstallationSignIn or WebViewTransport directly with
 * null loggers to reach a single path.
 */
using Augmented.API;
using Augmented.API.Dto;
using Augmented.App.Auth;
using Augmented.App.Channels;
using Augmented.App.Hosting;
using Augmented.App.Telemetry;
using Augmented.App.Update;
using HeadlessHost;
using Microsoft.ApplicationInsights;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Web.WebView2.Core;

namespace Augmented.App.Tests;

/// <summary>The rules and error paths that the app's jobs rest on.</summary>
public class AppRulesTests : AppHarness
{
    [Fact]
    public void Without_a_page_address_the_app_does_not_build()
    {
        // Empty settings leave App:WebUrl unset, so building the app throws with exactly this
        // message.
        File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "appsettings.json"), "{}");

        Assert.Equal("App:WebUrl is not set to the URL of the app's page.",
            Assert.Throws<InvalidOperationException>(MauiProgram.CreateMauiApp).Message);
    }

    [Theory]
    [InlineData("""{"id":5,"channel":"lapTimes"}""", "Unknown channel 'lapTimes'.")]
    [InlineData("""{"id":5,"channel":"track"}""", "Channel 'track' is not the app's to answer: it is read from the server.")]
    [InlineData("""{"id":5,"command":"restart"}""", "Unknown command 'restart'.")]
    public async Task What_the_app_cannot_answer_gets_an_error_on_its_id(string frame, string error)
    {
        (_, string url) = await StartServerAsync();
        var head = await StartHeadAsync(url);

        await head.RunAsync($"post {frame}");

        // An unknown channel, a channel served by the server, and an unknown command each still
        // get a response on id 5, carrying an error.
        Assert.Contains($"page <- {Protocol.MakeResponse(5, error: error)}", Printed);
    }

    [Fact]
    public async Task Neither_an_unreadable_frame_nor_a_stopped_server_is_answered()
    {
        (_, string url) = await StartServerAsync();
        var head = await StartHeadAsync(url);
        await WaitForPhaseAsync(head, EAppPhase.Ready);
        // Only output printed after this point is checked.
        int before = Printed.Length;

        // Id 0 is not usable, so the frame is dropped. After Stop, neither the later request, the
        // phase change from ContinueWithCurrentVersion nor the move prints any frame to the page.
        await head.RunAsync("""post {"id":0,"channel":"app"}""");
        head.App.Services.GetRequiredService<ChannelServer>().Stop();
        await head.RunAsync("""post {"id":1,"channel":"app"}""");
        head.App.Services.GetRequiredService<AppBootstrap>().ContinueWithCurrentVersion();
        await head.RunAsync("move 0 0");

        Assert.DoesNotContain("page <-", Printed[before..]);
    }

    [Fact]
    public async Task The_transport_neither_hears_nor_talks_to_a_page_of_another_origin()
    {
        using var ui = new UiThread();
        var transport = new WebViewTransport(new AppOrigin(new Uri("http://127.0.0.1:5080/")), NullLogger<WebViewTransport>.Instance);
        var browser = new CoreWebView2();
        List<string> heard = [], posted = [];
        transport.Received += heard.Add;
        browser.WebMessagePosted += posted.Add;
        // The page in this browser is not on the transport's origin, so its message must not be
        // raised as Received, and Send must post nothing to it.
        transport.Attach(browser, ui);

        browser.PostWebMessageFromPage("""{"id":1,"channel":"app"}""");
        transport.Send("""{"id":1,"type":"response"}""");
        // An empty call on the UI thread completes only after work queued before it, so the lists
        // are checked once the transport could have acted.
        await ui.InvokeAsync(() => { });

        Assert.Empty(heard);
        Assert.Empty(posted);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public async Task A_refused_or_failing_challenge_gives_no_sign_in_headers(bool refused)
    {
        // Refused: a server with no challenge to give answers 404. Failing: nothing listens.
        string url = $"http://127.0.0.1:{FreePort()}";
        await using var bare = WebApplication.Create(["--urls", url]);
        // Without StartAsync the created app never listens, which gives the failing case.
        if (refused)
            await bare.StartAsync();
        var signIn = new InstallationSignIn(new AppOrigin(new Uri(url)), new AppInstallation(), NullLogger.Instance);

        // Either way HeadersAsync returns an empty set instead of throwing.
        Assert.Empty(await signIn.HeadersAsync(CancellationToken.None));
    }

    [Theory]
    [InlineData("9.0.0", EAppPhase.UpdateAvailable)]
    [InlineData("1.0.0", EAppPhase.Ready)]
    [InlineData(null, EAppPhase.Ready)]
    [InlineData("down", EAppPhase.Ready)]
    public async Task The_start_offers_only_a_newer_version(string? latest, EAppPhase phase)
    {
        // Null leaves no update address, and "down" points at a port nobody listens on. Any other
        // value starts a server reporting that latest version.
        string? address = latest switch
        {
            null => null,
            "down" => $"http://127.0.0.1:{FreePort()}/api/app/latest",
            _ => (await StartServerAsync(latest)).Url + "api/app/latest",
        };
        var bootstrap = new AppBootstrap(new AppVersionDownloader(new UpdateOptions { LatestVersionUrl = address }), NullLogger<AppBootstrap>.Instance);
        List<EAppPhase> phases = [];
        bootstrap.PhaseChanged += phases.Add;

        await bootstrap.StartAsync();

        // The phases go Loading, then the result. Only 9.0.0, newer than 1.0.0, gives
        // UpdateAvailable and a download URL. An equal version, no address or an unreachable one
        // all end in Ready.
        Assert.Equal([EAppPhase.Loading, phase], phases);
        Assert.Equal(phase == EAppPhase.UpdateAvailable, bootstrap.UpdateDownloadUrl is not null);
    }

    [Fact]
    public async Task A_start_that_fails_ends_in_LoadFailed()
    {
        var bootstrap = new AppBootstrap(new AppVersionDownloader(new UpdateOptions()), NullLogger<AppBootstrap>.Instance);
        List<EAppPhase> phases = [];
        // The handler throws when Ready is raised, so Ready is never added. The start catches the
        // failure and moves to LoadFailed, which is also its final phase.
        bootstrap.PhaseChanged += phase => phases.Add(phase == EAppPhase.Ready ? throw new InvalidOperationException() : phase);

        await bootstrap.StartAsync();

        Assert.Equal([EAppPhase.Loading, EAppPhase.LoadFailed], phases);
        Assert.Equal(EAppPhase.LoadFailed, bootstrap.Phase);
    }

    [Fact]
    public async Task A_window_under_the_minimum_size_is_not_saved()
    {
        (_, string url) = await StartServerAsync();
        var head = await StartHeadAsync(url, 1920, 1080, 2);
        // At density 2 on a 1920 by 1080 display, a width of 320 is under the minimum. Nothing is
        // written, and the next start uses the default 960 by 540.
        await head.RunAsync("size 320 600");
        await head.RunAsync("close");

        await StartHeadAsync(url, 1920, 1080, 2);

        Assert.False(File.Exists(AppPaths.WindowPreferencesFile));
        Assert.Equal("window: 960 x 540 at 0, 0", LastLine("window:"));
    }

    [Fact]
    public async Task A_corrupt_geometry_file_is_logged_and_the_display_default_restored()
    {
        (_, string url) = await StartServerAsync();
        Directory.CreateDirectory(AppPaths.DataFolder);
        // An unclosed array makes the file unreadable. The start logs this and falls back to the
        // display's full 1920 by 1080 at density 1.
        File.WriteAllText(AppPaths.WindowPreferencesFile, "{\"monitors\": [");

        await StartHeadAsync(url);

        Assert.Contains("window: 1920 x 1080 at 0, 0", Printed);
        Assert.Contains("Window preferences could not be read", File.ReadAllText(Directory.GetFiles(AppPaths.LogsFolder).Single()));
    }

    [Fact]
    public void The_installation_keeps_its_id_from_run_to_run() =>
        Assert.Equal(new AppInstallation().Id, new AppInstallation().Id);

    [Fact]
    public void Without_a_connection_string_nothing_is_sent_and_nothing_fails()
    {
        // With no ApplicationInsights section no TelemetryClient is registered, yet AppTelemetry
        // still accepts an exception without throwing.
        WriteSettings("http://127.0.0.1:5080/");
        IServiceProvider services = MauiProgram.CreateMauiApp().Services;

        Assert.Null(services.GetService<TelemetryClient>());
        services.GetRequiredService<AppTelemetry>().TrackException(new InvalidOperationException());
    }
}
