using System.Buffers;
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;

namespace Augmented.API;

/// <summary>
/// Proves a native installation's identity to the host — that the caller is this
/// installation's native code, and nothing else.
/// </summary>
/// <remarks>
/// One key lives in each installation's native store. A signature is the HMAC of a
/// host-issued nonce and the installation identifier under that key, so a page, which never
/// holds the key, can never produce one.
/// </remarks>
public static class InstallationSignature
{
  /// <summary>
  /// HMAC-SHA256 output length, which Verify requires exactly. Base64url without padding makes 43
  /// characters from these 32 bytes.
  /// </summary>
  private const int SignatureBytes = 32;

  /// <summary>
  /// The HMAC-SHA256 of <paramref name="nonce"/> and <paramref name="installationId"/> under
  /// <paramref name="appKey"/>, as Base64url (no padding).
  /// </summary>
  /// <param name="appKey">The installation's key.</param>
  /// <param name="nonce">The nonce the host handed out.</param>
  /// <param name="installationId">The installation identifier.</param>
  /// <returns>The HMAC as a Base64url string.</returns>
  public static string Sign(string appKey, string nonce, string installationId) =>
    Base64Url.EncodeToString(Compute(appKey, nonce, installationId));

  /// <summary>
  /// Whether <paramref name="signature"/> is the HMAC this installation's key would produce
  /// over <paramref name="nonce"/>, for this exact installation identifier, checked in
  /// constant time so a partial match reveals nothing.
  /// </summary>
  /// <param name="appKey">The installation's key, as the native store returned it.</param>
  /// <param name="nonce">The nonce the host handed out (and has not consumed).</param>
  /// <param name="installationId">The installation identifier the request carried.</param>
  /// <param name="signature">The Base64url HMAC the page supplied.</param>
  /// <returns><c>true</c> when the signature verifies; otherwise <c>false</c>.</returns>
  public static bool Verify(string appKey, string nonce, string installationId, string signature)
  {
    // The stack buffer is sized for exactly one signature; the length checks before the decode
    // make sure nothing larger is written into it.
    Span<byte> supplied = stackalloc byte[SignatureBytes];
    // IsValid runs first so that a malformed or wrong-length signature is rejected before
    // decoding. The HMAC is computed only when the lengths match.
    return Base64Url.IsValid(signature.AsSpan(), out int decodedLength)
      && decodedLength == SignatureBytes
      && Base64Url.TryDecodeFromChars(signature.AsSpan(), supplied, out int written)
      && written == SignatureBytes
      && CryptographicOperations.FixedTimeEquals(supplied, Compute(appKey, nonce, installationId));
  }

  /// <summary>
  /// The "." separator is the only boundary between the fields, so nonce "a.b" with id "c" signs
  /// the same bytes as nonce "a" with id "b.c". The key is used as raw UTF-8 text, not decoded.
  /// </summary>
  private static byte[] Compute(string appKey, string nonce, string installationId) =>
    HMACSHA256.HashData(Encoding.UTF8.GetBytes(appKey), Encoding.UTF8.GetBytes(nonce + "." + installationId));
}
