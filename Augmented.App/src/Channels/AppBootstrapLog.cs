/*
 * Source-generated log messages for startup. Failure of startup is logged as an error, while a
 * failed update check is logged as a warning and startup continues.
 */
using System;
using Augmented.App.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Augmented.App.Channels;

internal static partial class AppBootstrapLog
{
    [LoggerMessage(Level = LogLevel.Error, Message = "Startup failed")]
    public static partial void LoadFailed(ILogger logger, Exception ex);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Could not check for an application update; continuing without one")]
    public static partial void UpdateCheckFailed(ILogger logger, Exception ex);
}
