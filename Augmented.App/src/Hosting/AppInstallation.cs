namespace Augmented.App.Hosting;

/// <summary>
/// This installation of the app: its identifier is made on the first run and
/// kept in the data folder, so every later run reads the same one.
/// </summary>
public sealed class AppInstallation
{
    private const string FileName = "installation-id";

    public AppInstallation()
    {
        string path = Path.Combine(AppPaths.DataFolder, FileName);
        if (File.Exists(path))
        {
            Id = File.ReadAllText(path).Trim();
            return;
        }

        Id = Guid.NewGuid().ToString("N");
        Directory.CreateDirectory(AppPaths.DataFolder);
        File.WriteAllText(path, Id);
    }

    public string Id { get; }
}
