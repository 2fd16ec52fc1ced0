using static Raldalio.Core.Payroll.LockingRules;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// One visit row in the review. The Can flags default to false, so an action is offered only when
/// the caller sets its flag.
/// </summary>
public sealed record PayRunReviewVisit(
    string Key, int? ShiftId, int Version, int WorkerId, string WorkerName,
    DateTime Start, DateTime End, double PaidHours, Standing Standing,
    string? KindName = null,
    IReadOnlyList<string>? Clients = null, int OtherClients = 0,
    int? Leader = null, string? LeaderName = null,
    string? Why = null, string? Suggestion = null, double? SuggestedHours = null,

    bool CanApprove = false, bool CanPayAsRostered = false, bool CanPayToCheckOut = false,

    // flags the rule doesn't carry: a request already accepted in PC3,
    // and no check-in yet
    bool AcceptedInPc3 = false, bool NoCheckInNow = false);
