using Augmented.API.Dto;
using Augmented.App.Channels;
using Augmented.App.Update;
using Microsoft.Extensions.Logging;

namespace Augmented.App;

/// <summary>
/// Prepares what the app needs to start: it checks for a newer version,
/// then offers it or lets the app go on.
/// </summary>
public sealed class AppBootstrap
{
    private readonly AppVersionDownloader _downloader;
    private readonly ILogger<AppBootstrap> _logger;

    public AppBootstrap(AppVersionDownloader _downloader, ILogger<AppBootstrap> _logger)
    {
        this._downloader = _downloader;
        this._logger = _logger;
    }

    /// <summary>
    /// Where the app stands in its start.
    /// </summary>
    public EAppPhase Phase { get; private set; } = EAppPhase.Loading;

    /// <summary>
    /// Raised with each new phase.
    /// </summary>
    public event Action<EAppPhase>? PhaseChanged;

    /// <summary>
    /// The newer version's download link, while one is offered.
    /// </summary>
    public string? UpdateDownloadUrl { get; private set; }

    /// <summary>
    /// Loads, as the app's window opens.
    /// </summary>
    public async Task StartAsync()
    {
        try
        {
            SetPhase(EAppPhase.Loading);

            string? downloadUrl = null;
            try
            {
                downloadUrl = await _downloader.NewerVersionUrlAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                // The app can run without knowing of an update.
                AppBootstrapLog.UpdateCheckFailed(_logger, ex);
            }

            UpdateDownloadUrl = downloadUrl;
            SetPhase(downloadUrl is null ? EAppPhase.Ready : EAppPhase.UpdateAvailable);
        }
        catch (Exception ex)
        {
            AppBootstrapLog.LoadFailed(_logger, ex);
            SetPhase(EAppPhase.LoadFailed);
        }
    }

    /// <summary>
    /// Loads again, after a failed start or to check for an update anew.
    /// </summary>
    public void Retry() => _ = StartAsync();

    /// <summary>
    /// Declines the offered update and lets the app go on.
    /// </summary>
    public void ContinueWithCurrentVersion() => SetPhase(EAppPhase.Ready);

    private void SetPhase(EAppPhase phase)
    {
        Phase = phase;
        PhaseChanged?.Invoke(phase);
    }
}
