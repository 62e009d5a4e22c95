using System.Net.Http.Json;

namespace Augmented.App.Update;

/// <summary>
/// Finds out whether a newer version of the app can be downloaded.
/// </summary>
public sealed class AppVersionDownloader
{
    // A bounded client, so a stalled check cannot hold the app in Loading.
    private static readonly HttpClient s_http = new() { Timeout = TimeSpan.FromSeconds(10) };

    private readonly UpdateOptions _options;

    public AppVersionDownloader(UpdateOptions _options)
    {
        this._options = _options;
    }

    /// <summary>
    /// The download link of the latest version when it is newer than
    /// <see cref="AppVersion.Current"/>; otherwise, or with no address configured, null.
    /// </summary>
    public async Task<string?> NewerVersionUrlAsync(CancellationToken cancellationToken)
    {
        if (string.IsNullOrWhiteSpace(_options.LatestVersionUrl))
            return null;

        var latest = await s_http.GetFromJsonAsync<LatestVersion>(_options.LatestVersionUrl, cancellationToken);
        return latest is not null && Version.Parse(latest.Version) > Version.Parse(AppVersion.Current)
            ? latest.DownloadUrl
            : null;
    }

    /// <summary>
    /// The latest-version document: <c>{"version": "1.2.0", "downloadUrl": "…"}</c>.
    /// </summary>
    private sealed record LatestVersion(string Version, string DownloadUrl);
}
