namespace Raldalio.Core.Plan;

/// <summary>
/// One service line's inputs to the assessment deadline query: when its restart clock starts
/// and how its authorisations have run (x1416 FACT_CLIENT, drawn with its own query and the old
/// helpers). The row that owing and going begin at each line (the later of the clock starting and the
/// day the person came in) is the People stream's to say (x6907): this stream's rows sit an hour on
/// either side of it to read the state on that day, and the comparison was run from a DATE
/// EVERYTHING was built around and happily said a referral stopped owing on the day it began.
/// </summary>
/// <param name="ReferralDate">x1416's referral clock: when the new declaration's first restart clock starts, when nothing has started one yet.</param>
/// <param name="FirstAuthorisationReceived">X1314's restart clock: the first authorisation's signed date.</param>
/// <param name="CurrentAuthorisationEnd">The latest assessment-until useful date stamped on the line, null when there is none (the open one, or nothing has been started yet).</param>
/// <param name="AuthorisationCount">Whether the line has had more than one.</param>
/// <param name="CameInBeforeMove">When this service line is the latter half of a provider move, the day the person came in before that move was recorded; the later clock starts where that door was opened. Null on every other line.</param>
/// <param name="PreviousAuthorisationEnd">Left by that move on the line it replaced, the rule for putting the new one's clock right:
/// the carried date is where the line left off it's own authorisation ended. Null otherwise.</param>
public sealed record AssessmentDeadlineLine(
    DateTime ReferralDate,
    DateTime FirstAuthorisationReceived,
    DateTime? CurrentAuthorisationEnd,
    int AuthorisationCount = 0,
    DateTime? CameInBeforeMove = null,
    DateTime? PreviousAuthorisationEnd = null);
