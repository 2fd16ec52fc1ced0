using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Raldalio.Core;
using Raldalio.Core.Entities.Tenant.Roster;

namespace Raldalio.Core.Roster;

/// <summary>The roster behaviour in force on a given day — the editable, dated career.</summary>
/// <remarks>
/// <para>
/// One immutable shape, read at any date. Built by <see cref="On"/> from the keyed, dated
/// <see cref="ApptSetting"/> rows: each knob takes the value of its <i>newest</i> row whose
/// <c>EffectiveFrom</c> already stands on or before the date, and falls back to the compiled
/// default when no row names it (a fresh install has none). Because the row carries the date,
/// asking about YESTERDAY reads the regime that ran then — not whatever the office set this
/// morning.
/// </para>
/// </remarks>
public sealed record RosterSettings {
	/// <summary>The compiled defaults. Every key resolves to a non-null value.</summary>
	public static readonly RosterSettings Defaults = new();

	/// <summary>Changing a ticket is locked once the appointment starts within this many minutes.</summary>
	/// <remarks>
	/// Resolves from a dated <see cref="ApptSetting"/> row, or from <see cref="Defaults"/>.
	/// </remarks>
	public int ChangeCutoffMinutes { get; init; } = 15;

	/// <summary>
	/// The Add/change spinners snap their duration to this many minutes — 15 by default. Set on
	/// the settings screen.
	/// </summary>
	public int DurationStepMinutes { get; init; } = 15;

	/// <summary>
	/// The Add/change spinners snap their start time to this many minutes — 5 by default, which
	/// is what the roster has always rounded worker start times to (see <c>WorkerDayView</c>).
	/// Set on the settings screen.
	/// </summary>
	public int StartStepMinutes { get; init; } = 5;

	/// <summary>
	/// Each client in a GROUP is paid at least this many minutes for a real visit.
	/// </summary>
	/// <remarks>
	/// A group splits one worker's time across its clients, and the split left a client with very
	/// little worker time — half a minute — on the bill it must still pay for the session.
	/// </remarks>
	public int GroupMinMinutesPerClient { get; init; } = 15;

	/// <summary>The longest covered interval time is paid to travel for.</summary>
	public int TravelCapMinutes { get; init; } = 30;

	/// <summary>Travel time is rounded UP to the next multiple of this many minutes. 0 = no rounding.</summary>
	public int TravelRoundUpMinutes { get; init; } = 5;

	/// <summary>
	/// Whether the agreed travel time is paid at all — the office's switch for charging
	/// travel separately from the worker's hours.
	/// </summary>
	public bool PayTravelTime { get; init; } = false;

	/// <summary>
	/// The service CODE paid for carer travel time — <c>Code.Id</c>, a fixed identifier in the
	/// code list, never free text. The value applies to every service until the agency replaces
	/// it with its own travel line. 0 = none.
	/// </summary>
	public int TravelPayCodeId { get; init; } = 0;

	/// <summary>
	/// The home leg is assumed this many km SHORTER than the day's straight-line distance — a
	/// crow-flies reading off the GPS run the route did not take. Each leg is capped at its
	/// big measured gap, since the shorter of the two real drives must exist.
	/// </summary>
	public int HomeLegDeductionKm { get; init; } = 10;

	/// <summary>Minutes past the shift's end Time sheet close: the day shows <i>still open</i> until then.</summary>
	public int DayCloseMinutes { get; init; } = 30;

	/// <summary>
	/// The Worker day view highlights the next session for review from this many minutes
	/// before its due time.
	/// </summary>
	public int DueRowLeadMinutes { get; init; } = 10;

	/// <summary>A worker checked in more than this many minutes after the session began is flagged for review.</summary>
	public int ReviewLateInMinutes { get; init; } = 10;

	/// <summary>A worker checked out more than this many minutes early is flagged for review.</summary>
	public int ReviewEarlyOutMinutes { get; init; } = 5;

	/// <summary>
	/// A check-out is flagged for review when it is this many minutes or more LATER than the
	/// session's scheduled end.
	/// </summary>
	public int ReviewLateOutMinutes { get; init; } = 15;

