namespace Augmented.App.Hosting;

/// <summary>
/// Names the configuration keys for the WebView host.
/// </summary>
internal static class AppShellSettings
{
    /// <summary>
    /// The configuration key for the web app's address.
    /// </summary>
    public const string WebUrl = "App:WebUrl";
}
