namespace Augmented.API.Dto;

/// <summary>
/// One driver's per-compound pace scales. </summary>
/// <param name="RacingNumber">Racing number</param>
/// <param name="CompoundsScales">Per-compound, index is tyre compound as in ETyreCompound</param>
public sealed record DriverPace(
    string RacingNumber,
    List<CompoundPaceScales> CompoundsScales)
{
    /// <summary>
    /// Indexes the list by the enum's numeric value, so the list must hold one entry per compound
    /// in enum order, or this throws.
    /// </summary>
    public CompoundPaceScales this[ETyreCompound compound] => CompoundsScales[(int)compound];
}
