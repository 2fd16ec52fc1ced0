/*
 * Rules for a worker asking to take an unclaimed shift: the time window an ask may fall in, the
 * zone check and the padding around a shift, the single refusal reason and its wording, the
 * ordering of the list, and the wording of inbox rows and subjects. Everything is computed from
 * the arguments and RosterSettings, so the calling service looks up zones, clashes and the
 * worker's existing interest and passes them in. RefusalOf uses WindowOf through InWindow and uses
 * SameZone. HandOf turns a stored CoverInterestState into the Hand value that WithdrawRefusal
 * reads.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Roster;

/// Putting your name down for a shift nobody has claimed: what may be asked, and what an offer means.
/// Pure rules — who is involved and what they are free at is looked up by the service that asks.
public static class OpenShiftRules
{
	/// The worker's page of available shifts.
	public const string WorkerRoute = "/appointments/open-shifts";

	/// What can be asked for, as the moments these run between — now plus the floor, up to today plus
	/// the horizon. The horizon counts from midnight rather than from this instant: the revealed shifts
	/// have a date, and a day is what they are picked by.
	public static (DateTime From, DateTime To) WindowOf(DateTime now, RosterSettings s) =>
		(now.AddHours(Math.Max(0, s.OpenShiftsFromHours)),
		 now.Date.AddDays(Math.Max(0, s.OpenShiftsDays)));

	/// Whether a shift can be asked for at all — not too soon to get and not too far ahead to hold.
	/// The seat's end is not asked.
	public static bool InWindow(DateTime start, DateTime now, RosterSettings s)
	{
		// Negative settings are clamped to zero in WindowOf. For example, now 10:30 on the 3rd,
		// with a 2-hour floor and 14 days, gives a window from 12:30 on the 3rd to midnight at the
		// start of the 17th. With zero days, `to` is midnight at the start of today, so no start
		// can pass unless now is exactly midnight and the floor is zero.
		var (from, to) = WindowOf(now, s);
		// Both ends are inclusive, so a shift starting exactly at the horizon's midnight can still
		// be asked for.
		return start >= from && start <= to;
	}

	/// Whether the worker's home is in the same zone as the shift. When either zone is not recorded
	/// there is nothing to compare by, and the worker is let through.
	public static bool SameZone(Zone? workerHome, Zone? seatPlace) =>
		workerHome is null || seatPlace is null || workerHome == seatPlace;

	/// The shift with the move time the worker has to get there added either side of it.
	public static (DateTime Start, DateTime End) Buffered(DateTime start, DateTime end, RosterSettings s)
	{
		// A negative setting counts as no buffer rather than narrowing the span.
		var buffer = Math.Max(0, s.OpenShiftsBufferMinutes);
		// With a 30-minute buffer, a 09:00–12:00 shift becomes 08:30–12:30. The caller checks for
		// clashes against this padded span.
		return (start.AddMinutes(-buffer), end.AddMinutes(buffer));
	}

	/// The reason a shift cannot be asked for by this worker right now, if there is one. `open` says
	/// whether the seat is still an open seat.
	///
	/// `busy` is every reason the worker is not free for that span: leave or time off of any kind, a
	/// block booked against the worker, or another shift within the buffer of it. `state` is the
	/// worker's own ask on the shift, if they have asked.
	///
	/// The reasons are checked in this order: not open, outside the window, another zone, already
	/// said no to, then not free.
	public static Refusal? RefusalOf(bool open, DateTime start, DateTime now, RosterSettings s,
		Zone? workerHome, Zone? seatPlace, CoverRules.NotFree? busy, CoverInterestState? state)
	{
		// The first check that fails decides the reason, so a shift that is both closed and out of
		// the window reports only NotOpen.
		if (!open) return Refusal.NotOpen;
		// Window comes before the worker's own answer: a shift they declined that is also out of
		// range reports OutsideWindow, not Declined.
		if (!InWindow(start, now, s)) return Refusal.OutsideWindow;
		if (!SameZone(workerHome, seatPlace)) return Refusal.OtherZone;
		// Only Declined blocks an ask here. Interested, Offered and the other states fall through
		// to the free-time check.
		if (state is CoverInterestState.Declined) return Refusal.Declined;
		// Only whether `busy` is present matters here; its contents are not read. No value means
		// nothing stands in the way.
		return busy is null ? null : Refusal.NotFree;
	}

	/// The reason the worker is told, in the worker's own words.
	public static string Words(Refusal r, RosterSettings s) => r switch
	{
		Refusal.NotOpen =>
			"That shift is no longer open.",
		Refusal.OutsideWindow =>
			$"Available shifts can be asked for from {HoursWords(s.OpenShiftsFromHours)} before they start, up to {s.OpenShiftsDays} days ahead.",
		Refusal.OtherZone =>
			"That shift is outside the area of your home address.",
		Refusal.Declined =>
			"You said no to that shift.",
		_ =>
			$"You are not free then: you have leave, a block or another shift within {s.OpenShiftsBufferMinutes} minutes of it.",
	};

	/// How the floor is said — "the moment" when there is no floor.
	private static string HoursWords(int hours) =>
		hours == 1 ? "an hour" : hours > 0 ? $"{hours} hours" : "the moment";

	/// How the revealed list is put in front of the worker: the ones they have asked for at the top,
	/// then by priority, highest first, then by when it is.
	public static IEnumerable<T> Order<T>(IEnumerable<T> seats,
		Func<T, bool> asked, Func<T, CoverPriority> priority, Func<T, DateTime> start) =>
		seats.OrderByDescending(asked).ThenByDescending(priority).ThenBy(start);

	/// The state of putting the worker's name down for a shift nobody has claimed — what the worker's
	/// own list is written in. `CanAsk` is every shape an interest is not in: never asked, or asked
	/// and let go.
	public static Hand HandOf(CoverInterestState? state, int? offeredBy) => state switch
	{
		CoverInterestState.Interested => offeredBy is null ? Hand.Asked : Hand.AskedAfterOffer,
		CoverInterestState.Offered    => Hand.Offered,
		CoverInterestState.Declined   => Hand.Declined,
		CoverInterestState.Lapsed
			or CoverInterestState.Withdrawn
			or null                   => Hand.CanAsk,
		_                             => Hand.Filled,
	};

	/// <summary>
	/// Stored as a byte. HandOf never returns None, so a None reaching the page means the value was
	/// never set from an interest.
	/// </summary>
	public enum Hand : byte
	{
		/// <summary>
		/// Zero is kept for the default value, so a fresh Hand is never mistaken for a real state.
		/// </summary>
		None = 0,
		/// <summary>
		/// Returned for no interest at all and for Lapsed or Withdrawn interests, so a worker can
		/// ask again after either.
		/// </summary>
		CanAsk,
		/// The worker's name is down and nothing has been offered yet.
		Asked,
		/// The worker said yes to being offered it — the later step is recorded alongside the earlier one.
		AskedAfterOffer,
		/// Offered to the worker and still unanswered.
		Offered,
		/// The worker said no to being given it.
		Declined,
		/// Been passed over or given — no longer something the worker should be offered into.
		Filled,
	}

	/// Words for a revealed shift's category on a list the person can choose between, where the
	/// plain name a picker keeps for a listing below it would not tell a coordination shift from a
	/// sleepover.
	public static string? CategoryWords(WorkCategory? category) => category switch
	{
		WorkCategory.Sleepover => "Sleepover",
		WorkCategory.Coordination => "Coordination",
		WorkCategory.Review => "Review",
		WorkCategory.StaffTime => "Staff time",
		WorkCategory.Supervision => "Supervision",
		WorkCategory.Meeting => "Meeting",
		_ => "Support",
	};

	/// The label a worker has been told about what is needed, on a listing and in the page of worker
	/// options it sits beside — nothing below "High", which is normal for a shift in a standing roster
	/// too and would only be noise next to everything else on a page.
	public static string? PriorityBadge(CoverPriority p) => p switch
	{
		CoverPriority.Critical => "Critical",
		CoverPriority.High => "High",
		_ => null,
	};

	/// Why Cover will not let the worker step back from a shift, in the worker's own words — or
	/// nothing, when stepping back is allowed. The one answer shared by everywhere that shows the
	/// control, because a shown control that then refuses at the server is a dead end.
	public static string? WithdrawRefusal(Hand hand) => hand switch
	{
		Hand.AskedAfterOffer =>
			"You said yes to your manager's offer: ask them if you can no longer take it.",
		Hand.Offered =>
			"This shift was offered to you: answer the offer instead.",
		Hand.Filled =>
			"That shift is yours: ask your manager if you can no longer take it.",
		_ => null,
	};

	/// When a shift runs, said in the words the rest of the roster uses — the same seam
	/// NotificationKinds keeps the roster's own notes behind.
	public static string When(DateTime nz) => NotificationKinds.AppointmentWhen(nz);

	/// What the worker's own name says, first in the manager's inbox and then on the worker's page.
	public static string AskedLine(string worker, DateTime start) =>
		$"{worker} asked for the available shift on {When(start)}";

	/// The row the ask is on and its subject in the manager's notifications — the shift is not
	/// something they have to go looking for when they act on it.
	///
	/// The subject is kept with the kind's name rather than as `NotificationKinds.OpenShift`'s
	/// canonical one: it is the name the notification is filed and acknowledged under, and the ask
	/// has been on managers' inboxes under it.
	public static string AskedSubject(string? kind) =>
		(string.IsNullOrWhiteSpace(kind) ? "" : kind + " · ") + "Give it on Cover";

	/// The worker's own reading of an offer — in the notice the worker is mailed and on their own page.
	public static string OfferedLine(DateTime start) => $"An available shift on {When(start)} is offered to you";

	/// <summary>
	/// When the offer has a lapse time, the subject asks for an answer by then, worded by
	/// CoverRules.LapseWords against now. Otherwise it points to the Available shifts page. A blank
	/// or whitespace kind drops the prefix and its separator.
	/// </summary>
	public static string OfferedSubject(string? kind, DateTime? lapses, DateTime now) =>
		(string.IsNullOrWhiteSpace(kind) ? "" : kind + " · ")
		+ (lapses is { } by ? "answer by " + CoverRules.LapseWords(by, now) : "answer it on Available shifts");

	/// What happened to the worker's shift, first in the inbox and then on the worker's own
	/// "Open shifts" page.
	public static string ToldLine(Told told, DateTime start) => told switch
	{
		Told.Given => $"The available shift on {When(start)} is yours",
		Told.PassedOver => $"The available shift on {When(start)} went to someone else",
		Told.Cleared => $"The available shift on {When(start)} is no longer needed",
		Told.Declined => $"Your ask for the available shift on {When(start)} was not taken up",
		_ => $"The offer of the available shift on {When(start)} was withdrawn",
	};

	/// Filed under the classification to match "Open shifts", which is where the worker answers —
	/// the icon and the phone account key on that, not on the word "update".
	///
	/// Told, not advice: the worker cannot act on any of these, and an advice acknowledgement
	/// would leave the inbox saying "nothing to do" about something the worker has been told.
	public static string ToldSubject(Told told, string? kind) =>
		(string.IsNullOrWhiteSpace(kind) ? "" : kind + " · ")
		+ (told == Told.Given ? "It is on your roster"
			: told == Told.PassedOver ? "Thank you for offering"
			: "Available shifts");

	/// The worker's own page for a shift, so a reply given by reference can be followed up.
	public static string SeatRoute(string key) => "/appointments/cover/seat?key=" + Uri.EscapeDataString(key);

	/// Why a shift cannot be asked for.
	public enum Refusal : byte
	{
		/// <summary>
		/// Starting at 1 keeps the default zero out of the named reasons; "no reason" is carried as
		/// a null Refusal? instead.
		/// </summary>
		NotOpen = 1,
		/// <summary>
		/// RefusalOf checks reasons in the order they are declared here, except that Declined is
		/// checked before NotFree. Words also handles NotFree through its catch-all arm.
		/// </summary>
		OutsideWindow,
		/// <summary>
		/// Produced only when both zones are recorded and they differ.
		/// </summary>
		OtherZone,
		/// Leave, a block, or another shift in the way.
		NotFree,
		/// The worker has already said no to this shift.
		Declined,
	}

	/// What the worker is told about an ask they made.
	public enum Told : byte
	{
		/// <summary>
		/// Starting at 1 leaves zero unnamed. ToldLine's catch-all arm gives the withdrawn-offer
		/// sentence for OfferWithdrawn and for any other unnamed value.
		/// </summary>
		Given = 1,
		/// <summary>
		/// ToldSubject gives only this value and Given their own words. Cleared, Declined and
		/// OfferWithdrawn all share "Available shifts".
		/// </summary>
		PassedOver,
		/// <summary>
		/// The shift was dropped rather than given to anyone, so the worker is told it is no longer
		/// needed.
		/// </summary>
		Cleared,
		/// <summary>
		/// This is the manager not taking up the worker's ask, which differs from
		/// CoverInterestState.Declined, where the worker said no.
		/// </summary>
		Declined,
		/// The worker was offered it and it has gone to someone else before they answered.
		OfferWithdrawn,
	}
}
