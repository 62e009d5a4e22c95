// The library's public calls, used as the app and its server use them.
using System.Text;
using Augmented.API;
using Augmented.API.Dto;
using Augmented.API.Publishing;

// The host answers a page's request frame, and pushes a channel.
Request? request = Protocol.ParseRequest("""{"id":7,"channel":"appPhase"}""");
Console.WriteLine($"ParseRequest: {request}");
Console.WriteLine($"MakeResponse: {Protocol.MakeResponse(request!.Id, new AppPhaseState(EAppPhase.Ready))}");
Console.WriteLine($"MakePush: {Protocol.MakePush(EChannel.Weather, new Weather(21.5f, 40, 1013, false, 35, 180, 3))}");

// An installation signs a server's nonce; whoever holds the key verifies it.
string signature = InstallationSignature.Sign("example-key", "nonce-1", "installation-1");
Console.WriteLine($"Sign: {signature}");
Console.WriteLine($"Verify: {InstallationSignature.Verify("example-key", "nonce-1", "installation-1", signature)}");
Console.WriteLine($"Verify, another nonce: {InstallationSignature.Verify("example-key", "nonce-2", "installation-1", signature)}");

// The app asks its origin about a navigation and a request.
var origin = new AppOrigin(new Uri("https://app.example.com/"));
Console.WriteLine($"Contains https://app.example.com/race: {origin.Contains("https://app.example.com/race")}");
Console.WriteLine($"Contains https://elsewhere.example.org/: {origin.Contains("https://elsewhere.example.org/")}");
Console.WriteLine($"IsSignInRequest POST /api/auth2: {origin.IsSignInRequest("https://app.example.com/api/auth2", "POST")}");
Console.WriteLine($"SignInRequestFilter: {origin.SignInRequestFilter}");
Console.WriteLine($"ChallengeUrl: {origin.ChallengeUrl}");

// A producer publishes a channel's snapshot with its payload compressed; a reader reads it back.
byte[] payload = SnapshotPayload.Compress(new Session(ESessionStatus.Green) { CurrentLap = 12, TotalLaps = 57 });
byte[] envelope = PublishedSnapshotSerializer.Write(new PublishedSnapshot(EChannel.Session.ToName(), Guid.NewGuid(), 1, payload));
PublishedSnapshot? snapshot = PublishedSnapshotSerializer.Read(envelope);
Console.WriteLine($"Read: channel {snapshot?.Channel}, version {snapshot?.Version}, gzip {SnapshotPayload.IsGzip(snapshot!.Payload)}");
Console.WriteLine($"Decompress: {Encoding.UTF8.GetString(SnapshotPayload.Decompress(snapshot.Payload))}");
