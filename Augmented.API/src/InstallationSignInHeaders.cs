/*
 * Names the custom HTTP headers that carry the nonce, installation and signature for sign-in.
 */
namespace Augmented.API;

public static class InstallationSignInHeaders
{
    public const string Nonce = "X-Augmented-Nonce";
    public const string Installation = "X-Augmented-Installation";
    public const string Signature = "X-Augmented-Signature";
}
