/*
 * Classifies a VisitOutcome: when it happened, whose side it falls on, whether it cuts, pays or
 * charges, and the words cards and summaries use for it. It also works out the instants that
 * decide a cancellation's suggested outcome, and lays out other clients' visits when a cancelled
 * visit's minutes are handed on. The two Suggested overloads and BookedInsideNotice all turn their
 * settings into a notice deadline through NoticeRules.By. SuggestedBy then compares that deadline
 * with when the visit was cancelled and when it was booked. CloseUp and BackToBack work on
 * ShiftRules.Slice spans, ordered by start.
 */
using System.Diagnostics.CodeAnalysis;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Roster;

/// What was decided about a shift that did not run as booked, and everything that is derived from
/// that: whether anyone is paid, whether the client is charged, and the words a summary uses for
/// it. Pure: the database names stay in the service, exactly as ShiftRules is kept apart from them.
public static class OutcomeRules
{
	/// <summary>
	/// True for the two notice cancellations, the redeployed cancellation and a stand-down.
	/// LeftEarly and every other value, such as ClientRefused or EndedEarly, give false.
	/// </summary>
	public static bool BeforeTheVisit(VisitOutcome o) => o switch
	{
		VisitOutcome.CancelledWithNotice => true,
		VisitOutcome.CancelledShortNotice => true,
		VisitOutcome.CancelledRedeployed => true,
		VisitOutcome.StoodDown => true,
		VisitOutcome.LeftEarly => false,
		_ => false,
	};

	/// The outcomes taken on the staff member's side rather than on a client's card.
	public static bool WorkerSide(VisitOutcome? o) => o is
		VisitOutcome.CancelledRedeployed or VisitOutcome.StoodDown or VisitOutcome.LeftEarly;

	/// <summary>
	/// Both must hold: a ClientRefused shift outcome with zero clients, or any other outcome with
	/// clients, gives false.
	/// </summary>
	public static bool RefusedAhead(VisitOutcome? shiftOutcome, int clients)
		=> shiftOutcome == VisitOutcome.ClientRefused && clients > 0;

	/// Whether this outcome cut the shift short — the two that put a worked end on it.
	public static bool HasCut([NotNullWhen(true)] VisitOutcome? o) => o is VisitOutcome.EndedEarly or VisitOutcome.LeftEarly;

	/// Whether the cut stretches or shortens anything. Which side the time falls on is the work plan's
	/// business (WorkRules.PaysToCut) — this only says one falls on it, so the note and the cost
	/// summary can say what happened without asking where the line went.
	public static bool PaysToCut([NotNullWhen(true)] VisitOutcome? o) => o == VisitOutcome.LeftEarly;

	/// When a visit was worked up to: the cut, when it pays to the cut and falls inside the visit —
	/// otherwise the booked end.
	public static DateTime WorkedTo(DateTime start, DateTime end, VisitOutcome? o, DateTime? cut)
		=> PaysToCut(o) && cut is { } at && at > start && at < end ? at : end;

	/// <summary>
	/// Narrower than BeforeTheVisit: CancelledRedeployed and StoodDown are not counted. A true
	/// result lets callers treat `o` as non-null.
	/// </summary>
	public static bool IsCancellation([NotNullWhen(true)] VisitOutcome? o)
		=> o is VisitOutcome.CancelledWithNotice or VisitOutcome.CancelledShortNotice;

	/// Whether the outcome ends up on a client's statement. Who cancelled is part of it: when the
	/// organisation does, the client was not let down and is not charged.
	public static bool Charges(VisitOutcome? o, ApptCancelledBy? by = null)
		=> ShiftRules.OutcomeCharges(o, by);

	/// The outcome a cancellation is suggested as — the planner can change it.
	public static VisitOutcome Suggested(DateTime start, DateTime toldAt, int noticeHours,
		DateTime? bookedAt = null, IReadOnlySet<DateTime>? holidays = null)
		=> SuggestedBy(NoticeRules.By(start, noticeHours, holidays), toldAt, bookedAt);

	/// Suggested by the client's cancellation terms.
	public static VisitOutcome Suggested(DateTime start, DateTime toldAt, CancellationTerms terms,
		DateTime? bookedAt = null, IReadOnlySet<DateTime>? holidays = null)
		=> SuggestedBy(NoticeRules.By(start, terms, holidays), toldAt, bookedAt);

