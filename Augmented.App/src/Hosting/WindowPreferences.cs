using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Devices;

namespace Augmented.App.Hosting;

// The window size and position the application restores between sessions.
//
// Each monitor the window has been on is remembered separately.
public sealed record WindowPreferences
{
    // The monitors on which the window has been resized or positioned, keyed by
    // what the monitor is rather than where the cable happens to be.
    public IReadOnlyList<MonitorWindowPreferences> Monitors { get; init; } = [];
}

// One remembered window is only reused on the monitor it was arranged on.
public sealed record MonitorWindowPreferences(
    DisplayKey Display, double X, double Y, double Width, double Height);

// The monitor a window geometry is associated with.
//
// It is the monitor's resolution and density rather than its position on the
// desktop or its name.
//
// An identical spare panel is therefore indistinguishable here, which is what
// makes the state shared between interchangeable displays.
public sealed record DisplayKey(int Width, int Height, double Density)
{
    // Within whole pixels, and a hundredth of the density scale. Two panels of
    // the same model report the same numbers; this only absorbs the rounding
    // between readouts.
    public bool Matches(DisplayKey other) =>
        Width == other.Width &&
        Height == other.Height &&
        double.Abs(Density - other.Density) < 0.01;
}

// Persists the singleton app's window geometry between sessions.
//
// Nothing is written while the size is unlikely to be the result of a deliberate
// arrangement. A window carrying meaningless dimensions would place it off the
// visible area the next time it is restored.
public sealed class WindowPreferencesStore
{
    // The configured MinimumWidth and MinimumHeight, in physical pixels.
    public const double MinimumWidth = 650;
    /// <summary>
    /// Both minimums are in physical pixels and are divided by the display density before use, so
    /// at density 2 a window needs at least 325 by 500 units.
    /// </summary>
    public const double MinimumHeight = 1000;

    public const double ReachableWidth = 80;
    public const double ReachableHeight = 50;

    public WindowPreferencesStore(ILogger<WindowPreferencesStore> _logger)
    {
        logger = _logger;
    }

    public void Restore(Microsoft.Maui.Controls.Window window)
    {
        var display = CurrentDisplay();
        if (display is null)
        {
            return;
        }

        // The first matching entry wins; Save removes every matching entry before appending, so at
        // most one entry per display key is written.
        var saved = WindowPrefs().FirstOrDefault(entry => entry.Display.Matches(display));
        if (saved is null)
        {
            // This fallback is not persisted here; it only reaches disk once Save sees a usable
            // size.
            saved = MakeFromCurrent(display);
        }

        window.X = saved.X;
        window.Y = saved.Y;
        window.Width = saved.Width;
        window.Height = saved.Height;
        // Applied on every restore, including the fallback geometry, so the operator cannot shrink
        // the window below a size that Save would refuse to remember.
        window.MinimumWidth = MinimumWidth / display.Density;
        window.MinimumHeight = MinimumHeight / display.Density;
    }

    IReadOnlyList<MonitorWindowPreferences> WindowPrefs()
    {
        WindowPreferences? file = Load();
        if (file is null)
        {
            return [];
        }

        return file.Monitors ?? [];
    }

    // With nothing remembered for this monitor, the window fills it from the
    // origin.
    static MonitorWindowPreferences MakeFromCurrent(DisplayKey display)
    {
        int left = 0;
        int top = 0;
        // A 2560 by 1440 panel at density 2 gives a 1280 by 720 window.
        double width = display.Width / display.Density;
        double height = display.Height / display.Density;
        return new MonitorWindowPreferences(display, left, top, width, height);
    }

    public void Save(Microsoft.Maui.Controls.Window window)
    {
        var display = CurrentDisplay();
        if (display is null)
        {
            return;
        }

        // An unusable size leaves the file as it was, so the last good geometry for this monitor
        // is still restored.
        if (!IsUsableSize(window.Width, window.Height, display.Density))
        {
            return;
        }

        var saved = new MonitorWindowPreferences(
            display,
            Coordinate(window.X),
            Coordinate(window.Y),
            window.Width,
            window.Height
        );

        // Replacing rather than appending keeps one entry per display; entries for other monitors
        // survive untouched.
        var remaining = WindowPrefs().Where(existing => !existing.Display.Matches(display));
        Store(new WindowPreferences { Monitors = [.. remaining, saved] });
    }