	/// <summary>
	/// A worker is flagged for review when his check-out location is at least this many metres from the client's home.
	/// </summary>
	public int ReviewFarMetres { get; init; } = 200;

	/// <summary>A session still not checked out this many hours after it was SCHEDULED TO END is flagged for review.</summary>
	public int ReviewNoCheckOutHours { get; init; } = 12;

	/// <summary>A client is short this percentage of their planned weekly hours upon reassessment.</summary>
	public int StaffUnderPercent { get; init; } = 90;

	/// <summary>A client is over this percentage of their planned weekly hours upon reassessment.</summary>
	public int StaffOverPercent { get; init; } = 110;

	/// <summary>
	/// A period counts as reaching the persistence target when the staff provided at least this
	/// percentage of the planned hours (persistence of four). Complete owns its own rule
	/// for the last week (see <see cref="StaffMostWeeklyHours"/>).
	/// </summary>
	public int ClientHoursTargetPercent { get; init; } = 85;

	/// <summary>
	/// The last week may fall this many percent short and still count as reaching the
	/// persistence target — the asked rule, resting on the week's length: a period that has
	/// not closed cannot expect the full measure.
	/// </summary>
	public int StaffMostWeeklyHours { get; init; }

	/// <summary>
	/// A period sitting at at least this percentage of the planned hours reads On track (flag
	/// shares); below it and at least <see cref="ClientShortPercent"/>, Attention; below
	/// that, Short.
	/// </summary>
	public int ClientOnTrackPercent { get; init; } = 10;

	/// <summary>
	/// A period sitting at at least this percentage of the planned hours reads Attention:
	/// below it the period counts SHORT.
	/// </summary>
	public int ClientShortPercent { get; init; } = 25;

	/// <summary>
	/// How many of the most recent PAST service checks reassessment reads — two calendar months
	/// of service checks, in periods: the service check is what closes a period,
	/// so trailing the last N periods is the last N service checks.
	/// </summary>
	public int ClientHoursCheckPeriods { get; init; } = 2;

	/// <summary>
	/// Persistence of four: a client who has spent weeks out of reach seems built on sand
	/// until they reach it this many weeks running — 0 turns the flag off.
	/// </summary>
	public int PersistenceOfFour { get; init; } = 3;

	/// <summary>
	/// A shift at least this long shows its duration in the review list.
	/// </summary>
	public int LongHoursMinutes { get; init; } = 720;

	/// <summary>Compose suggests notice periods up to this many hours. The tenant's manual lists 24.</summary>
	public int NoticeSuggestHours { get; init; } = 24;

	/// <summary>Whether compose counts notice in WORKING hours — off is straight clock.</summary>
	public bool NoticeWorkingDays { get; init; } = true;

	/// <summary>Compose offers customers only appointments starting at least this many clock minutes ahead.</summary>
	public int NoticeCutoffMinutes { get; init; } = 990;

	/// <summary>The holiday determination: a written application counts toward holidays only for long absences — about 8 weeks' notice (Holiday Policy p.2).</summary>
	public bool HolidayNoticeOn { get; init; } = true;

	/// <summary>
	/// Holiday determination: notice from this many MINUTES before the appointment starts
	/// counts toward holidays (Holiday Policy p.2, "about 8 weeks'").
	/// </summary>
	public int HolidayNoticeFrom { get; init; } = 1220;

	/// <summary>Holiday determination: minimum holiday notice, in minutes before the appointment starts.</summary>
	public int HolidayNoticeTo { get; init; } = 105;

	/// <summary>
	/// Holiday determination: the exemption is written notice before the holiday is taken —
	/// enough time to plan the cover — expressed as the last calendar day a application may
	/// have been taken to count (inclusive). Customer settings screen.
	/// </summary>
	public int HolidayNoticeBy { get; init; } = 1210;

	/// <summary>
	/// Telephone notice logged to Annual Leave counts toward the service notice period in the
	/// same way — "Notice given by telephone… should be logged to Annual Leave" (Booking
	/// Procedures p.6). Off by default.
	/// </summary>
	public bool ServiceNoticeOn { get; init; } = false;

