using System.IO.Compression;
using System.Text.Json;

namespace Augmented.API.Publishing;

/// The gzip codec of a channel's payload bytes — the one thing in this package that compresses.
public static class SnapshotPayload
{
  /// <summary>Gzips <paramref name="payload"/>'s <see cref="Protocol.SerializerOptions"/> JSON, regardless of its size.</summary>
  public static byte[] Compress(object payload)
  {
    using MemoryStream output = new();
    // leaveOpen keeps output usable after the gzip stream is disposed; disposing is what writes
    // the gzip trailer, so ToArray must come after this block.
    using (GZipStream gzip = new(output, CompressionLevel.Optimal, leaveOpen: true))
    {
      // Serialized against the runtime type, so the payload's derived members are written rather
      // than only the members of object.
      JsonSerializer.Serialize(gzip, payload, payload.GetType(), Protocol.SerializerOptions);
    }

    // Called after the using block has flushed the stream; calling it earlier would return a
    // truncated archive.
    return output.ToArray();
  }

  /// <summary>Inflates gzip bytes back to the JSON document <see cref="Compress"/> wrote them from.</summary>
  public static byte[] Decompress(byte[] payload)
  {
    using MemoryStream input = new(payload);
    using GZipStream gzip = new(input, CompressionMode.Decompress);
    using MemoryStream inflated = new();
    // Corrupt or non-gzip input throws here (InvalidDataException), not null; IsGzip lets a
    // consumer branch before calling.
    gzip.CopyTo(inflated);
    return inflated.ToArray();
  }

  /// <summary>Whether <paramref name="payload"/> is gzip-encoded: the consumer's own branch, never guessed.</summary>
  public static bool IsGzip(ReadOnlySpan<byte> payload) =>
    payload.Length >= 2 && payload[0] == 0x1F && payload[1] == 0x8B;
}
