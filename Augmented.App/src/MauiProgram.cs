using Augmented.API;
using Augmented.App.Channels;
using Augmented.App.Hosting;
using Augmented.App.Telemetry;
using Augmented.App.Update;
using Karambolo.Extensions.Logging.File;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.WorkerService;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Augmented.App;

/// <summary>
/// Builds the app.
/// </summary>
public static class MauiProgram
{
    private const string LogFilePrefix = "app";

    public static MauiApp CreateMauiApp()
    {
        // On Windows, WebView2 keeps its user data in a folder of the app's
        // own instead of its default location.
        if (OperatingSystem.IsWindows())
        {
            // WebView2 reads this variable when its environment is created, so it has to be set
            // before any web view exists, which is why it comes first here.
            Environment.SetEnvironmentVariable(
                "WEBVIEW2_USER_DATA_FOLDER",
                Directory.CreateDirectory(AppPaths.WebViewFolder).FullName);
        }

        var builder = MauiApp.CreateBuilder();
        builder
            .UseMauiApp<App>()
            .ConfigureFonts(fonts =>
            {
                fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
                fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
            });

        AppSettings.Configure(builder.Configuration);

        // The log is also written to a file of its own.
        ConfigureLogging(builder.Logging, LogFilePrefix);

        // Where the app's remote services listen, configured under the key
        // App:WebUrl.
        builder.Services.AddSingleton(ReadAppOrigin(builder.Configuration));

        ConfigureUpdateCheck(builder.Services, builder.Configuration);

        // The server's end of the bridge over the web view (see ChannelServer).
        builder.Services.AddSingleton<ChannelServer>();

        // Prepares what the app needs to start (see AppBootstrap).
        builder.Services.AddSingleton<AppBootstrap>();

        // The host end of the bridge's commands (see HostCommands).
        builder.Services.AddSingleton<HostCommands>();

        // The transport of the bridge's communications: over the web view
        // (see WebViewTransport).
        builder.Services.AddSingleton<WebViewTransport>();
        // Both registrations resolve to the same WebViewTransport instance, so whatever asks for
        // ITransport shares the one the bridge uses.
        builder.Services.AddSingleton<ITransport>(sp => sp.GetRequiredService<WebViewTransport>());

        // The app's window preferences (see WindowPreferencesStore).
        builder.Services.AddSingleton<WindowPreferencesStore>();

        // See AppInstallation.
        builder.Services.AddSingleton<AppInstallation>();

        // The main page, and a factory that makes a new one.
        builder.Services.AddTransient<MainPage>();
        // Each call of the factory resolves a new MainPage, since the page is transient while the
        // factory itself is a singleton.
        builder.Services.AddSingleton<Func<MainPage>>(sp => sp.GetRequiredService<MainPage>);

        ConfigureTelemetry(builder.Services, builder.Configuration);

        var app = builder.Build();

        // The service provider only exists after Build, so the crash handlers are attached at this
        // point; exceptions raised before it are not reported.
        ConfigureUnhandledExceptionTelemetry(app.Services);

        return app;
    }

    /// <summary>Reads the origin of the app's remote services from configuration.</summary>
    private static AppOrigin ReadAppOrigin(IConfiguration configuration)
    {
        // A missing, relative or malformed value fails startup here, before the app is built,
        // rather than when the page is first loaded.
        if (!Uri.TryCreate(configuration[AppShellSettings.WebUrl], UriKind.Absolute, out var webUrl))
        {
            throw new InvalidOperationException("App:WebUrl is not set to the URL of the app's page.");
        }

        return new AppOrigin(webUrl);
    }

    /// <summary>
    /// Registers the update check. Its options are read from the
    /// "Resources" section, except on Android, where the defaults are used.
    /// </summary>
    private static void ConfigureUpdateCheck(
        IServiceCollection services, IConfiguration configuration)
    {
        // An absent "Resources" section binds to null, so the defaults stand in for it.
        var options = OperatingSystem.IsAndroid()
            ? new UpdateOptions()
            : configuration.GetSection("Resources").Get<UpdateOptions>() ?? new UpdateOptions();
        services.AddSingleton(options);

        services.AddSingleton<AppVersionDownloader>();
    }

    /// <summary>
    /// Logs to a file in the app's logs folder.
    /// </summary>
    private static void ConfigureLogging(ILoggingBuilder logging, string filePrefix)
    {
        // CreateDirectory does nothing if the folder already exists, and FullName gives the file
        // logger an absolute root.
        var logsFolder = Directory.CreateDirectory(AppPaths.LogsFolder).FullName;

        logging.AddFile(options =>
        {
            options.RootPath = logsFolder;
            options.Files =
            [
                new LogFileOptions
                {
                    // One file per run, named by the time it started.
                    Path = $"{filePrefix}-{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log"
                }
            ];
        });
    }

    /// <summary>
    /// Sends the app's telemetry to Application Insights when a connection
    /// string is configured.
    /// </summary>
    private static void ConfigureTelemetry(
        IServiceCollection services, IConfiguration configuration)
    {
        // Without a connection string no TelemetryClient is registered, and nothing is sent.
        if (!string.IsNullOrWhiteSpace(configuration["ApplicationInsights:ConnectionString"]))
        {
            services.AddApplicationInsightsTelemetryWorkerService(configuration);
        }

        // The telemetry client is optional: it is only there when configured.
        services.AddSingleton(sp => new AppTelemetry(
            sp.GetService<TelemetryClient>(),
            sp.GetRequiredService<AppInstallation>()));

        services.AddSingleton<UsageTelemetry>();
    }

    /// <summary>
    /// Reports exceptions that nothing in the app caught.
    /// </summary>
    private static void ConfigureUnhandledExceptionTelemetry(IServiceProvider services)
    {
        var telemetry = services.GetRequiredService<AppTelemetry>();

        // Only Exception objects are reported; anything else thrown through this event is ignored.
        // The handler reports the crash but does not stop the process from ending.
        AppDomain.CurrentDomain.UnhandledException += (_, e) =>
        {
            if (e.ExceptionObject is Exception exception)
            {
                telemetry.TrackException(exception);
            }
        };

        TaskScheduler.UnobservedTaskException += (_, e) =>
        {
            telemetry.TrackException(e.Exception);
            // Marking the exception observed keeps the runtime from escalating it once it has been
            // reported.
            e.SetObserved();
        };
    }
}

internal static partial class MainPageLog
{
    [LoggerMessage(Level = LogLevel.Error, Message = "The web view could not start")]
    public static partial void WebViewFailed(ILogger logger, Exception ex);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The app's page could not be loaded: {Status}")]
    public static partial void PageUnreachable(ILogger logger, string status);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Could not open {Site} in the default browser")]
    public static partial void OpenInBrowserFailed(ILogger logger, Exception ex, string site);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The sign-in request could not be sent to the server")]
    public static partial void SignInRelayFailed(ILogger logger, Exception ex);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The sign-in went unsigned: the server gave no challenge")]
    public static partial void SignInChallengeRefused(ILogger logger);

    [LoggerMessage(Level = LogLevel.Warning, Message = "The sign-in's headers could not be made")]
    public static partial void SignInHeadersFailed(ILogger logger, Exception ex);
}
