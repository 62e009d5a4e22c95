/*
 * Hosts the app's web page in a Windows WebView2 and switches between a loading overlay, the page
 * and an offline overlay. When the WebView's Loaded event fires, the code initializes CoreWebView2
 * and, the first time only, wires request, navigation and popup handlers, attaches the transport,
 * starts the channels server and navigates to the origin's page URL. Navigations leaving the
 * origin, and all popups, are cancelled and handed to the system launcher if they are http, https
 * or mailto. Sign-in requests get extra headers under a deferral. TearDown, called when the page
 * disappears on Windows, stops and detaches everything at most once.
 */
using Augmented.App.Auth;
using Augmented.App.Channels;
using Augmented.App.Hosting;
using Augmented.API;
using Microsoft.Extensions.Logging;
using WebView2 = Microsoft.UI.Xaml.Controls.WebView2;
using CoreWebView2 = Microsoft.Web.WebView2.Core.CoreWebView2;
using CoreWebView2Deferral = Microsoft.Web.WebView2.Core.CoreWebView2Deferral;
using CoreWebView2NavigationCompletedEventArgs = Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs;
using CoreWebView2NavigationStartingEventArgs = Microsoft.Web.WebView2.Core.CoreWebView2NavigationStartingEventArgs;
using CoreWebView2NewWindowRequestedEventArgs = Microsoft.Web.WebView2.Core.CoreWebView2NewWindowRequestedEventArgs;
using CoreWebView2WebResourceRequestedEventArgs = Microsoft.Web.WebView2.Core.CoreWebView2WebResourceRequestedEventArgs;

namespace Augmented.App;

// The page is one full-screen WebView with an overlay shown while the page loads and when it is unreachable.
public partial class MainPage : ContentPage
{
    // Visible feedback advances through these stages while WebView2 loads the page.
    private const double StartedProgress = 0.15;
    /// <summary>
    /// The stages must rise in this order, and each animates over 300 ms. Nothing animates to 1,
    /// because a successful NavigationCompleted hides the overlay instead.
    /// </summary>
    private const double ContentLoadingProgress = 0.65;
    private const double DomLoadedProgress = 0.8;
    private const uint ProgressAnimationMilliseconds = 300;

    private readonly WebViewTransport _transport;
    private readonly ChannelServer _channels;
    private readonly AppOrigin _origin;
    private readonly AppInstallation _installation;
    private readonly ILogger<MainPage> _logger;
    /// <summary>
    /// Makes TearDown idempotent, so repeated OnDisappearing calls do not stop or detach twice.
    /// </summary>
    private bool _tornDown;
    /// <summary>
    /// Null until Configure runs, so LoadUrl does nothing before then. Once set, it stops a later
    /// Loaded event from configuring again.
    /// </summary>
    private CoreWebView2? _coreWebView;
    /// <summary>
    /// Also null until Configure, so sign-in requests seen before then get no headers.
    /// </summary>
    private InstallationSignIn? _installationSignIn;

    public MainPage(WebViewTransport transport, ChannelServer channels, AppOrigin origin,
        AppInstallation installation, ILogger<MainPage> logger)
    {
        _transport = transport;
        _channels = channels;
        _origin = origin;
        _installation = installation;
        _logger = logger;

        InitializeComponent();

        SemanticProperties.SetDescription(LoadingProgress, Augmented.App.Resources.Strings.AppStrings.LoadingText);
        OfflineTitle.Text = Augmented.App.Resources.Strings.AppStrings.OfflineTitle;
        OfflineBody.Text = Augmented.App.Resources.Strings.AppStrings.OfflineBody;
        RetryButton.Text = Augmented.App.Resources.Strings.AppStrings.OfflineRetry;

        // Only subscribes to Loaded here, because the native WebView2 comes from the handler's
        // PlatformView, which the Loaded handler reads.
        AttachWebView();
    }

