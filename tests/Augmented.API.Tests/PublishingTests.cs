/*
 * Checks the envelope that carries a published snapshot. Channel, run id, version and a
 * gzip-compressed payload survive a round trip through PublishedSnapshotSerializer, and anything
 * short of a whole envelope reads as null.
 */
using System.Text;
using Augmented.API.Dto;
using Augmented.API.Publishing;

namespace Augmented.API.Tests;

public class PublishingTests
{
  [Fact]
  public void A_snapshot_reads_back_with_its_compressed_payload()
  {
    var sent = new PublishedSnapshot("weather", Guid.NewGuid(), 12,
      SnapshotPayload.Compress(new Weather(20, 50, 1000, true, 30, 90, 2)));

    PublishedSnapshot? read = PublishedSnapshotSerializer.Read(PublishedSnapshotSerializer.Write(sent));

    Assert.Equal((sent.Channel, sent.RunId, sent.Version), (read!.Channel, read.RunId, read.Version));
    Assert.True(SnapshotPayload.IsGzip(read.Payload));
    // Compress serializes the record itself, so decompressing gives back its camelCase JSON.
    Assert.Equal("""{"airTemp":20,"humidity":50,"pressure":1000,"rainfall":true,"trackTemp":30,"windDirection":90,"windSpeed":2}""",
      Encoding.UTF8.GetString(SnapshotPayload.Decompress(read.Payload)));
  }

  [Theory]
  [InlineData("")]
  [InlineData("not json")]
  [InlineData("[1,2]")]
  [InlineData("""{"runId":"00000000-0000-0000-0000-000000000001","version":1,"payload":"e30"}""")]
  [InlineData("""{"channel":"weather","version":1}""")]
  [InlineData("""{"channel":"weather","payload":"%%%"}""")]
  public void Anything_but_a_whole_envelope_reads_as_none(string envelope) =>
    Assert.Null(PublishedSnapshotSerializer.Read(Encoding.UTF8.GetBytes(envelope)));

  [Fact]
  public void Only_gzip_bytes_count_as_gzip()
  {
    Assert.False(SnapshotPayload.IsGzip("{}"u8));
    // Plain JSON bytes fail, and so does a lone first byte of the gzip header, so more than one
    // matching byte is needed.
    Assert.False(SnapshotPayload.IsGzip([0x1F]));
  }
}
