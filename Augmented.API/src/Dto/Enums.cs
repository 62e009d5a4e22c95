/*
 * Enums for app phase, car and session state, gap trends, line styles, penalties, session types
 * and tyre-wear comparison, used as DTO values.
 */
namespace Augmented.API.Dto;

public enum EAppPhase { Loading, LoadFailed, UpdateAvailable, Ready }

public enum ECarStatus { Running, Retired }

public enum EGapTrend { Increasing, Steady, Decreasing }

public enum ELineType { Full, Dashed }

public enum EPenaltyKind { Time, DriveThrough, StopGo }

/// <summary>
/// Values follow declaration order, so Pending is 0 and CheckedFlag is 7.
/// </summary>
public enum ESessionStatus
{
    Pending,
    FormationLap,
    Green,
    YellowFlag,
    SafetyCar,
    VirtualSafetyCar,
    RedFlag,
    CheckedFlag
}

public enum ESessionType { Practice, Qualifying, Sprint, Race }

public enum ETyreWearComparison { Better, Equal, Worse }
