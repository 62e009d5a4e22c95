using System.Text.Json.Serialization;

namespace Augmented.API.Dto;

/// <summary>
/// Represents the handling and performance characteristics for a specific tyre compound.
/// </summary>
public sealed record TyreCompoundCharacteristics(
    TimeDegradationModel[] Degradation,
    double[] WarmupPenalty,
    [property: JsonRequired] double Reliability);
