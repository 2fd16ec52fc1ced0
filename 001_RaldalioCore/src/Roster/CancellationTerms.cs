using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>The terms for when a visit counts as cancelled early enough: the hours of notice, counted on
/// working days or on plain hours, a cut-off time of day, and an optional holiday window with its own deadline.</summary>
public sealed record CancellationTerms(
    int NoticeHours = 24,
    bool WorkingDays = true,
    int CutoffMinutes = 990, // 16:30
    bool HolidayOn = true,
    int HolidayFrom = 1220, // 20:20
    int HolidayTo = 105,    // 01:45
    int HolidayBy = 1210)   // 20:10
{
    public static readonly CancellationTerms Defaults = new();

    /// <summary>
    /// The service's own notice hours apply only when the setting is on and the value is positive;
    /// otherwise the suggested hours are used.
    /// </summary>
    public static CancellationTerms Of(RosterSettings s, int? serviceNoticeHours = null) => new(
        s.ServiceNoticeOn && serviceNoticeHours is > 0 ? serviceNoticeHours.Value : s.NoticeSuggestHours,
        s.NoticeWorkingDays, s.NoticeCutoffMinutes, s.HolidayNoticeOn,
        s.HolidayNoticeFrom, s.HolidayNoticeTo, s.HolidayNoticeBy);
}
