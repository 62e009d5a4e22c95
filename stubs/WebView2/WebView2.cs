// Stand-in for WinUI's WebView2 control and the WebView2 runtime behind it, which exist only on
// Windows. It does a browser's part for real over HTTP, with no rendering and no script: whoever
// plays the page drives it through the members marked as the page's side.
using System.Text.RegularExpressions;
using Microsoft.Web.WebView2.Core;

namespace Windows.UI
{
    /// <summary>An ARGB colour, as WinUI carries it.</summary>
    public readonly record struct Color(byte A, byte R, byte G, byte B);
}

namespace Windows.Foundation
{
    /// <summary>The WinRT event delegate: a typed sender and typed arguments.</summary>
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Microsoft.UI
{
    public static class ColorHelper
    {
        public static Windows.UI.Color FromArgb(byte a, byte r, byte g, byte b) => new(a, r, g, b);
    }
}

namespace Microsoft.UI.Xaml.Controls
{
    /// <summary>The control a WebView's handler makes on Windows; its browser is <see cref="CoreWebView2"/>.</summary>
    public class WebView2
    {
        public Windows.UI.Color DefaultBackgroundColor { get; set; }

        public CoreWebView2 CoreWebView2 { get; private set; } = null!;

        public Task EnsureCoreWebView2Async()
        {
            CoreWebView2 ??= new CoreWebView2();
            return Task.CompletedTask;
        }
    }
}

namespace Microsoft.Web.WebView2.Core
{
    using Windows.Foundation;

    public enum CoreWebView2WebErrorStatus { Unknown, Timeout, CannotConnect, OperationCanceled }

    public enum CoreWebView2WebResourceContext { All }

    public sealed class CoreWebView2Settings
    {
        public bool AreDefaultContextMenusEnabled { get; set; } = true;
    }

    /// <summary>The browser: navigation, the page's requests and the web-message channel.</summary>
    public sealed class CoreWebView2
    {
        private static readonly HttpClient s_http = new(new HttpClientHandler { UseCookies = false });
        private readonly List<Regex> _filters = [];

        public CoreWebView2Settings Settings { get; } = new();

        /// <summary>The address of the page shown, once a navigation has committed.</summary>
        public string Source { get; private set; } = "about:blank";

        public event TypedEventHandler<CoreWebView2, CoreWebView2NavigationStartingEventArgs>? NavigationStarting;
        public event TypedEventHandler<CoreWebView2, CoreWebView2ContentLoadingEventArgs>? ContentLoading;
        public event TypedEventHandler<CoreWebView2, CoreWebView2DOMContentLoadedEventArgs>? DOMContentLoaded;
        public event TypedEventHandler<CoreWebView2, CoreWebView2NavigationCompletedEventArgs>? NavigationCompleted;
        public event TypedEventHandler<CoreWebView2, CoreWebView2NewWindowRequestedEventArgs>? NewWindowRequested;
        public event TypedEventHandler<CoreWebView2, CoreWebView2WebResourceRequestedEventArgs>? WebResourceRequested;
        public event TypedEventHandler<CoreWebView2, CoreWebView2WebMessageReceivedEventArgs>? WebMessageReceived;

        /// <summary>The page's side: each message the host posts to the page.</summary>
        public event Action<string>? WebMessagePosted;

        /// <summary>The page's side: the latest navigation, to wait on.</summary>
        public Task Navigation { get; private set; } = Task.CompletedTask;

        /// <summary>Requests matching <paramref name="uri"/> ('*' matches anything) raise WebResourceRequested.</summary>
        public void AddWebResourceRequestedFilter(string uri, CoreWebView2WebResourceContext resourceContext) =>
            _filters.Add(new Regex("^" + Regex.Escape(uri).Replace(@"\*", ".*") + "$", RegexOptions.IgnoreCase));

        /// <summary>Navigates the page; the page's side follows a link the same way.</summary>
        public void Navigate(string uri) => Navigation = NavigateAsync(uri);

        public void PostWebMessageAsString(string webMessageAsString) => WebMessagePosted?.Invoke(webMessageAsString);

        /// <summary>The page's side: the page posts a message to the host.</summary>
        public void PostWebMessageFromPage(string message) =>
            WebMessageReceived?.Invoke(this, new CoreWebView2WebMessageReceivedEventArgs(Source, message));