	/// <summary>How far the group-mode travel cap reaches across a shift — the day's first home departure only, or every journey.</summary>
	public GroupTravelCap GroupTravelCap { get; init; } = GroupTravelCap.WholeGroup;

	/// <summary>How a group session's worker time is divided between its clients when a person has no gps-derived share.</summary>
	public GroupShareSplit GroupShareSplit { get; init; } = GroupShareSplit.Even;

	/// <summary>Whose new ticket carries the group's unattributed session time by default — the next appointment on the person's day, or the previous one.</summary>
	public GroupShareCharge GroupShareCharge { get; init; } = GroupShareCharge.NextAppointment;

	/// <summary>Notice from this many days ahead counts as <i>far ahead</i> in the cover screen — the visual far/near boundary. The agency's first figure.</summary>
	public int CoverFarDays { get; init; } = 3;

	/// <summary>
	/// Minimum notice to offer a <b>far-ahead</b> vacancy. The agency's first figure.
	/// </summary>
	public int CoverFarOfferHours { get; init; } = 12;

	/// <summary>Minimum notice to offer a <b>near-term</b> vacancy (agency's first cut).</summary>
	public int CoverNearOfferHours { get; init; } = 4;

	/// <summary>Notice under this many hours makes a vacancy urgent on the list — the <b>urgent soon</b> boundary. The agency's first figure.</summary>
	public int CoverUrgentHours { get; init; } = 24;

	/// <summary>
	/// A far-ahead vacancy shown as <b>urgent</b> is also requested right away, not held for the
	/// morning of the offer.
	/// </summary>
	public int CoverUrgentTop { get; init; } = 3;

	/// <summary>
	/// The up-to-the-minute offer goes out this many minutes from now.
	/// </summary>
	public int CoverUrgentOfferMinutes { get; init; } = 30;

	/// <summary>Open shifts may be created for appointments on today since these many hours ago — 1 keeps the whole day reachable off hours.</summary>
	public int OpenShiftsFromHours { get; init; } = 1;

	/// <summary>An open shift is no longer open once this many days old, and the browse's upper window edge — customer settings screen.</summary>
	public int OpenShiftsDays { get; init; } = 14;

	/// <summary>Minutes after an open shift's END time the offer leaves the list — late check-outs stay claimable.</summary>
	public int OpenShiftsBufferMinutes { get; init; } = 30;

	/// <summary>Minutes before the scheduled START a worker may check in.</summary>
	public int CheckInOpensMinutes { get; init; } = 10;

	/// <summary>Minutes past the scheduled START a check-in may still be taken.</summary>
	public int CheckInMissedMinutes { get; init; } = 20;

	/// <summary>A worker not checked in this many minutes past the scheduled START raises a review alert for the agency.</summary>
	public int MissedCheckInAlertMinutes { get; init; } = 10;

	/// <summary>Hours past the scheduled END a check-out may still be taken — the claim window's other edge. Chosen, not law.</summary>
	public int CheckOutOpenHours { get; init; } = 2;

	/// <summary>
	/// A GPS fix whose horizontal accuracy is at or worse than this many metres earns a hint,
	/// never a block.
	/// </summary>
	public int GpsAccuracyHintMetres { get; init; } = 100;

	/// <summary>
	/// Extra grace, in metres, added to the home zone's radius when REVIEW judges the
	/// check-out's night flag alone — .NET arithmetic on figures the gate already reported,
	/// no GPS service, nothing blocked.
	/// </summary>
	public int ReviewAccuracyAllowanceMetres { get; init; } = 150;

	/// <summary>
	/// A fix said to be outside the home zone earns the <i>Better fix</i> hint when a newer
	/// fix whose accuracy is <i>under</i> <see cref="GpsAccuracyHintMetres"/> arrived within
	/// this many minutes.
	/// </summary>
	public int BetterFixMinutes { get; init; } = 5;

	/// <summary>
	/// A session left open this many minutes without a check-out is flagged for review.
	/// </summary>
	/// <remarks>
	/// When no row names it, it follows <see cref="ReviewNoCheckOutHours"/> in minutes.
	/// </remarks>
	public int NoCheckOutMinutes { get; init; } = 720;

