/*
 * Groups the overtaking model's tuning values: time arrays for pass thresholds and penalties, a
 * pace scale array, and two single gaps.
 */
namespace Augmented.API.Dto
{
    public sealed record class OvertakeConfiguration(
     TimeSpan[] PassThreshold,
     TimeSpan[] NoPassPenalty,
     TimeSpan[] PassedCarPenalty, // lack of fuel, tyres etc.
     TimeSpan[] PassingCarPenalty, // have to accelerate dangerously to pass someone, can end up releasing tyre brakes
     TimeSpan[] OvertakeModeAdvantage,
     TimeSpan CleanAirGap,
     double[] DirtyAirPaceScale,
     TimeSpan PressureGap
    ) {
   /// <summary>
   /// Each property starts from its constructor parameter; the arrays keep the caller's reference,
   /// so later changes to those arrays show through here.
   /// </summary>
   public TimeSpan[] PassThreshold { get; init; } = PassThreshold;
   public TimeSpan[] NoPassPenalty { get; init; } = NoPassPenalty;
   public TimeSpan[] PassedCarPenalty { get; init; } = PassedCarPenalty;
   public TimeSpan[] PassingCarPenalty { get; init; } = PassingCarPenalty;
   public TimeSpan[] OvertakeModeAdvantage { get; init; } = OvertakeModeAdvantage;
   public TimeSpan CleanAirGap { get; init; } = CleanAirGap;
   public double[] DirtyAirPaceScale { get; init; } = DirtyAirPaceScale;
   public TimeSpan PressureGap { get; init; } = PressureGap;
    }
}
