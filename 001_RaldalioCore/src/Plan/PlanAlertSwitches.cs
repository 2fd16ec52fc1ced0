namespace Raldalio.Core.Plan;

using Raldalio.Core.Enums;

/// <summary>
/// The slice-14 switches' timestamps as a unit, so the audit setters
/// (<c>this.plan.switches.timestamps</c>) take one value and the derivation
/// signature keeps a stable shape as switches are added. Null = off.
/// </summary>
public sealed record PlanAlertSwitches(
	DateTime? BarriersOn,
	int? BarrierThreshold,
	DateTime? StalledOn,
	int? StalledWeeks,
	DateTime? NoJournalsOn,
	int? NoJournalsWeeks,
	DateTime? RiskConcernOn,
	// The family-need-judged switch — parent-hidden like RiskConcernOn;
	// NO child copy (design: "the need lens is the other clinic's
	// business"). There is deliberately no RoutinesWeeks.
	DateTime? RoutinesOn = null)
{
	/// <summary>
	/// All seven switch values are null, so every alert is disarmed and EarliestOn yields null.
	/// This holds because null means off and the parameters are ordered by declaration, with
	/// RoutinesOn left at its default.
	/// </summary>
	public static readonly PlanAlertSwitches Off = new(null, null, null, null, null, null, null);

	/// <summary>
	/// The earliest armed-in time — the floor for review look-back windows,
	/// which a clinician's choice may shorten — NEVER the
	/// parent's slider (the deal echo governs how loud).
	/// </summary>
	public DateTime? EarliestOn => new[] { BarriersOn, StalledOn, NoJournalsOn, RiskConcernOn, RoutinesOn }.Where(d => d != null).Min();

	/// <summary>Whether any switch is on.</summary>
	public bool AnyOn => EarliestOn != null;
}
