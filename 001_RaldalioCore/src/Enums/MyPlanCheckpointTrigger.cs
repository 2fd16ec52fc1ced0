/*
 * Checkpoint triggers run from zero to seven; the last three names reuse values, so
 * ScheduledDateDue equals DomainDueForReview, two.
 */
namespace Raldalio.Core.Enums;

/// <summary>
/// What raised a checkpoint.
/// </summary>
public enum MyPlanCheckpointTrigger
{
    GoalStalled = 0,
    RepeatedBarrier = 1,
    DomainDueForReview = 2,
    RiskConcern = 3,
    PersonRequested = 4,
    SupportNotWorking = 5,
    ConsistencyDropping = 6,
    Other = 7,
    BarrierPersisting = RepeatedBarrier,
    PersonRequest = PersonRequested,
    ScheduledDateDue = DomainDueForReview,
}