	/// Suggested from the instant the notice runs out — what the point readings above reduce to,
	/// kept so page state can hold the deadline and not the settings behind it.
	public static VisitOutcome SuggestedBy(DateTime noticeBy, DateTime toldAt, DateTime? bookedAt = null)
		=> toldAt <= noticeBy || BookedAfter(noticeBy, bookedAt)
			? VisitOutcome.CancelledWithNotice
			: VisitOutcome.CancelledShortNotice;

	/// Whether the visit was put in after its notice had already run out — in which case a
	/// cancellation of it is not counted as late.
	public static bool BookedInsideNotice(DateTime start, DateTime? bookedAt, int noticeHours,
		IReadOnlySet<DateTime>? holidays = null)
		=> BookedAfter(NoticeRules.By(start, noticeHours, holidays), bookedAt);

	/// Whether the visit was booked after the instant the notice ran out.
	public static bool BookedAfter(DateTime noticeBy, DateTime? bookedAt)
		=> bookedAt is { } at && at > noticeBy;

	/// "with notice" / "late" — joined to "Cancelled" for the heading and to "cancel" for the button.
	public static string Notice(VisitOutcome o)
		=> o == VisitOutcome.CancelledShortNotice ? "late" : "with notice";

	/// What the outcome means for the staff member's pay and for the claim. A late cancellation by
	/// the organisation is paid but not claimed.
	public static string Money(VisitOutcome o, ApptCancelledBy? by = null) => o switch
	{
		VisitOutcome.CancelledShortNotice when by == ApptCancelledBy.Organisation => "paid, not claimed",
		VisitOutcome.CancelledShortNotice                                         => "paid and claimed",
		VisitOutcome.ClientRefused                                                => "paid and claimed",
		VisitOutcome.StoodDown                                                    => "paid, not claimed",
		_                                                                         => "not paid, not claimed",
	};

	/// The outcome, as a client's card or statement names it.
	public static string Name([NotNullWhen(true)] VisitOutcome? o) => o switch
	{
		VisitOutcome.EndedEarly => "Client ended early",
		VisitOutcome.LeftEarly => "Staff left early",
		VisitOutcome.ClientNotHome => "Client not home",
		VisitOutcome.ClientRefused => "Client refused",
		VisitOutcome.CancelledWithNotice => "Cancelled with notice",
		VisitOutcome.CancelledShortNotice => "Late cancellation",
		VisitOutcome.CancelledRedeployed => "Cancelled, staff member reassigned",
		VisitOutcome.StoodDown => "Stood down",
		null => "Completed",
		_ => "Did not attend",
	};

	/// Used mid-sentence — "the visit was cancelled late" — so the outcome cannot read as a heading.
	public static string InLine(VisitOutcome? o) => o == VisitOutcome.CancelledShortNotice
		? "cancelled late"
		: Name(o).ToLowerInvariant();

	/// The refusals a client had on record, joined for a sentence.
	public static string List(IReadOnlyList<string> names) => names.Count switch
	{
		0 => "",
		1 => names[0],
		_ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
	};

	/// The pay line of a summary: who is paid, and up to when. Worded on its own, since "the staff
	/// member is paid" and "nobody is paid" are not the same shape of sentence.
	public static string PayWords(string? worker, bool paid, int minutes)
		=> worker is null ? "Nobody is on the shift, so nothing is paid"
			: !paid ? $"{worker} is not paid"
			: $"{worker} is paid {ShiftRules.Hours(minutes)}";

	/// The charge line, which is the part of a cancellation a client actually reads.
	public static string ChargeWords(string client, bool charged, int minutes, bool agency = false)
		=> !charged ? $"Nothing is claimed for {client}"
			: agency ? $"{client} is on the agency's invoice"
			: $"{ShiftRules.Hours(minutes)} is claimed for {client}";

	/// What the summary says about the km line — including that there is none, which is an answer a
	/// planner waiting for it wants. Null when the client has no km policy at all and there is
	/// therefore nothing to say.
	public static string? KmWords(WorkKmPolicy policy, bool goesAhead, bool shortNotice, int clientsLeft)
	{
		// Returning null tells the summary to leave the km line out entirely.
		if (policy == WorkKmPolicy.None) return null;
		// Three clients still going ahead gives "Km shared by 3". One or zero gives "Km as usual".
		if (goesAhead) return clientsLeft >= 2 ? $"Km shared by {clientsLeft}" : "Km as usual";
		// The staff member's own record is the only source for what a cancelled visit would
		// have cost, and for a late cancellation this says so rather than "none".
		return !shortNotice ? "No km" : "Km only if the staff member records some";
	}

