using Raldalio.Core.People;
using System;

namespace Raldalio.Core.Roster;

/// <summary>
/// Whether what the system does on its own — on a load, in a chain — may count as the handover
/// having been approved. That is the system's call, not the worker's: it acts on facts, not on
/// what the worker did.
/// </summary>
public static class RuleApproval
{
	/// <summary>An outcome under which nobody was needed.</summary>
	public static bool NobodyNeeded(VisitOutcome? o) =>
		o is >= VisitOutcome.CancelledWithNotice and <= VisitOutcome.NotDelivered;

	/// <summary>
	/// Nobody goes: the shift's own outcome needed nobody, every one of its clients needed
	/// nobody, or it was refused ahead.
	/// </summary>
	public static bool NotGoing(VisitOutcome? shiftOutcome, int clients, int clientsNobodyNeeded)
	{
		// The clients > 0 guard matters because with no clients, 0 == 0 would otherwise mean
		// nobody goes.
		return NobodyNeeded(shiftOutcome)
				|| (clients > 0 && clientsNobodyNeeded == clients)
				|| OutcomeRules.RefusedAhead(shiftOutcome, clients);
	}

	/// <summary>
	/// Whether the shift is still waiting to be done: somebody goes, and it either checks in
	/// (see <see cref="ContractorRules.ChecksIn"/>, not on a holiday taken) or has been reopened.
	/// </summary>
	public static bool Waits(bool kindChecksIn, bool rosteredContractor, bool reopened, bool notGoing,
		HolidayDecision? holiday = null) =>
		!notGoing
		&& (ContractorRules.ChecksIn(kindChecksIn && holiday != HolidayDecision.Taken, rosteredContractor) || reopened);

	/// <summary>
	/// Approval decided on the way in to the page, not at the moment a worker does something:
	/// a planned shift that has ended, has a worker and isn't supervision, and isn't still
	/// waiting — unless nobody went, it checks in, and it was attended.
	/// </summary>
	public static bool ApprovedOnRead(ShiftState state, DateTime end, DateTime now, bool hasWorker, WorkCategory? category,
		bool kindChecksIn, bool rosteredContractor, bool reopened, VisitOutcome? shiftOutcome,
		int clients, int clientsNobodyNeeded, bool attended, HolidayDecision? holiday = null)
	{
		// A shift that hasn't ended, has no worker, is supervision, or isn't planned is never
		// approved on read.
		if (state != ShiftState.Planned || !(end <= now) || !hasWorker || category == WorkCategory.Supervision)
		{
			return false;
		}
		var notGoing = NotGoing(shiftOutcome, clients, clientsNobodyNeeded);
		if (Waits(kindChecksIn, rosteredContractor, reopened, notGoing, holiday))
		{
			return false;
		}
		// Of the shifts that reach here, the only ones not approved are those where nobody went,
		// that check in, and that were attended.
		return !((notGoing && ContractorRules.ChecksIn(kindChecksIn && holiday != HolidayDecision.Taken, rosteredContractor)) && attended);
	}
}
