// Stand-in for the Karambolo.Extensions.Logging.File package, which no registry here serves: the
// few members the app calls, writing each entry to its file for real.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Karambolo.Extensions.Logging.File;

public sealed class FileLoggerOptions
{
    /// <summary>The folder that the files' relative paths start from.</summary>
    public string RootPath { get; set; } = AppContext.BaseDirectory;

    public LogFileOptions[] Files { get; set; } = [];
}

public sealed class LogFileOptions
{
    public string Path { get; set; } = "default.log";
}

public static class FileLoggerExtensions
{
    /// <summary>Logs every entry to each file that <paramref name="configure"/> names.</summary>
    public static ILoggingBuilder AddFile(this ILoggingBuilder builder, Action<FileLoggerOptions> configure)
    {
        var options = new FileLoggerOptions();
        configure(options);
        builder.Services.AddSingleton<ILoggerProvider>(new FileLoggerProvider(options));
        return builder;
    }
}

internal sealed class FileLoggerProvider : ILoggerProvider
{
    private readonly Lock _gate = new();
    private readonly string[] _paths;

    public FileLoggerProvider(FileLoggerOptions options)
    {
        // Each file's path and folder are settled once, not on every entry.
        _paths = [.. options.Files.Select(file => Path.Combine(options.RootPath, file.Path))];
        foreach (string path in _paths)
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
    }

    public ILogger CreateLogger(string categoryName) => new FileLogger(this, categoryName);

    public void Dispose() { }

    internal void Write(string entry)
    {
        lock (_gate)
        {
            foreach (string path in _paths)
                System.IO.File.AppendAllText(path, entry);
        }
    }

    private sealed class FileLogger(FileLoggerProvider provider, string category) : ILogger
    {
        public IDisposable? BeginScope<TState>(TState state) where TState : notnull => null;

        public bool IsEnabled(LogLevel logLevel) => logLevel != LogLevel.None;

        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception? exception,
            Func<TState, Exception?, string> formatter)
        {
            if (!IsEnabled(logLevel))
                return;

            string entry = $"{DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz} [{logLevel}] {category}: {formatter(state, exception)}{Environment.NewLine}";
            if (exception is not null)
                entry += exception + Environment.NewLine;
            provider.Write(entry);
        }
    }
}