	/// <summary>
	/// WHEN a ticket is overdue and the answer is <b>Mark as missed</b>: on the worker's next
	/// check-in — independent of whether his device is open or working — rather than a banner
	/// that waits for staff to look.
	/// </summary>
	public bool CheckOutMissedOnNextCheckIn { get; init; } = false;

	/// <summary>
	/// Whether the TICKET stamp — and therefore the stored record of a missed check-out —
	/// carries the worker's home distance.
	/// </summary>
	public bool LocationAtMissedCheckOut { get; init; } = false;

	/// <summary>
	/// What the worker is commanded to produce with his manual write-up before the check-out
	/// closes — named, not hardcoded.
	/// </summary>
	public AttendanceDocumentation CheckOutDocumentation { get; init; } = AttendanceDocumentation.BeforeCheckOut;

	/// <summary>What kind of document satisfies the requirement — anything the worker photographs counts.</summary>
	public AttendanceDocumentKind DocumentationKind { get; init; } = AttendanceDocumentKind.JournalForSilElseNote;

	/// <summary>How far back, in days, a hospital visit's appointment history may reach when its journal is kept. Chosen, not law.</summary>
	public int DocumentationLookBackDays { get; init; } = 7;

	/// <summary>The trend watch's stretch: a client's three most recent measurable visits are weighed across this many days — the settled rule. Pilot: bursts outside the stretch are unnoticed.</summary>
	public int TrendTimes { get; init; } = 3;

	/// <summary>The trend watch's bar as a percentage: the gap to the LEADING medication declaration flags once it reaches this share of that declaration. The settled rule's own number. Pilot.</summary>
	public int TrendPercent { get; init; } = 15;

	/// <summary>The trend watch looks back across this many weeks — the settled rule. Pilot.</summary>
	public int TrendWeeks { get; init; } = 8;

	/// <summary>The trend watch needs at least this many measurable visits inside the weeks before judging — the settled rule. Pilot.</summary>
	public int TrendMinShifts { get; init; } = 8;

	/// <summary>Whether hospital visits add their site offset to the minutes the trend watch measures. Pilot.</summary>
	public bool TrendCountFar { get; init; } = false;

	/// <summary>The working alias of the one MEDICATION subject-defined spectrum — the NOTE CODE whose stop flags a declaration «Stopped».</summary>
	public int MedicationNoteCategory { get; init; } = 0;

	/// <summary>
	/// The first CLEAN check-out in a run of defaulted ones is stored as work signed off — the
	/// self-sign may become manager approval.
	/// </summary>
	public bool ApproveCleanCheckOut { get; init; } = true;

	/// <summary>The supervision spectrum's CLOSE BY instant — the visit's end. Chosen, not law.</summary>
	public int SupervisionCloseMinutes { get; init; } = 15;

	/// <summary>The spectrum's KEEP GOING span BEFORE the close instant — keep going while it is further away than this. Chosen, not law.</summary>
	public int SupervisionKeepGoingMinutes { get; init; } = 15;

	/// <summary>The furthest the spectrum reaches past the close instant, in minutes — at most one hour's wait before the window closes. Chosen.</summary>
	public int SupervisionKeepGoingMaxMinutes { get; init; } = 60;

	/// <summary>Until when supervision notes are due on a logged appointment.</summary>
	public SupervisionNotesUntil SupervisionNotesUntil { get; init; } = SupervisionNotesUntil.EndOfDay;

	/// <summary>Whether a logged appointment can take supervision notes by a phone call.</summary>
	public SupervisionByPhone SupervisionByPhone { get; init; } = SupervisionByPhone.NotOffered;

	/// <summary>
	/// Which supervised appointments do not tap to the spectrum and must be logged by hand:
	/// the ones a measured check-out already ended, or none, so a failed check-out never
	/// strands supervision.
	/// </summary>
	public SupervisionNoTap SupervisionNoTap { get; init; } = SupervisionNoTap.Lapses;

	/// <summary>Plan GAPS become management approvals on the line's 1020 list once a period is this many days past its ending — the agency's own first figure.</summary>
	public int ApprovalsDueDays { get; init; } = 1;

