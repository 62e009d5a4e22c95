namespace Augmented.App.Telemetry;

/// <summary>
/// The app's usage telemetry. It reports nothing yet.
/// </summary>
public sealed class UsageTelemetry;
