/*
 * Checks signing over a key, a nonce and an installation id, and the app origin. The origin
 * decides which addresses belong to the page and which request is the sign-in POST. The signature
 * is made once and reused, and each failing case changes one input against it.
 */
using System.Buffers.Text;

namespace Augmented.API.Tests;

public class SignInTests
{
  private const string Key = "key";
  /// <summary>
  /// Signed once for the whole class, so every verify case compares against the same value.
  /// </summary>
  private static readonly string s_signature = InstallationSignature.Sign(Key, "nonce", "installation");

  [Fact]
  public void A_signature_verifies_under_its_key_nonce_and_installation() =>
    Assert.True(InstallationSignature.Verify(Key, "nonce", "installation", s_signature));

  [Theory]
  [InlineData("other-key", "nonce", "installation", null)]
  [InlineData(Key, "other-nonce", "installation", null)]
  [InlineData(Key, "nonce", "other-installation", null)]
  [InlineData(Key, "nonce", "installation", "not base64url!")]
  [InlineData(Key, "nonce", "installation", "AAAAAAAAAAAAAAAAAAAAAA")]
  public void Any_other_key_nonce_installation_or_signature_fails(string key, string nonce, string installation, string? signature) =>
    Assert.False(InstallationSignature.Verify(key, nonce, installation, signature ?? s_signature));

  /// <summary>
  /// One zero byte appended keeps the right start, so Verify must compare the whole length and not
  /// just a prefix.
  /// </summary>
  [Fact]
  public void A_longer_signature_with_the_right_start_fails() =>
    Assert.False(InstallationSignature.Verify(Key, "nonce", "installation",
      Base64Url.EncodeToString([.. Base64Url.DecodeFromChars(s_signature), 0])));

  [Theory]
  [InlineData("ftp://app.example.com/")]
  [InlineData("file:///tmp/page.html")]
  [InlineData("/relative/page")]
  public void The_page_must_be_an_absolute_http_address(string page) =>
    Assert.Throws<ArgumentException>(() => new AppOrigin(new Uri(page, UriKind.RelativeOrAbsolute)));

  [Theory]
  [InlineData("https://app.example.com/race?lap=3", true)]
  [InlineData("HTTPS://APP.EXAMPLE.COM/", true)]
  [InlineData("http://app.example.com/", false)]
  [InlineData("https://app.example.com:8443/", false)]
  [InlineData("https://other.example.com/", false)]
  [InlineData("/race", false)]
  public void The_origin_holds_its_own_scheme_host_and_port(string url, bool contained) =>
    Assert.Equal(contained, new AppOrigin(new Uri("https://app.example.com/")).Contains(url));

  [Theory]
  [InlineData("https://app.example.com/api/auth2", "POST", true)]
  [InlineData("https://app.example.com/api/auth2/?from=page", "post", true)]
  [InlineData("https://app.example.com/api/auth2", "GET", false)]
  [InlineData("https://app.example.com/api/auth2/challenge", "POST", false)]
  [InlineData("https://other.example.com/api/auth2", "POST", false)]
  [InlineData("https://app.example.com/api/auth", "POST", false)]
  public void Only_a_post_to_the_own_sign_in_api_is_a_sign_in(string url, string method, bool signIn) =>
    Assert.Equal(signIn, new AppOrigin(new Uri("https://app.example.com/")).IsSignInRequest(url, method));

  [Fact]
  public void The_sign_in_filter_and_challenge_are_on_the_page_authority()
  {
    // Both values are built from the page's scheme, host and port and drop its path, so a page in
    // a subfolder still signs in at the root API. The filter ends in a wildcard to cover anything
    // after the sign-in path.
    var origin = new AppOrigin(new Uri("http://localhost:5080/app/index.html"));

    Assert.Equal("http://localhost:5080/api/auth2*", origin.SignInRequestFilter);
    Assert.Equal(new Uri("http://localhost:5080/api/auth2/challenge"), origin.ChallengeUrl);
  }
}
