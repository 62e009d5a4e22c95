namespace Augmented.App.Hosting;

/// <summary>
/// Where the app keeps its files: a folder of its own under the user's local
/// application data.
/// </summary>
public static class AppPaths
{
    private const string AppFolderName = "Augmented";

    // Read from Environment rather than MAUI's FileSystem, which has no
    // implementation off the platforms.
    public static string DataFolder => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.DoNotVerify),
        AppFolderName);

    public static string LogsFolder => Path.Combine(DataFolder, "logs");

    public static string WebViewFolder => Path.Combine(DataFolder, "WebView2");

    public static string WindowPreferencesFile => Path.Combine(DataFolder, "window-preferences.json");
}
