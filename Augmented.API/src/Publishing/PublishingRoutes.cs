/*
 * Holds the path constant for the race hub route.
 */
namespace Augmented.API.Publishing;

public static class PublishingRoutes
{
    public const string RaceHub = "/api/race/hub";
}
