using Augmented.API;
using Microsoft.Extensions.Logging;
using Microsoft.Maui.Dispatching;
using Microsoft.Web.WebView2.Core;

namespace Augmented.App.Channels;

/// <summary>
/// Carries bridge frames over a WebView's web-message channel.
/// Messages reach the web side as window.chrome.webview 'message' events.
/// </summary>
public sealed class WebViewTransport : ITransport
{
    private readonly AppOrigin _origin;
    private readonly ILogger<WebViewTransport> _logger;
    private CoreWebView2? _webView;
    private IDispatcher? _dispatcher;

    /// <summary>
    /// Creates a transport for the app's own page.
    /// </summary>
    public WebViewTransport(AppOrigin _origin, ILogger<WebViewTransport> _logger)
    {
        this._origin = _origin;
        this._logger = _logger;
    }


    /// <summary>
    /// True once a WebView has been attached, so bridge calls can be answered.
    /// </summary>
    public bool IsReady => _webView is not null;

    /// <summary>
    /// Raised with each frame received from the web side.
    /// </summary>
    public event Action<string>? Received;

    /// <summary>
    /// Routes frames over a platform WebView.
    /// </summary>
    public void Attach(CoreWebView2 webView, IDispatcher dispatcher)
    {
        // Detaching first removes the handler from any previous WebView, so frames from an old
        // view are not forwarded.
        Detach();
        _webView = webView;
        _dispatcher = dispatcher;
        _webView.WebMessageReceived += OnWebMessageReceived;
    }

    /// <summary>
    /// Stops routing frames and releases the WebView.
    /// </summary>
    public void Detach()
    {
        if (_webView is not null)
            _webView.WebMessageReceived -= OnWebMessageReceived;
        _webView = null;
        _dispatcher = null;
    }

    /// <summary>
    /// Sends a frame to the web side via window.chrome.webview.postMessage.
    /// A WebView attached to a page not from the app receives nothing.
    /// </summary>
    public void Send(string message)
    {
        // The dispatcher is copied once, so a Detach on another thread cannot null it between the
        // check and the Dispatch.
        IDispatcher? dispatcher = _dispatcher;
        if (message is null || dispatcher is null)
            return;

        dispatcher.Dispatch(() =>
        {
            try
            {
                // The WebView is read again on the UI thread because it may have been detached or
                // replaced since Send was called.
                CoreWebView2? webView = _webView;
                // The origin is checked at send time since the WebView may have navigated away
                // from the app's page.
                if (webView is not null && _origin.Contains(webView.Source))
                    webView.PostWebMessageAsString(message);
            }
            catch (Exception ex)
            {
                WebViewTransportLog.SendFailed(_logger, ex);
            }
        });
    }

    /// <summary>
    /// Forwards messages from the web side, dropping a page not from the app.
    /// </summary>
    private void OnWebMessageReceived(CoreWebView2 sender, CoreWebView2WebMessageReceivedEventArgs args)
    {
        // Frames from pages outside the app's origin are never raised to listeners.
        if (!_origin.Contains(args.Source))
        {
            WebViewTransportLog.ForeignFrame(_logger, args.Source);
            return;
        }

        try
        {
            // Exceptions from listeners are logged here so they do not propagate into the
            // WebView's event dispatch.
            Received?.Invoke(args.TryGetWebMessageAsString());
        }
        catch (Exception ex)
        {
            WebViewTransportLog.ReceiveFailed(_logger, ex);
        }
    }
}
