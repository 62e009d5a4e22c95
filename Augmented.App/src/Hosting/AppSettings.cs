using Microsoft.Extensions.Configuration;

namespace Augmented.App.Hosting;

/// <summary>
/// The app's settings, from the appsettings.json shipped beside it.
/// </summary>
public static class AppSettings
{
    private const string FileName = "appsettings.json";

    public static void Configure(IConfigurationBuilder configuration) =>
        configuration.AddJsonFile(Path.Combine(AppContext.BaseDirectory, FileName), optional: false);
}
