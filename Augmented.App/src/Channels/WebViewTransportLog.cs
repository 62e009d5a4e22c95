using Microsoft.Extensions.Logging;

namespace Augmented.App.Channels;

internal static partial class WebViewTransportLog
{
    /// <summary>
    /// Failed to receive a bridge frame from the web app.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Failed to receive a bridge frame from the web app")]
    public static partial void ReceiveFailed(ILogger logger, Exception ex);

    /// <summary>
    /// Failed to send a bridge frame to the web app.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Failed to send a bridge frame to the web app")]
    public static partial void SendFailed(ILogger logger, Exception ex);

    /// <summary>
    /// Ignored a bridge frame from {Source}, which is not the app's page.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Ignored a bridge frame from {Source}, which is not the app's page")]
    public static partial void ForeignFrame(ILogger logger, string source);
}
