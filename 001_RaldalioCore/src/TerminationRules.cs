using Raldalio.Core.Enums;

namespace Raldalio.Core;

// What ending a person is, written once so the page and the server ask the same question of it.
public static class TerminationRules
{
    // A client is not ended the way staff are: the step is refused for one.
    public static bool IsClient(UserType type) => type is UserType.ServiceClient or UserType.Client;

    // What ends a client's service is every service line exiting, not a request: a manager or a
    // worker adding their own "Terminated" opinion would end a person's service without anybody
    // agreeing to let it go.
    public const string ClientRefusal = "Clients are not terminated. Exit each of their service lines on the Services tab; once every line has exited, their profile offers the step that ends their service.";

    // The confirmation of a client's own "Terminated" request is refused too. Withdraw the
    // request; that is how this ends.
    public const string ClientConfirmRefusal = "This is a client, and payroll does not end a client's service. Withdraw this request instead; their service ends from their profile once every service line has exited.";

    // The hour the last shift is given to finish.
    public static readonly TimeSpan AfterLastShift = TimeSpan.FromHours(1);

    // When access stops for a person whose last shift is on `lastDay`, given that shift's end:
    // the day's end, or an hour after the shift ends where that is later - so a clock that calls
    // it a few minutes on either side cannot close the door on a shift still open. With no shift
    // there is no hour: the day's end.
    public static DateTime AccessEnds(DateTime lastDay, DateTime? lastShiftEnds)
    {
        // Midnight at the start of the day after lastDay, so the whole last day is included.
        var dayEnd = lastDay.Date.AddDays(1);
        // Example: a shift ending 23:30 gives access until 00:30 the next day; one ending 17:00
        // gives the day's end. The shift end must be on the same clock as lastDay.
        return lastShiftEnds is { } end && end + AfterLastShift > dayEnd
            ? end + AfterLastShift
            : dayEnd;
    }
}
