using Augmented.API;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

namespace Augmented.App;

/// <summary>
/// Turns each host command into the matching action on the bootstrap it was given.
/// </summary>
public sealed class HostCommands
{
    private AppBootstrap _bootstrap;
    private ILogger<HostCommands> _logger;

    public HostCommands(AppBootstrap _bootstrap, ILogger<HostCommands> _logger)
    {
        this._bootstrap = _bootstrap;
        this._logger = _logger;
    }

    /// <summary>
    /// Retry and ContinueWithCurrentVersion call the bootstrap directly, DownloadUpdate starts an
    /// asynchronous open without waiting, and any other value throws ArgumentOutOfRangeException.
    /// </summary>
    public void Execute(EHostCommand command)
    {
        switch (command)
        {
            case EHostCommand.Retry:
                _bootstrap.Retry();
                break;
            case EHostCommand.DownloadUpdate:
                // The task is discarded, so Execute returns before the link opens; failures are
                // caught and logged inside DownloadUpdateAsync instead of reaching the caller.
                _ = DownloadUpdateAsync();
                break;
            case EHostCommand.ContinueWithCurrentVersion:
                _bootstrap.ContinueWithCurrentVersion();
                break;
            default:
                throw new ArgumentOutOfRangeException(nameof(command));
        }
    }

    private async Task DownloadUpdateAsync()
    {
        var url = _bootstrap.UpdateDownloadUrl;
        // A null, empty or whitespace URL ends quietly, with nothing opened and nothing logged.
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        try
        {
            // The Uri is built inside the try, so a malformed URL is logged the same way as a
            // failed launch.
            await Launcher.Default.OpenAsync(new Uri(url));
        }
        catch (Exception ex)
        {
            HostCommandsLog.DownloadFailed(_logger, ex, url);
        }
    }
}

/// <summary>Source-generated logging for <see cref="HostCommands"/>.</summary>
internal static partial class HostCommandsLog
{
    /// <summary>
    /// Logs at warning level with the URL and the caught exception.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Could not open the update download link '{Url}'")]
    public static partial void DownloadFailed(ILogger logger, Exception ex, string url);
}
