// Stand-in for what the platform (Windows) and the OS do to start and show the app, which nothing
// does on plain net10.0: a UI thread, the display, the browser, the app's window and the handlers
// of the page's views. It plays the page and the user too, one command at a time.
using System.Globalization;
using System.Reflection;
using Augmented.App;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Handlers;
using Microsoft.Web.WebView2.Core;

namespace HeadlessHost;

public sealed class Head : IDisposable
{
    private readonly TextWriter _output;
    private readonly UiThread _ui = new();
    private Window _window = null!;
    private MainPage _page = null!;
    private CoreWebView2 _browser = null!;

    private Head(TextWriter output) => _output = output;

    public MauiApp App { get; private set; } = null!;

    public bool IsClosed { get; private set; }

    /// <summary>Starts the app on a display of the given size and density, and waits for its first page load.</summary>
    public static async Task<Head> StartAsync(TextWriter output, int width, int height, double density)
    {
        var head = new Head(output);
        DispatcherProvider.SetCurrent(head._ui);
        SetPlatformService(typeof(DeviceDisplay), "SetCurrent", new Display(width, height, density));
        SetPlatformService(typeof(Launcher), "SetDefault", new Browser(output));

        await head._ui.InvokeAsync(head.Open);
        await head._ui.InvokeAsync(() => head._browser.Navigation);
        head.PrintWindow();
        await head.PrintScreenAsync();
        return head;
    }

    /// <summary>Runs one command, then prints what the screen shows.</summary>
    public async Task RunAsync(string line)
    {
        string[] words = line.Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : "";
        switch (words[0])
        {
            case "post":
                await _ui.InvokeAsync(() => _browser.PostWebMessageFromPage(argument));
                break;
            case "link":
                await _ui.InvokeAsync(() =>
                {
                    _browser.Navigate(argument);
                    return _browser.Navigation;
                });
                break;
            case "popup":
                await _ui.InvokeAsync(() => _browser.OpenPopup(argument));
                break;
            case "send":
                using (HttpResponseMessage response = await _ui.InvokeAsync(() => _browser.SendAsync(argument, HttpMethod.Post.Method)))
                    _output.WriteLine($"response: {(int)response.StatusCode} {await response.Content.ReadAsStringAsync()}");
                break;
            case "retry":
                await _ui.InvokeAsync(() =>
                {
                    ((IButtonController)_page.FindByName<Button>("RetryButton")).SendClicked();
                    return _browser.Navigation;
                });
                break;
            case "size":
                (double width, double height) = Pair(argument);
                await _ui.InvokeAsync(() => (_window.Width, _window.Height) = (width, height));
                PrintWindow();
                break;
            case "move":
                (double x, double y) = Pair(argument);
                await _ui.InvokeAsync(() => (_window.X, _window.Y) = (x, y));
                PrintWindow();
                break;
            case "close":
                await _ui.InvokeAsync(() => ((IWindow)_window).Destroying());
                IsClosed = true;
                _output.WriteLine("closed");
                return;
            default:
                _output.WriteLine($"unknown command: {words[0]}");
                return;
        }
        await PrintScreenAsync();
    }

    public void Dispose()
    {
        App?.Dispose();
        _ui.Dispose();
    }

    // What a platform does as the app starts: build it, make its window, give the page's views
    // their platform views, and show the page, which raises Loaded.
    private void Open()
    {
        App = MauiProgram.CreateMauiApp();
        var context = new MauiContext(App.Services);
        var application = App.Services.GetRequiredService<IApplication>();
        _window = (Window)application.CreateWindow(new ActivationState(context));
        _page = (MainPage)_window.Page!;

        _window.Page = null;
        var webView = _page.FindByName<WebView>("WebView");
        var webViewHandler = new WebViewPlatformHandler();
        webViewHandler.SetMauiContext(context);
        webView.Handler = webViewHandler;
        var progressHandler = new ProgressBarPlatformHandler();
        progressHandler.SetMauiContext(context);
        _page.FindByName<ProgressBar>("LoadingProgress").Handler = progressHandler;
        _window.Page = _page;

        _browser = webViewHandler.Browser.CoreWebView2;
        _browser.WebMessagePosted += frame => _output.WriteLine($"page <- {frame}");
    }

    private void PrintWindow() =>
        _output.WriteLine(string.Create(CultureInfo.InvariantCulture,
            $"window: {_window.Width} x {_window.Height} at {_window.X}, {_window.Y}"));

    private async Task PrintScreenAsync()
    {
        // Whatever the last step queued on the UI thread runs first.
        string screen = await _ui.InvokeAsync(() =>
        {
            if (_page.FindByName<Grid>("OfflineOverlay").IsVisible)
            {
                return $"offline: {_page.FindByName<Label>("OfflineTitle").Text} | {_page.FindByName<Label>("OfflineBody").Text} | [{_page.FindByName<Button>("RetryButton").Text}]";
            }
            if (_page.FindByName<Grid>("LoadingOverlay").IsVisible)
            {
                return string.Create(CultureInfo.InvariantCulture, $"loading: {_page.FindByName<ProgressBar>("LoadingProgress").Progress:0.00}");
            }
            return $"page: {_browser.Source}";
        });
        _output.WriteLine($"screen: {screen}");
    }

    private static (double, double) Pair(string argument)
    {
        string[] values = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return (double.Parse(values[0], CultureInfo.InvariantCulture), double.Parse(values[1], CultureInfo.InvariantCulture));
    }

    // MAUI's setters for the OS's services are internal; a platform's own build sets them.
    private static void SetPlatformService(Type type, string setter, object service) =>
        type.GetMethod(setter, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, [service]);

    private sealed class WebViewPlatformHandler : WebViewHandler
    {
        public Microsoft.UI.Xaml.Controls.WebView2 Browser { get; } = new();

        protected override object CreatePlatformView() => Browser;
    }

    private sealed class ProgressBarPlatformHandler : ProgressBarHandler
    {
        protected override object CreatePlatformView() => new();
    }

    /// <summary>The OS's display: its size in pixels and its density.</summary>
    private sealed class Display(int width, int height, double density) : IDeviceDisplay
    {
        public bool KeepScreenOn { get; set; }

        public DisplayInfo MainDisplayInfo { get; } =
            new(width, height, density, DisplayOrientation.Landscape, DisplayRotation.Rotation0);

        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged { add { } remove { } }
    }

    /// <summary>The OS's browser: it prints each address it is asked to open.</summary>
    private sealed class Browser(TextWriter output) : ILauncher
    {
        public Task<bool> CanOpenAsync(Uri uri) => Task.FromResult(true);

        public Task<bool> OpenAsync(Uri uri)
        {
            output.WriteLine($"browser: {uri.OriginalString}");
            return Task.FromResult(true);
        }

        public Task<bool> OpenAsync(OpenFileRequest request) => Task.FromResult(false);

        public Task<bool> TryOpenAsync(Uri uri) => OpenAsync(uri);
    }
}