    // Stops the channels server, detaches the transport and disconnects the WebView's handlers, once.
    public void TearDown()
    {
        if (_tornDown)
            return;

        _tornDown = true;
        _channels.Stop();
        _transport.Detach();
        WebView.DisconnectHandlers();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // On other platforms, disappearing leaves the server and transport running.
        if (OperatingSystem.IsWindows())
            TearDown();
    }

    private void AttachWebView()
    {
        WebView.Loaded += OnWebViewLoaded;
    }

    private void LoadUrl(string url)
    {
        _coreWebView?.Navigate(url);
    }

    private void OnWebViewFailed(Exception ex)
    {
        MainPageLog.WebViewFailed(_logger, ex);
        LoadingOverlay.IsVisible = false;
        OfflineOverlay.IsVisible = true;
    }

    private void ShowLoadingProgress(double progress)
    {
        // Progress events arriving after success or failure has hidden the overlay, such as a late
        // DOMContentLoaded, are ignored.
        if (!LoadingOverlay.IsVisible)
            return;

        LoadingProgress.ProgressTo(progress, ProgressAnimationMilliseconds, Easing.CubicOut);
    }

    private void Navigate()
    {
        // A retry resets the bar to 0 before animating to 0.15, instead of continuing from an
        // earlier value such as 0.8.
        LoadingProgress.CancelAnimations();
        LoadingProgress.Progress = 0;
        LoadingOverlay.IsVisible = true;
        OfflineOverlay.IsVisible = false;
        ShowLoadingProgress(StartedProgress);
        LoadUrl(_origin.PageUrl.AbsoluteUri);
    }

    /// <summary>
    /// OnNavigationStarting uses this to decide whether the WebView keeps a navigation or gives it
    /// to the OS browser.
    /// </summary>
    private bool IsNavigationAllowed(string url) => _origin.Contains(url);

    private void OnNavigationCompleted(bool isSuccess, bool isCancelled, string status)
    {
        // On success reveal whatever rendered. A cancelled navigation (e.g. a link handed to the OS browser)
        // is not a page failure.
        if (isSuccess)
        {
            LoadingOverlay.IsVisible = false;
            return;
        }

        if (isCancelled)
            return;

        MainPageLog.PageUnreachable(_logger, status);
        LoadingOverlay.IsVisible = false;
        OfflineOverlay.IsVisible = true;
    }

    private void OnRetryClicked(object? sender, EventArgs e) => Navigate();

    private async void OpenInBrowser(string url)
    {
        // Only absolute http, https and mailto URIs reach the launcher. Relative URLs and any
        // other scheme are dropped without logging.
        if (!Uri.TryCreate(url, UriKind.Absolute, out var uri) ||
            (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeMailto))
            return;
        try
        {
            await Launcher.Default.OpenAsync(uri);
        }
        catch (Exception ex)
        {
            // Logs only scheme, host and port, which keeps the path and query out of the log.
            MainPageLog.OpenInBrowserFailed(_logger, ex, uri.GetLeftPart(UriPartial.Authority));
        }
    }

    private async void OnWebViewLoaded(object? sender, EventArgs e)
    {
        try
        {
            var platformView = WebView.Handler?.PlatformView;
            if (platformView is not WebView2 windowsWebView)
                return;

            // Set the initial background before WebView2 initializes.
            windowsWebView.DefaultBackgroundColor = Microsoft.UI.ColorHelper.FromArgb(255, 10, 10, 11);
            try
            {
                // Any exception from here shows the offline overlay and stops startup, so
                // Configure and Navigate never run.
                await windowsWebView.EnsureCoreWebView2Async();
            }
            catch (Exception ex)
            {
                // A CoreWebView2 startup failure shows the offline overlay.
                OnWebViewFailed(ex);
                return;
            }

            // If Loaded fires again after configuration, this return keeps handlers from being
            // subscribed twice and the server from starting again.
            if (_coreWebView != null)
                return;

            Configure(windowsWebView.CoreWebView2);
            Navigate();
        }
        catch (Exception ex)
        {
            // This is a fire-and-forget event handler, so never let startup failures escape into WinUI's dispatcher.
            OnWebViewFailed(ex);
        }
    }

