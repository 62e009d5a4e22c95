/*
 * Holds per-compound tyre data and track temperature wear settings.
 */
namespace Augmented.API.Dto;

public sealed record TyresConfiguration(
    List<TyreCompoundCharacteristics> CompoundsCharacteristics,
    double ReferenceTrackTemp,
    double TrackTempWearCoef)
{
    /// <summary>
    /// List order must follow ETyreCompound's integer values; any other value throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public TyreCompoundCharacteristics this[ETyreCompound compound] => CompoundsCharacteristics[(int)compound];
}
