namespace Raldalio.Core.Plan;

/// <summary>
/// One service line's span of a provider move, and what happened when it ended (x6907, alongside x4629
/// whose DEAL LINE EXITS were exits from a line's point of view; the transfer reading files and
/// MoveTrail's module 9.04.03 both stand on is the have/not beside the line named as the exit's
/// destination). MoveLines is already a span per service type for when's leave, so this is the start
/// date and the exit row the exit reading would have kept otherwise; Raldalio.Core.Plan.ServicePeriod
/// and x6902 do not model moves, and pulling them and fitting moves into their overlap-merged shape
/// (a back-to-back move to another service type is one continuous STAY from the person's point of
/// view, FACT_CLIENT's whole reason for going line by line) belongs to the work that takes the
/// old-side reading off x6902.
/// </summary>
/// <param name="ClockStart">When this line's (assessment-until) agreement clock starts when it is not the first at all; a successor's only, since Began is what a person's first line starts owing and going at from (P5035.09), and projections for moves made directly between providers before July 2024, where only the record they left behind can say (F85), fall back to the predecessor's MRN move date in the People stream's own code rather than reading this.</param>
public sealed record ServiceMoveLine(
    int Id,
    int ServiceTypeId,
    int? SuccessorTypeId,
    DateTime ClockStart,
    DateTime Began,
    bool Ended,
    IReadOnlyList<ServiceMoveExit> Exits);

/// <param name="IsTransfer">The exit's destination is real, a named provider (MoveToProvider) rather than Not Known or nothing: the other side's only records of its deals are the Declaration
/// Deals and duration rollups it rebuilds (x6912 BuildDurations), not rows on its assessment chain,
/// so losing those has to be expected rather than chased. x6907 exposes it
/// for a consumer to use when a transfer's deal and duration pull moves across with the line like
/// x1413's Int01 = 7 path does (x1413:1262); x6913's own FACT_CLIENT_DEAL_DURATION_DETS pulls
/// move_uploads straight from x4629 and says those are dropped (x6913:1275).</param>
/// <param name="SuccessorLineId">The line it ended into, null where none took it over (x6907 NEXT.ClientServiceTypeUid).</param>
public sealed record ServiceMoveExit(
    DateTime EndDate,
    bool IsTransfer,
    int? SuccessorLineId);
