using Raldalio.Core.Roster;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Whether a shift is accepted, and which pay periods the payroll worksheet still
/// shows and may lock.
///
/// A shift that is not approved is approved by rule when it was automatic; otherwise
/// it is still to happen, waiting with a suggestion, or waiting for a look. An
/// approved shift counts as approved by rule when its approval basis is one of
/// those in <see cref="ByRule"/>.
/// </summary>

public static class LockingRules
{
	/// <summary>How far back from today, in days, the worksheet reaches.</summary>
	public const int ReachBackDays = 84;

	/// <summary>The reason given for a shift whose supervision was not tapped.</summary>
	public const string HeldSupervision = "Supervision not tapped";

	public const string NotShown = "Not shown";

	/// <summary>
	/// Where a shift stands: decided, or still needing looking at.
	/// </summary>
	public enum Standing : byte
	{
		/// <summary>A decision somebody made — kept.</summary>
		Approved = 1,

		/// <summary>Approved by rule rather than by a person.</summary>
		ApprovedByRule,

		/// <summary>The review left a suggestion behind, and it needs saying yes to.</summary>
		Suggested,

		/// <summary>Something to be looked back at.</summary>
		ForALook,

		/// <summary>Still under way — not something that can be waiting on a decision yet.</summary>
		StillToHappen
	}

	/// <summary>
	/// Whether <paramref name="basis"/> is one by which a shift counts as approved
	/// by rule rather than by a person.
	/// </summary>
	public static bool ByRule(ApprovalBasis? basis) =>
		basis is ApprovalBasis.NothingDue or ApprovalBasis.CleanCheckOut or ApprovalBasis.WorkerConfirmed or ApprovalBasis.Contractor;

	/// <summary>
	/// What a shift is standing at right now. <paramref name="end"/> is the end of its
	/// last work; <paramref name="suggested"/> is whether the review left a suggestion
	/// for it.
	/// </summary>
	public static Standing Of(ShiftState state, bool auto, ApprovalBasis? basis, DateTime end, DateTime now, bool suggested)
	{
		if (state != ShiftState.Approved)
			return auto ? Standing.ApprovedByRule : end > now ? Standing.StillToHappen : suggested ? Standing.Suggested : Standing.ForALook;

		// A person's approval is reported as such only when its basis is not one of the rule
		// bases.
		return ByRule(basis) ? Standing.ApprovedByRule : Standing.Approved;
	}

	/// <summary>Whether the standing still waits on a decision.</summary>
	public static bool Waits(Standing s) => s is Standing.Suggested or Standing.ForALook;

	/// <summary>Whether the shift counts as approved — by a person or by rule.</summary>
	public static bool InTheFile(Standing s) => s is Standing.Approved or Standing.ApprovedByRule;

	/// <summary>
	/// The pay periods the worksheet shows: those whose run still takes decisions and
	/// whose last day falls within <see cref="ReachBackDays"/> of today, earliest first.
	/// </summary>
	public static IReadOnlyList<PayFortnight> Window(IReadOnlyList<PayFortnight> fortnights, DateTime today, DateTime? fence) =>
		fortnights
			.Where(f => ReviewRules.TakesDecisions(ReviewRules.StateOf(f, today, fence)) && f.End.Date.AddDays(1) > today.Date.AddDays(-ReachBackDays))
			.OrderBy(f => f.Start)
			.ToList();

	/// <summary>
	/// The pay period whose run is open right now: the one that ended most recently
	/// while its run is still closing, otherwise the first whose run is open.
	/// </summary>
	public static PayFortnight? CurrentPay(IReadOnlyList<PayFortnight> fortnights, DateTime today, DateTime? fence)
	{
		var lastEnded = PayPeriods.LastEnded(fortnights, today);
		// A period that has ended but is still closing comes before any open period, so it is the
		// one reported while it closes.
		if (lastEnded != null && ReviewRules.StateOf(lastEnded, today, fence) == ReviewRules.PayRunState.Closing)
			return lastEnded;

		// Null when no period is closing or open.
		return fortnights.FirstOrDefault(f => ReviewRules.StateOf(f, today, fence) == ReviewRules.PayRunState.Open);
	}

	/// <summary>Whether a pay period's last day has not yet passed — its pay run is still running, so it cannot be locked yet.</summary>
	public static bool StillRunning(DateTime lastDay, DateTime today) => lastDay.Date >= today.Date;

	/// <summary>
	/// Why the payroll lock cannot be moved to <paramref name="day"/>, or <c>null</c> when
	/// it may be: a lock date is set only once a pay period's last day has passed, and
	/// it is never moved back.
	/// </summary>
	public static string? MoveRefusal(DateTime day, DateTime today, DateTime? lockedTo)
	{
		// This check comes first, so a day not yet ended is refused for that reason even when it
		// is also before the current lock.
		if (StillRunning(day, today))
			return "That pay period has not ended yet, so it cannot be locked. Its pay run can start once its last day has passed.";

		// Moving the lock to the same day it already has is allowed; only an earlier day is
		// refused.
		if (lockedTo is { } alreadyLocked && day.Date < alreadyLocked.Date)
			return "The payroll lock date is already later than that, and it is never moved back.";

		return null;
	}

	/// <summary>The Monday that starts the week <paramref name="day"/> falls in.</summary>
	public static DateTime WeekOf(DateTime day) => day.Date.AddDays(-(((int)day.DayOfWeek + 6) % 7));

	/// <summary>The part of <paramref name="f"/> lying inside the Monday week starting <paramref name="monday"/>.</summary>
	public static (DateTime First, DateTime Last) WeekIn(PayFortnight f, DateTime monday) =>
		(monday.Date < f.Start.Date ? f.Start.Date : monday.Date,
		 monday.Date.AddDays(6) > f.End.Date ? f.End.Date : monday.Date.AddDays(6));

	/// <summary>
	/// Any standing not named, including an undefined value, reads as still to happen.
	/// </summary>
	public static string Words(Standing s) => s switch
	{
		Standing.Approved => "Approved",
		Standing.ApprovedByRule => "Approved automatically",
		Standing.Suggested => "Waiting, with a suggestion",
		Standing.ForALook => "Waiting for a look",
		_ => "Still to happen"
	};
}
