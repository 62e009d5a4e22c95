namespace Augmented.App;

/// <summary>
/// The app's version, as its assembly carries it.
/// </summary>
public static class AppVersion
{
    /// <summary>
    /// Major, minor and build, such as "1.2.0".
    /// </summary>
    public static string Current { get; } = typeof(AppVersion).Assembly.GetName().Version?.ToString(3) ?? "0.0.0";
}
