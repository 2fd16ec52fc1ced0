/*
 * A supervision session's stages; names such as Running and Done reuse earlier values, while Ended
 * and Tentative add 13 and 14.
 */
namespace Raldalio.Core.Roster;

public enum SupervisionStage : byte
{
    Booked = 1,
    Open = 2,
    RunningOver = 3,
    ExtensionAsked = 4,
    Extended = 5,
    ChangesClosed = 6,
    Finished = 7,
    DidNotHappen = 8,
    NotTapped = 9,
    Cancelled = 10,
    Waiting = 11,
    NotStarted = 12,
    Running = Open,
    KeptGoing = Extended,
    Closed = ChangesClosed,
    Ambiguous = NotTapped,
    CannotEnd = NotStarted,
    Done = Finished,
    NotGoingAhead = DidNotHappen,
    /// <summary>
    /// Ended is 13, apart from Finished at 7, so the two never compare equal.
    /// </summary>
    Ended = 13,
    Tentative = 14,
}
