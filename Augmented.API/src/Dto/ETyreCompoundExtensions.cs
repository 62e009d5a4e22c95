namespace Augmented.API.Dto;

public static class ETyreCompoundExtensions
{
    public const int CompoundsCount = 5;

    /// <summary>
    /// Relies on enum order: every compound up to Hard counts as dry.
    /// </summary>
    public static bool IsDry(this ETyreCompound compound) => compound <= ETyreCompound.Hard;
    /// <summary>
    /// Only intermediates and full wets count as wet.
    /// </summary>
    public static bool IsWet(this ETyreCompound compound) => compound == ETyreCompound.Intermediate || compound == ETyreCompound.Wet;
}
