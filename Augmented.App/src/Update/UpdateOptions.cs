namespace Augmented.App.Update;

/// <summary>
/// The update check's settings, read from the "Resources" section.
/// </summary>
public sealed class UpdateOptions
{
    /// <summary>
    /// The address of the latest-version document. With none, no check is made.
    /// </summary>
    public string? LatestVersionUrl { get; set; }
}
