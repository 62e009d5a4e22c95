using Augmented.App.Hosting;
using Microsoft.ApplicationInsights;

namespace Augmented.App.Telemetry;

/// <summary>
/// What the app reports about itself, stamped with this run's session and this
/// installation. With no client configured, nothing is sent.
/// </summary>
public sealed class AppTelemetry
{
    private const string InstallationIdProperty = "InstallationId";

    private readonly TelemetryClient? _client;

    public AppTelemetry(TelemetryClient? _client, AppInstallation _installation)
    {
        this._client = _client;
        InstallationId = _installation.Id;
        if (_client is not null)
        {
            _client.Context.Session.Id = SessionId;
            _client.Context.GlobalProperties[InstallationIdProperty] = InstallationId;
        }
    }

    /// <summary>
    /// New on each run of the app.
    /// </summary>
    public string SessionId { get; } = Guid.NewGuid().ToString("N");

    /// <summary>
    /// This installation's identifier (see <see cref="AppInstallation"/>).
    /// </summary>
    public string InstallationId { get; }

    /// <summary>
    /// Sends <paramref name="exception"/> at once, so a crash is reported before the process ends.
    /// </summary>
    public void TrackException(Exception exception)
    {
        if (_client is null)
            return;

        _client.TrackException(exception);
        _client.FlushAsync(CancellationToken.None).GetAwaiter().GetResult();
    }
}
