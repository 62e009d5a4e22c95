namespace Augmented.API.Dto;

/// <summary>
/// Represents a motorsport track including safety car characteristics and pit timing information.
/// </summary>
public record Track(
    Guid Id,
    string Name,
    double SafetyCarProbability,
    double VirtualSafetyCarProbability,
    TimeSpan PitTimeLoss,
    TimeSpan ScPitTimeLoss,
    double? Latitude = null,
    double? Longitude = null
)
{
    /// <summary>
    /// Gets the pit stop time loss parameters as a structured set of timings.
    /// </summary>
    public PitstopTimes PitstopTimes => new(PitTimeLoss, ScPitTimeLoss);
}
