using System.Text;

namespace Augmented.App.Auth;

// The shared HMAC key, assembled at runtime so the plaintext does not sit as a
// contiguous string in the binary for a strings scan to recover.
//
// Obfuscation raises the bar against casual extraction but cannot withstand a
// determined reverse engineer.
static internal class AppKey
{
    // XOR mask. The mask and the masked bytes live in different places but the
    // same image, so this is layered added work rather than a strong control.
    static readonly byte[] s_masked =
    [
        0x00, 0x00, 0x00, 0x00, // placeholder: masked key bytes
    ];

    static readonly byte[] s_mask =
    [
        0x00, 0x00, 0x00, 0x00, // placeholder: mask bytes
    ];

    static public string Read()
    {
        // Each output byte is the masked byte XORed with the mask byte at the same index, so both
        // arrays must have the same length.
        byte[] plain = new byte[s_masked.Length];
        for (int index = 0; index < plain.Length; index++)
        {
            plain[index] = (byte)(s_masked[index] ^ s_mask[index]);
        }
        // The result is read as UTF-8 text, so the unmasked bytes must form valid UTF-8.
        return Encoding.UTF8.GetString(plain);
    }
}
