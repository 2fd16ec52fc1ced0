namespace Raldalio.Core.Plan;

using Raldalio.Core.Enums;

/// <summary>
/// A materialised, dated alert — one posting of a trigger on one objective,
/// read back from the checkpoints row <c>PlanService</c> minted for it. The
/// *presentation* shape; derivation produces <c>PlanAlertSpec</c> (same kind,
/// same fields except identity) without ever touching the database.
/// </summary>
public sealed record PlanAlert(
	int ObjectiveId,
	MyPlanAlertKind Kind,
	DateTime RaisedOn,
	DateTime Since,
	int Count,
	MyPlanCheckpointTrigger Trigger,
	MyPlanCheckpointPriority Priority,
	string Detail);
