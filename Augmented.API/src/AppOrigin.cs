using System.Net.Http;

namespace Augmented.API;

/// <summary>
/// Whether a webview may stay on the page and whether that page's own sign-in may be
/// forwarded — one decision the host asks about every navigation and every request, so the
/// rule is written once and every host asks the same.
/// </summary>
/// <param name="pageUrl">The address of the page the app loads, and so whose host counts as its own.</param>
public sealed class AppOrigin(Uri pageUrl)
{
  /// <summary>
  /// The sign-in filter appends "*" to this path, so any query string the api sends still matches;
  /// IsSignInRequest compares only the path with a trailing slash trimmed.
  /// </summary>
  private const string SignInPath = "/api/auth2";
  /// <summary>
  /// Sits under SignInPath, so the "*" filter also covers it, but IsSignInRequest never accepts it
  /// because it compares the whole trimmed path.
  /// </summary>
  private const string ChallengePath = "/api/auth2/challenge";

  /// <summary>The page the app loads, which fixes the host that counts as its own.</summary>
  public Uri PageUrl { get; } = pageUrl.IsAbsoluteUri
                                && (pageUrl.Scheme == Uri.UriSchemeHttps || pageUrl.Scheme == Uri.UriSchemeHttp)
                                  ? pageUrl
                                  : throw new ArgumentException($"'{pageUrl}' is not an http(s) URL the app can load.", nameof(pageUrl));

  /// <summary>
  /// The request filter that selects the sign-in api the host owns — its own host, the
  /// sign-in path, and every query string the api sends alongside.
  /// </summary>
  public string SignInRequestFilter => PageUrl.GetLeftPart(UriPartial.Authority) + SignInPath + "*";

  /// <summary>The address the host fetches the custody challenge from, answered in full before any page has loaded.</summary>
  public Uri ChallengeUrl => new(PageUrl.GetLeftPart(UriPartial.Authority) + ChallengePath);

  /// <summary>Whether <paramref name="url"/> is the app's own page, answered from the string it was carried as.</summary>
  /// <param name="url">The address to ask about, carried as the platform gave it.</param>
  /// <returns><c>true</c> when <paramref name="url"/> is an absolute page on the app's host and port; otherwise <c>false</c>.</returns>
  public bool Contains(string url) => Uri.TryCreate(url, UriKind.Absolute, out Uri? carried) && Contains(carried);

  /// <summary>Whether <paramref name="url"/> is the app's own page.</summary>
  /// <param name="url">The address to ask about.</param>
  /// <returns><c>true</c> when <paramref name="url"/> is on the app's host and port; otherwise <c>false</c>.</returns>
  public bool Contains(Uri url)
    => url.IsAbsoluteUri
    && string.Equals(url.Scheme, PageUrl.Scheme, StringComparison.OrdinalIgnoreCase) // http and https share an authority string
    && string.Equals(url.IdnHost, PageUrl.IdnHost, StringComparison.OrdinalIgnoreCase)
    && url.Port == PageUrl.Port;

  /// <summary>
  /// Whether a request is the page's own sign-in — a POST to the sign-in api on the app's
  /// own host. Only these are forwarded.
  /// </summary>
  public bool IsSignInRequest(string url, string method) =>
    string.Equals(method, HttpMethod.Post.Method, StringComparison.OrdinalIgnoreCase)
    && Uri.TryCreate(url, UriKind.Absolute, out Uri? carried)
    && Contains(carried)
    && string.Equals(carried.AbsolutePath.TrimEnd('/'), SignInPath, StringComparison.OrdinalIgnoreCase);
}