    static bool IsUsableSize(double width, double height, double density)
    {
        double minimumWidth = MinimumWidth / density;
        double minimumHeight = MinimumHeight / density;
        // NaN or infinity fails here, so a window that was never sized is not saved.
        return double.IsFinite(width)
            && double.IsFinite(height)
            && width >= minimumWidth
            && height >= minimumHeight;
    }

    // An unplaced window reports NaN for a coordinate that was never set.
    static double Coordinate(double value)
    {
        if (!double.IsFinite(value))
        {
            return 0;
        }
        return value;
    }

    DisplayKey? CurrentDisplay()
    {
        try
        {
            var info = DeviceDisplay.Current.MainDisplayInfo;
            // Rounding before the cast turns a readout such as 1919.9996 into 1920, so the key
            // compares equal to earlier sessions.
            int width = (int)double.Round(info.Width);
            int height = (int)double.Round(info.Height);
            // A zero or negative size means no usable display, and the caller then leaves the
            // window untouched.
            if (width <= 0 || height <= 0)
            {
                return null;
            }

            // Rounding to two places keeps the stored density stable across readouts; a
            // non-positive density is treated as 1 so the divisions in this class never divide by
            // zero.
            double density = info.Density > 0 ? double.Round(info.Density, 2) : 1;
            return new DisplayKey(width, height, density);
        }
        catch (Exception error)
        {
            // Any failure reading the display is swallowed, so Restore and Save become no-ops
            // rather than throwing.
            WindowPreferencesStoreLog.DisplayUnavailable(logger, error);
            return null;
        }
    }

    WindowPreferences? Load()
    {
        try
        {
            if (!File.Exists(AppPaths.WindowPreferencesFile))
            {
                return null;
            }

            string json = File.ReadAllText(AppPaths.WindowPreferencesFile);
            WindowPreferences? saved = JsonSerializer.Deserialize<WindowPreferences>(json, s_options);
            if (saved is null)
            {
                return null;
            }

            // A saved geometry can predate the minimum raising, or have been
            // written while the window was unconstrained. Restoring a size the
            // layout will not render fills the window with unused space.
            MonitorWindowPreferences[] monitors = [.. saved.Monitors.Where(entry =>
                entry.Display is not null &&
                IsUsableSize(entry.Width, entry.Height, entry.Display.Density))];
            // The filtered list is only in memory; the file is rewritten on the next Save.
            return saved with { Monitors = monitors };
        }
        catch (Exception error)
        {
            // A corrupt or stale geometry file must not keep the app from
            // opening window. It is recreated from the next size the operator
            // arranges, since `Store` overwrites it wholesale.
            WindowPreferencesStoreLog.RestoreFailed(logger, error, AppPaths.WindowPreferencesFile);
            return null;
        }
    }

    void Store(WindowPreferences preferences)
    {
        try
        {
            // The data folder may not exist on first run; the call returns without error if it
            // already does.
            Directory.CreateDirectory(AppPaths.DataFolder);
            File.WriteAllText(AppPaths.WindowPreferencesFile, JsonSerializer.Serialize(preferences, s_options));
        }
        catch (Exception error)
        {
            // A failed write is logged and dropped, so the window still closes normally.
            WindowPreferencesStoreLog.SaveFailed(logger, error, AppPaths.WindowPreferencesFile);
        }
    }
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive reading, so the file layout
    /// depends on these options.
    /// </summary>
    static readonly JsonSerializerOptions s_options = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    readonly ILogger<WindowPreferencesStore> logger;
}

static partial class WindowPreferencesStoreLog
{
    [LoggerMessage(Level = LogLevel.Warning, Message = "Window preferences could not be read from {Path}")]
    public static partial void RestoreFailed(ILogger logger, Exception ex, string path);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Window preferences could not be written to {Path}")]
    public static partial void SaveFailed(ILogger logger, Exception ex, string path);

    [LoggerMessage(Level = LogLevel.Warning, Message = "Display bounds are unavailable, restoring the window size and position unchecked")]
    public static partial void DisplayUnavailable(ILogger logger, Exception ex);
}
