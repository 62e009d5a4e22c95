/*
 * Holds the tyre sets for each car in a mutable dictionary keyed by string. Each set is a mutable
 * value type, so an item read from a list is a copy.
 */
using System.Collections.Immutable;

namespace Augmented.API.Dto;

public enum ETyreCompound { Soft, Medium, Hard, Intermediate, Wet }

public sealed record TyresAllocation(Dictionary<string, List<TyreSet>> Car);

public record struct TyreSet(Guid Id, ETyreCompound Compound, int InitialLapsUsed, int TotalLapsUsed)
{
    public Guid Id { get; set; } = Id;
    public ETyreCompound Compound { get; set; } = Compound;
    public int InitialLapsUsed { get; set; } = InitialLapsUsed;
    public int TotalLapsUsed { get; set; } = TotalLapsUsed;

    /// <summary>
    /// Ignores Id and TotalLapsUsed, so two separate sets match if they have the same compound and
    /// starting laps.
    /// </summary>
    public bool IsSimilar(TyreSet o)
    {
        return Compound == o.Compound && InitialLapsUsed == o.InitialLapsUsed;
    }

    /// <summary>
    /// Equal counts, for example 3 and 3, mean the set has not been used yet.
    /// </summary>
    public bool IsUsed()
    {
        return TotalLapsUsed > InitialLapsUsed;
    }
}