	/// <summary>The close of the day the approvals list releases the month before it begins — the agency's own first figure.</summary>
	public int ApprovalsDueMinutes { get; init; } = 1020;

	/// <summary>
	/// The planner keeps back this many HALF-weeks of paid leave from an ongoing client's fixed
	/// runs. Absences that ARE booked are held out of the runs regardless; this holds something
	/// back for the absences that are not booked yet.
	/// </summary>
	public int AnnualLeaveKeepBackHalfWeeks { get; init; } = 4;

	/// <summary>
	/// Hold a week back every anniversary of the year the planner selects BEFORE, on top of the
	/// keep-back above. Held only while a fixed run is still ahead of that boundary; a year's
	/// unbooked leave does not lapse at it.
	/// </summary>
	public bool AnnualLeaveAnniversaryHold { get; init; } = true;

	/// <summary>
	/// The settings in force on <paramref name="date"/>: each key takes the value of its newest row
	/// effective on or before that day, else the compiled default.
	/// </summary>
	public static RosterSettings On(IEnumerable<ApptSetting> rows, DateTime date) {
		// Only the day part of the date is used, so any two instants on the same day resolve to
		// identical settings.
		var day = date.Date;
		// Days are compared, not instants. A row dated later on the same calendar day already
		// counts for the whole of that day, and any time of day in the date argument is dropped.
		var now = rows
			.Where(r => r.EffectiveFrom.Date <= day)
			.GroupBy(r => r.Key)
			.ToDictionary(g => g.Key, g => g.OrderByDescending(r => r.EffectiveFrom).First().IntValue);

		// A missing key yields the fallback. A present key yields its stored integer unchanged,
		// with no range check.
		int Read(string key, int fallback) => now.TryGetValue(key, out var value) ? value : fallback;

		// Any nonzero stored value reads as true, so both 1 and -1 switch the flag on, and only 0
		// switches it off. A missing key keeps the default's truth value.
		bool ReadFlag(string key, bool fallback) => Read(key, fallback ? 1 : 0) != 0;

		// Rows whose value is outside 0 to 255 fall back before the cast, so the byte conversion
		// never wraps. For example, 256 would otherwise become 0 and could select the first member
		// by accident.
		T ReadEnum<T>(string key, T fallback) where T : struct, Enum {
			if (!now.TryGetValue(key, out var value) || value < 0 || value > 255)
				return fallback;
			// Enum.ToObject accepts any byte, even one that no member names. The IsDefined check
			// below sends such a value, say 9 when only 0 to 2 are declared, back to the fallback
			// rather than into the settings. This test compares against the declared members
			// exactly, so a combined value of a flags-style enum also falls back.
			var choice = (T)Enum.ToObject(typeof(T), (byte)value);
			return Enum.IsDefined(choice) ? choice : fallback;
		}

		// The defaults supply every fallback. A key with no row in force on the date therefore
		// reads the same as a fresh install, whatever rows take effect later.
		var d = Defaults;
		// The hours figure is read once and reused below. NoCheckOutMinutes falls back to this
		// resolved value, not to the compiled default, so a dated row of 8 hours with no minutes
		// row gives 480 minutes rather than 720.
		var noCheckOutHours = Read(nameof(ReviewNoCheckOutHours), d.ReviewNoCheckOutHours);
		// Each property is listed by hand. A new init property that is left out here keeps its
		// compiled default on every date, even when dated rows name it.
		return new RosterSettings {
			ChangeCutoffMinutes = Read(nameof(ChangeCutoffMinutes), d.ChangeCutoffMinutes),
			DurationStepMinutes = Read(nameof(DurationStepMinutes), d.DurationStepMinutes),
			StartStepMinutes = Read(nameof(StartStepMinutes), d.StartStepMinutes),
			GroupMinMinutesPerClient = Read(nameof(GroupMinMinutesPerClient), d.GroupMinMinutesPerClient),
			TravelCapMinutes = Read(nameof(TravelCapMinutes), d.TravelCapMinutes),
			TravelRoundUpMinutes = Read(nameof(TravelRoundUpMinutes), d.TravelRoundUpMinutes),
			PayTravelTime = ReadFlag(nameof(PayTravelTime), d.PayTravelTime),
			TravelPayCodeId = Read(nameof(TravelPayCodeId), d.TravelPayCodeId),
			HomeLegDeductionKm = Read(nameof(HomeLegDeductionKm), d.HomeLegDeductionKm),
			DayCloseMinutes = Read(nameof(DayCloseMinutes), d.DayCloseMinutes),
			DueRowLeadMinutes = Read(nameof(DueRowLeadMinutes), d.DueRowLeadMinutes),
			ReviewLateInMinutes = Read(nameof(ReviewLateInMinutes), d.ReviewLateInMinutes),
			ReviewEarlyOutMinutes = Read(nameof(ReviewEarlyOutMinutes), d.ReviewEarlyOutMinutes),
			ReviewLateOutMinutes = Read(nameof(ReviewLateOutMinutes), d.ReviewLateOutMinutes),
			ReviewFarMetres = Read(nameof(ReviewFarMetres), d.ReviewFarMetres),
			ReviewNoCheckOutHours = noCheckOutHours,
			StaffUnderPercent = Read(nameof(StaffUnderPercent), d.StaffUnderPercent),
			StaffOverPercent = Read(nameof(StaffOverPercent), d.StaffOverPercent),
			ClientOnTrackPercent = Read(nameof(ClientOnTrackPercent), d.ClientOnTrackPercent),
			ClientHoursTargetPercent = Read(nameof(ClientHoursTargetPercent), d.ClientHoursTargetPercent),
			StaffMostWeeklyHours = Read(nameof(StaffMostWeeklyHours), d.StaffMostWeeklyHours),
			ClientShortPercent = Read(nameof(ClientShortPercent), d.ClientShortPercent),
			ClientHoursCheckPeriods = Math.Max(1, Read(nameof(ClientHoursCheckPeriods), d.ClientHoursCheckPeriods)),
			PersistenceOfFour = Read(nameof(PersistenceOfFour), d.PersistenceOfFour),
			LongHoursMinutes = Read(nameof(LongHoursMinutes), d.LongHoursMinutes),
			NoticeSuggestHours = Read(nameof(NoticeSuggestHours), d.NoticeSuggestHours),
			NoticeWorkingDays = ReadFlag(nameof(NoticeWorkingDays), d.NoticeWorkingDays),
			NoticeCutoffMinutes = Read(nameof(NoticeCutoffMinutes), d.NoticeCutoffMinutes),
			HolidayNoticeOn = ReadFlag(nameof(HolidayNoticeOn), d.HolidayNoticeOn),
			HolidayNoticeFrom = Read(nameof(HolidayNoticeFrom), d.HolidayNoticeFrom),
			HolidayNoticeTo = Read(nameof(HolidayNoticeTo), d.HolidayNoticeTo),
			HolidayNoticeBy = Read(nameof(HolidayNoticeBy), d.HolidayNoticeBy),
			ServiceNoticeOn = ReadFlag(nameof(ServiceNoticeOn), d.ServiceNoticeOn),
			GroupTravelCap = ReadEnum(nameof(GroupTravelCap), d.GroupTravelCap),
			GroupShareSplit = ReadEnum(nameof(GroupShareSplit), d.GroupShareSplit),
			GroupShareCharge = ReadEnum(nameof(GroupShareCharge), d.GroupShareCharge),
			CoverFarDays = Read(nameof(CoverFarDays), d.CoverFarDays),
			CoverFarOfferHours = Read(nameof(CoverFarOfferHours), d.CoverFarOfferHours),
			CoverNearOfferHours = Read(nameof(CoverNearOfferHours), d.CoverNearOfferHours),
			CoverUrgentHours = Read(nameof(CoverUrgentHours), d.CoverUrgentHours),
			CoverUrgentTop = Read(nameof(CoverUrgentTop), d.CoverUrgentTop),
			CoverUrgentOfferMinutes = Read(nameof(CoverUrgentOfferMinutes), d.CoverUrgentOfferMinutes),
			OpenShiftsFromHours = Read(nameof(OpenShiftsFromHours), d.OpenShiftsFromHours),
			OpenShiftsDays = Read(nameof(OpenShiftsDays), d.OpenShiftsDays),
			OpenShiftsBufferMinutes = Read(nameof(OpenShiftsBufferMinutes), d.OpenShiftsBufferMinutes),
			CheckInOpensMinutes = Read(nameof(CheckInOpensMinutes), d.CheckInOpensMinutes),
			CheckInMissedMinutes = Read(nameof(CheckInMissedMinutes), d.CheckInMissedMinutes),
			MissedCheckInAlertMinutes = Read(nameof(MissedCheckInAlertMinutes), d.MissedCheckInAlertMinutes),
			CheckOutOpenHours = Read(nameof(CheckOutOpenHours), d.CheckOutOpenHours),
			GpsAccuracyHintMetres = Read(nameof(GpsAccuracyHintMetres), d.GpsAccuracyHintMetres),
			ReviewAccuracyAllowanceMetres = Read(nameof(ReviewAccuracyAllowanceMetres), d.ReviewAccuracyAllowanceMetres),
			BetterFixMinutes = Read(nameof(BetterFixMinutes), d.BetterFixMinutes),
			NoCheckOutMinutes = Read(nameof(NoCheckOutMinutes), noCheckOutHours * 60),
			CheckOutMissedOnNextCheckIn = ReadFlag(nameof(CheckOutMissedOnNextCheckIn), d.CheckOutMissedOnNextCheckIn),
			LocationAtMissedCheckOut = ReadFlag(nameof(LocationAtMissedCheckOut), d.LocationAtMissedCheckOut),
			CheckOutDocumentation = ReadEnum(nameof(CheckOutDocumentation), d.CheckOutDocumentation),
			DocumentationKind = ReadEnum(nameof(DocumentationKind), d.DocumentationKind),
			DocumentationLookBackDays = Read(nameof(DocumentationLookBackDays), d.DocumentationLookBackDays),
			TrendTimes = Read(nameof(TrendTimes), d.TrendTimes),
			TrendPercent = Read(nameof(TrendPercent), d.TrendPercent),
			TrendWeeks = Read(nameof(TrendWeeks), d.TrendWeeks),
			TrendMinShifts = Read(nameof(TrendMinShifts), d.TrendMinShifts),
			TrendCountFar = ReadFlag(nameof(TrendCountFar), d.TrendCountFar),
			MedicationNoteCategory = Read(nameof(MedicationNoteCategory), d.MedicationNoteCategory),
			ApproveCleanCheckOut = ReadFlag(nameof(ApproveCleanCheckOut), d.ApproveCleanCheckOut),
			SupervisionCloseMinutes = Read(nameof(SupervisionCloseMinutes), d.SupervisionCloseMinutes),
			SupervisionKeepGoingMinutes = Read(nameof(SupervisionKeepGoingMinutes), d.SupervisionKeepGoingMinutes),
			SupervisionKeepGoingMaxMinutes = Read(nameof(SupervisionKeepGoingMaxMinutes), d.SupervisionKeepGoingMaxMinutes),
			SupervisionNotesUntil = ReadEnum(nameof(SupervisionNotesUntil), d.SupervisionNotesUntil),
			SupervisionByPhone = ReadEnum(nameof(SupervisionByPhone), d.SupervisionByPhone),
			SupervisionNoTap = ReadEnum(nameof(SupervisionNoTap), d.SupervisionNoTap),
			ApprovalsDueDays = Read(nameof(ApprovalsDueDays), d.ApprovalsDueDays),
			ApprovalsDueMinutes = Read(nameof(ApprovalsDueMinutes), d.ApprovalsDueMinutes),
			AnnualLeaveKeepBackHalfWeeks = Read(nameof(AnnualLeaveKeepBackHalfWeeks), d.AnnualLeaveKeepBackHalfWeeks),
			AnnualLeaveAnniversaryHold = ReadFlag(nameof(AnnualLeaveAnniversaryHold), d.AnnualLeaveAnniversaryHold),
		};
	}
}