    private void Configure(CoreWebView2 webView)
    {
        _coreWebView = webView;
        _installationSignIn = new InstallationSignIn(_origin, _installation, _logger);

        // Disable WebView2's default context menus.
        webView.Settings.AreDefaultContextMenusEnabled = false;
        // The filter makes WebView2 raise WebResourceRequested only for sign-in URLs, in every
        // resource context. OnWebResourceRequested then also checks the method.
        webView.AddWebResourceRequestedFilter(_origin.SignInRequestFilter,
            Microsoft.Web.WebView2.Core.CoreWebView2WebResourceContext.All);
        webView.WebResourceRequested += OnWebResourceRequested;
        webView.NavigationStarting += OnNavigationStarting;
        webView.NewWindowRequested += OnNewWindowRequested;
        webView.NavigationCompleted += OnCoreNavigationCompleted;
        webView.ContentLoading += (_, _) => ShowLoadingProgress(ContentLoadingProgress);
        webView.DOMContentLoaded += (_, _) => ShowLoadingProgress(DomLoadedProgress);

        // Connect the transport and start the channels server synchronously, before the first navigation.
        _transport.Attach(webView, Dispatcher);
        _channels.Start();
    }

    private void OnWebResourceRequested(CoreWebView2 sender, CoreWebView2WebResourceRequestedEventArgs args)
    {
        // URL and method together decide, so a request that matches the filter but uses another
        // method passes unchanged.
        if (!_origin.IsSignInRequest(args.Request.Uri, args.Request.Method))
            return;
        if (_installationSignIn is { } installationSignIn)
            AddSignInHeaders(installationSignIn, args);
    }

    private async void AddSignInHeaders(
        InstallationSignIn installationSignIn,
        CoreWebView2WebResourceRequestedEventArgs args)
    {
        // The deferral holds the request while the headers are fetched asynchronously. Completing
        // it in finally lets the request go on even when HeadersAsync throws, in that case without
        // the headers.
        CoreWebView2Deferral deferral = args.GetDeferral();
        try
        {
            // SetHeader replaces any header the page already set with the same name.
            foreach ((string name, string value) in await installationSignIn.HeadersAsync(CancellationToken.None))
                args.Request.Headers.SetHeader(name, value);
        }
        catch (Exception ex)
        {
            MainPageLog.SignInHeadersFailed(_logger, ex);
        }
        finally
        {
            deferral.Complete();
        }
    }

    private void OnNavigationStarting(CoreWebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // Keep the app's own origin navigable and hand every other top-level navigation to the OS browser.
        if (IsNavigationAllowed(args.Uri))
            return;
        // Cancelling keeps the WebView on the current page, and the URL opens externally instead.
        args.Cancel = true;
        OpenInBrowser(args.Uri);
    }

    private void OnNewWindowRequested(CoreWebView2 sender, CoreWebView2NewWindowRequestedEventArgs args)
    {
        // Every popup goes to the OS browser - target=_blank or window.open must not open a second WebView.
        args.Handled = true;
        // Setting Handled stops WebView2 from creating its own window for the popup.
        OpenInBrowser(args.Uri);
    }

    /// <summary>
    /// An OperationCanceled error counts as cancelled, so the overlays stay unchanged. Any other
    /// failure logs the status name and shows the offline overlay.
    /// </summary>
    private void OnCoreNavigationCompleted(CoreWebView2 sender, CoreWebView2NavigationCompletedEventArgs args) =>
        OnNavigationCompleted(
            args.IsSuccess,
            args.WebErrorStatus == Microsoft.Web.WebView2.Core.CoreWebView2WebErrorStatus.OperationCanceled,
            args.WebErrorStatus.ToString());
}
