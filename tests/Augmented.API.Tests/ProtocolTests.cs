/*
 * Checks the bridge protocol's JSON frames. ParseRequest reads a frame into an id, a channel or
 * command, and a raw payload, and ParsePayload turns that payload into a typed shape. MakeResponse
 * and MakePush write the replies. The expected strings pin the exact text both sides must agree
 * on: property order, dropped nulls, number formats and enum spelling.
 */
using System.Text.Json;
using Augmented.API.Dto;

namespace Augmented.API.Tests;

public class ProtocolTests
{
  [Fact]
  public void A_page_request_is_answered_on_its_id()
  {
    Request? request = Protocol.ParseRequest("""{"id":3,"channel":"appPhase"}""");

    Assert.Equal(new Request(3, "appPhase", null), request);
    // The id read from the request is echoed into the response. The text puts id first, then
    // payload, with type always last, and the enum value is written in camelCase.
    Assert.Equal("""{"id":3,"payload":{"phase":"updateAvailable"},"type":"response"}""",
      Protocol.MakeResponse(request!.Id, new AppPhaseState(EAppPhase.UpdateAvailable)));
  }

  [Theory]
  [InlineData("")]
  [InlineData("   ")]
  [InlineData("{\"id\":")]
  [InlineData("null")]
  [InlineData("""{"channel":"app"}""")]
  [InlineData("""{"id":0,"channel":"app"}""")]
  [InlineData("""{"id":-4,"channel":"app"}""")]
  public void A_frame_with_no_usable_id_is_no_request(string frame) =>
    Assert.Null(Protocol.ParseRequest(frame));

  [Fact]
  public void A_payload_reads_as_its_command_shape()
  {
    // A frame with a command instead of a channel still parses, and its payload stays unread until
    // ParsePayload is asked for a type.
    Request request = Protocol.ParseRequest("""{"id":1,"command":"x","payload":{"phase":"ready"}}""")!;

    Assert.Equal(new AppPhaseState(EAppPhase.Ready), Protocol.ParsePayload<AppPhaseState>(request.Payload));
  }

  [Theory]
  [InlineData("""{"id":1}""")]
  [InlineData("""{"id":1,"payload":null}""")]
  [InlineData("""{"id":1,"payload":4}""")]
  [InlineData("""{"id":1,"payload":"ready"}""")]
  [InlineData("""{"id":1,"payload":{"phase":"asleep"}}""")]
  [InlineData("""{"id":1,"payload":[1]}""")]
  public void A_missing_scalar_or_unreadable_payload_is_refused(string frame)
  {
    Request request = Protocol.ParseRequest(frame)!;

    // Every case here throws InvalidOperationException rather than returning a default: a missing
    // or null payload, a number, a string, an array, or an object whose phase is not an enum
    // value.
    Assert.Throws<InvalidOperationException>(() => Protocol.ParsePayload<AppPhaseState>(request.Payload));
  }

  [Fact]
  public void Frames_are_camelCase_without_nulls_with_seconds_and_camelCase_enums()
  {
    // The null last argument is left out of the push, and the gaps of 1.5 s and 30 s are written
    // as plain seconds, 1.5 and 30.
    var lap = new LapRecord(4, 2, TimeSpan.FromSeconds(1.5), TimeSpan.FromSeconds(30), null);

    // With only an error given, no payload property appears, because null values are dropped.
    Assert.Equal("""{"id":9,"error":"unknown-channel","type":"response"}""", Protocol.MakeResponse(9, error: "unknown-channel"));
    Assert.Equal("""{"channel":"carStates","payload":{"lap":4,"position":2,"gapToAhead":1.5,"gapToLeader":30},"type":"push"}""",
      Protocol.MakePush(EChannel.CarStates, lap));
    // Both enums are written as camelCase strings, and status comes before type.
    Assert.Equal("""{"channel":"session","payload":{"status":"virtualSafetyCar","type":"race"},"type":"push"}""",
      Protocol.MakePush(EChannel.Session, new Session(ESessionStatus.VirtualSafetyCar) { Type = ESessionType.Race }));
  }

  [Fact]
  public void Channel_and_command_names_are_camelCase_and_ordinal()
  {
    Assert.Equal("trackPositions", EChannel.TrackPositions.ToName());
    Assert.True(EChannelSerializer.TryParse("carStates", out EChannel channel));
    Assert.Equal(EChannel.CarStates, channel);
    // Names must match exactly: the PascalCase spelling and null are refused, and naming an
    // undefined enum value throws.
    Assert.False(EChannelSerializer.TryParse("CarStates", out _));
    Assert.False(EChannelSerializer.TryParse(null, out _));
    Assert.Throws<ArgumentOutOfRangeException>(() => ((EChannel)99).ToName());

    // Commands follow the same camelCase, ordinal rule as channels.
    Assert.True(EHostCommandSerializer.TryParse("continueWithCurrentVersion", out EHostCommand command));
    Assert.Equal(EHostCommand.ContinueWithCurrentVersion, command);
    Assert.False(EHostCommandSerializer.TryParse("DownloadUpdate", out _));
  }
}
