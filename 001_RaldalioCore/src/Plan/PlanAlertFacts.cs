namespace Raldalio.Core.Plan;

using Raldalio.Core.Enums;

/// <summary>
/// THE one set of facts the alert derivation reads — promoted out of
/// <c>PlanCoach.Derive</c>'s private record parameter (five callers built
/// it identically) before we need a second producer, per the deferred-
/// responsibilities decision: convert on the second reason, not before.
/// It now has two: <c>PlanCheckpoints.Today</c> (cue-time surfacing)
/// *and* the stall surface (immediate posting). Both must read the same
/// record — never a second copy of the triggered-ness rules.
///
/// Data in, never service-shaped: criterion 3 stays testable without a
/// database, and a stall surfaced by a future queue would derive from
/// identical values. A record so its value semantics are reliable.
/// </summary>
public sealed record PlanAlertFacts(
	IReadOnlyList<PlanAlertJournal> Journals,
	IReadOnlyList<DateTime> Progress,
	IReadOnlyList<PlanAlertReview> Reviews,
	IReadOnlyDictionary<MyPlanAlertKind, DateTime> Dismissed,
	bool LinkedToOpenRisk,
	// The *latest* journal date (any type, not just the relied-on-
	// barrier types) — the no-journals alert's measure. Null when the
	// objective has never been journalled.
	DateTime? LastWritten = null,
	// The Routines alert's facts: the week's due-days whose actions the
	// client history (partner-local) shows unkept — empty when none, so
	// the alert stays off under the slice-2 stub. The alert itself still
	// stays off until the surface has a "none kept" source to gate on
	// (the actions-vs-traction identity fork); the split is criterion 3's
	// contract so both halves test on their own.
	IReadOnlyList<PlanAlertRoutineMiss>? RoutineMisses = null)
{
	/// <summary>
	/// The zero-facts record, registered on every NON-fact cue path —
	/// never materialised per caller, and never null: the derivation-
	/// purity law test walks <c>Derive.</c> references, and a twelfth
	/// bare-constructed copy there was the fifth ×N site it exists to
	/// name. "No facts" derives exactly like a record with nothing in it
	/// (every arm reads empty data), so sharing one instance changes no
	/// behaviour.
	/// </summary>
	public static readonly PlanAlertFacts None = new(
		Array.Empty<PlanAlertJournal>(),
		Array.Empty<DateTime>(),
		Array.Empty<PlanAlertReview>(),
		new Dictionary<MyPlanAlertKind, DateTime>(),
		false);
}