	/// Whether a set of time spans is one unbroken period from `start` to `end` — the test that
	/// makes "the time taken up" true. A gap between one client and the next is time the staff
	/// member was not with anyone.
	public static bool BackToBack(DateTime start, DateTime end, IEnumerable<ShiftRules.Slice> slices)
	{
		// The walk must begin exactly at `start`, so a first slice starting later fails.
		var at = start;
		// Sorting first means the caller may pass slices in any order.
		foreach (var s in slices.OrderBy(x => x.Start))
		{
			// A slice starting anywhere but where the last one ended fails, whether that is a gap
			// or an overlap. A zero- or negative-length slice also fails. For 09:00–10:00 then
			// 10:05–11:00, the second fails at 10:05.
			if (s.Start != at || s.End <= s.Start) return false;
			// The end of each accepted slice becomes the point the next one has to meet.
			at = s.End;
		}
		// With no slices this is true only when `start` equals `end`. Otherwise the last slice
		// must end exactly at `end`.
		return at == end;
	}

	/// Where each of the other clients' visits falls when a cancelled visit's time is given back to
	/// them — the minutes go one increment to each receiver in turn and then around again, and what
	/// is left of an increment goes to the first of them.
	///
	/// The visits are laid end to end from whichever starts first, the cancelled visit or the first
	/// of the others.
	///
	/// `stepMinutes` is the worker's rounding increment, cited by the caller.
	public static IReadOnlyList<Placed> CloseUp(IReadOnlyList<ShiftRules.Slice> others,
		ShiftRules.Slice cancelled, IReadOnlyCollection<int> receivers, int stepMinutes)
	{
		// Positions in `added` and `toward` refer to this start-sorted list, not to the caller's
		// order.
		var order = others.OrderBy(s => s.Start).ToList();
		// Clients not receiving anything keep zero here, but they are still moved by the relayout
		// below.
		var added = new int[order.Count];
		// Every slice of a receiving client counts as a separate share, so a client with two
		// visits takes two turns. With no matching receivers nothing is added, and the loop below
		// only closes the visits up.
		var toward = Enumerable.Range(0, order.Count).Where(i => receivers.Contains(order[i].ClientId)).ToList();
		if (toward.Count > 0)
		{
			// An increment of zero or less is treated as 1, so every minute goes round and the
			// division below cannot be by zero.
			var step = Math.Max(1, stepMinutes);
			// For 50 cancelled minutes and 15-minute steps, that is 3 whole steps with 5 minutes
			// left over.
			var units = cancelled.Minutes / step;
			// Each share gets the even split of whole steps, and the earliest shares take one
			// extra step until the spare steps run out. With 3 steps and two receivers, the first
			// gets 30 minutes and the second 15.
			for (var k = 0; k < toward.Count; k++) added[toward[k]] = (units / toward.Count + (k < units % toward.Count ? 1 : 0)) * step;
			// Continuing the example, the first receiver ends with 35 minutes, so all 50 are
			// handed on.
			added[toward[0]] += cancelled.Minutes % step; // the part of an increment that does not go round
		}
		// With no other visits the loop does not run and the empty list is returned.
		var at = order.Count > 0 && order[0].Start < cancelled.Start ? order[0].Start : cancelled.Start;
		var placed = new List<Placed>(order.Count);
		for (var i = 0; i < order.Count; i++)
		{
			// Each visit is as long as its own minutes plus its share, starting where the previous
			// one ended, so any gaps between the original visits are not kept.
			var end = at.AddMinutes(order[i].Minutes + added[i]);
			placed.Add(new Placed(order[i].ClientId, at, end, added[i]));
			at = end;
		}
		return placed;
	}

	/// <summary>
	/// AddedMinutes keeps the share separately, so a caller can show it apart from the visit's own
	/// length.
	/// </summary>
	public sealed record Placed(int ClientId, DateTime Start, DateTime End, int AddedMinutes)
	{
		/// <summary>
		/// The cast truncates any part minute. Spans built by CloseUp are whole minutes, so this
		/// equals the visit's own minutes plus its share.
		/// </summary>
		public int Minutes => (int)(End - Start).TotalMinutes;
	}
}
