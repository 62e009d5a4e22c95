/*
 * Contract for sending a tagged byte payload to a named channel.
 */
namespace Augmented.API.Publishing;

public interface IRaceClient
{
    Task Snapshot(string channel, string tag, byte[] payload);
}
