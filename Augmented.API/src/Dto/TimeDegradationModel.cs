/*
 * Linear lap-time model: lap time grows by LinearWear for each lap of tyre age.
 */
namespace Augmented.API.Dto;

public readonly record struct TimeDegradationModel(double BaseTime, double LinearWear)
{
    /// <summary>
    /// For example, BaseTime 90, LinearWear 0.05 and age 10 give 90.5, narrowed to float.
    /// </summary>
    public float DegradationLapTime(int tyreAge) => (float)(BaseTime + LinearWear * tyreAge);
}