        /// <summary>The page's side: the page opens a popup; returns whether the host handled it.</summary>
        public bool OpenPopup(string uri)
        {
            var args = new CoreWebView2NewWindowRequestedEventArgs(uri);
            NewWindowRequested?.Invoke(this, args);
            return args.Handled;
        }

        /// <summary>The page's side: the page sends a request, which the host may amend before it goes out.</summary>
        public async Task<HttpResponseMessage> SendAsync(string uri, string method)
        {
            var request = new CoreWebView2WebResourceRequest(uri, method);
            if (_filters.Exists(filter => filter.IsMatch(uri)))
            {
                var args = new CoreWebView2WebResourceRequestedEventArgs(request);
                WebResourceRequested?.Invoke(this, args);
                await args.Deferred;
            }

            using var message = new HttpRequestMessage(new HttpMethod(method), uri);
            foreach ((string name, string value) in request.Headers)
                message.Headers.TryAddWithoutValidation(name, value);
            return await s_http.SendAsync(message);
        }

        private async Task NavigateAsync(string uri)
        {
            var starting = new CoreWebView2NavigationStartingEventArgs(uri);
            NavigationStarting?.Invoke(this, starting);
            if (starting.Cancel)
            {
                NavigationCompleted?.Invoke(this, new(false, CoreWebView2WebErrorStatus.OperationCanceled));
                return;
            }

            CoreWebView2NavigationCompletedEventArgs completed;
            try
            {
                using HttpResponseMessage response = await SendAsync(uri, HttpMethod.Get.Method);
                Source = uri;
                ContentLoading?.Invoke(this, new());
                await response.Content.ReadAsStringAsync();
                DOMContentLoaded?.Invoke(this, new());
                completed = new(response.IsSuccessStatusCode, CoreWebView2WebErrorStatus.Unknown);
            }
            catch (HttpRequestException)
            {
                completed = new(false, CoreWebView2WebErrorStatus.CannotConnect);
            }
            catch (TaskCanceledException)
            {
                completed = new(false, CoreWebView2WebErrorStatus.Timeout);
            }
            NavigationCompleted?.Invoke(this, completed);
        }
    }

    public sealed class CoreWebView2NavigationStartingEventArgs(string uri)
    {
        public string Uri { get; } = uri;
        public bool Cancel { get; set; }
    }

    public sealed class CoreWebView2NavigationCompletedEventArgs(bool isSuccess, CoreWebView2WebErrorStatus webErrorStatus)
    {
        public bool IsSuccess { get; } = isSuccess;
        public CoreWebView2WebErrorStatus WebErrorStatus { get; } = webErrorStatus;
    }

    public sealed class CoreWebView2ContentLoadingEventArgs;

    public sealed class CoreWebView2DOMContentLoadedEventArgs;

    public sealed class CoreWebView2NewWindowRequestedEventArgs(string uri)
    {
        public string Uri { get; } = uri;
        public bool Handled { get; set; }
    }

    public sealed class CoreWebView2WebMessageReceivedEventArgs(string source, string message)
    {
        public string Source { get; } = source;
        public string TryGetWebMessageAsString() => message;
    }

    public sealed class CoreWebView2WebResourceRequest(string uri, string method)
    {
        public string Uri { get; } = uri;
        public string Method { get; } = method;
        public CoreWebView2HttpRequestHeaders Headers { get; } = new();
    }

    public sealed class CoreWebView2HttpRequestHeaders : Dictionary<string, string>
    {
        public CoreWebView2HttpRequestHeaders() : base(StringComparer.OrdinalIgnoreCase) { }

        public void SetHeader(string name, string value) => this[name] = value;
    }

    public sealed class CoreWebView2WebResourceRequestedEventArgs(CoreWebView2WebResourceRequest request)
    {
        private readonly TaskCompletionSource _completed = new(TaskCreationOptions.RunContinuationsAsynchronously);
        private bool _deferred;

        public CoreWebView2WebResourceRequest Request { get; } = request;

        /// <summary>Completes once the handler is done with the request: at once, or when its deferral completes.</summary>
        internal Task Deferred => _deferred ? _completed.Task : Task.CompletedTask;

        public CoreWebView2Deferral GetDeferral()
        {
            _deferred = true;
            return new CoreWebView2Deferral(() => _completed.TrySetResult());
        }
    }

    /// <summary>Holds a request open until <see cref="Complete"/> is called.</summary>
    public sealed class CoreWebView2Deferral(Action completed)
    {
        public void Complete() => completed();
    }
}
