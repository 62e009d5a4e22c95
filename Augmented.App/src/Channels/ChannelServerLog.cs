using Microsoft.Extensions.Logging;

namespace Augmented.App.Channels;

internal static partial class ChannelServerLog
{
    /// <summary>
    /// Logs a frame that could not be answered.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Dropped a bridge frame with no request id to answer on: {Frame}")]
    public static partial void RequestUnreadable(ILogger logger, string frame);

    /// <summary>
    /// Failed to answer a request for {Channel}.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Failed to answer a request for {Channel}")]
    public static partial void RequestFailed(ILogger logger, Exception ex, string channel);

    /// <summary>
    /// Failed to push channel {Channel} to the web app.
    /// </summary>
    [LoggerMessage(Level = LogLevel.Warning, Message = "Failed to push channel {Channel} to the web app")]
    public static partial void PushFailed(ILogger logger, Exception ex, string channel);
}
