using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using Raldalio.Client.Funding;
using Raldalio.Client.Meetings;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Three kinds of row to do with meetings.
/// </summary>
public static class MeetingToDoListRows
{
    public const string ActionKind = "meetingaction";
    public const string MinutesKind = "meetingminutes";
    public const string ProposalKind = "meetingproposal";

    public const string Action = "Meeting action";
    public const string Minutes = "Minutes to read";
    public const string Proposal = "Item proposed";
    public const string Tile = "Meetings";

    public static readonly string[] Whats = [Proposal, Action, Minutes];

    public static bool IsKind(string kind) => kind is ActionKind or MinutesKind or ProposalKind;
    public static bool IsWhat(string what) => what is Action or Minutes or Proposal;

    /// The phone tab that shows this row.
    public static string PhoneRoute(ToDoListRow row) => row.What switch
    {
        Action => "/meetings/mine?tab=actions",
        Minutes when row.Key.Split(':') is [_, var meeting] => "/meetings/mine/" + meeting,
        _ => row.Route,
    };

    /// <summary>
    /// The age is passed through to AgeLabel, and only action rows can come out overdue. Any kind
    /// that is neither action nor proposal, unknown ones included, is built as a minutes row.
    /// </summary>
    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        // A missing meeting id becomes 0, so a minutes row without one has the key
        // "meetingminutes:0" and its phone route ends in "/meetings/mine/0".
        var meeting = dto.MeetingId ?? 0;
        switch (dto.Kind)
        {
            case ActionKind:
                {
                    // Overdue is the row that must not be missed; a row still ahead may easily be.
                    var due = (dto.EndsOn ?? today).Date;
                    // Overdue includes the due day itself, while the "It was due" wording below
                    // needs a strictly earlier day. So an action due today is flagged overdue but
                    // still reads "Given to you in the meeting". With no EndsOn, the due date is
                    // today, so the row counts as overdue.
                    var overdue = due <= today.Date;
                    // A missing action id still leaves a two-part key, "meetingaction:", because
                    // interpolation writes null as nothing.
                    return new ToDoListRow(
                        $"{ActionKind}:{dto.MeetingActionId}",
                        Action,
                        0,
                        dto.ClientName ?? "An action",
                        string.Empty,
                        [],
                        dto.MeetingRef + " · " + dto.ClientName,
                        $"{dto.ServiceName} · due {due:ddd d MMM}",
                        dto.SubmittedByName ?? "The minute taker",
                        dto.SubmittedOn,
                        FundingText.Stamp(dto.SubmittedOn),
                        due < today.Date
                            ? $"It was due {due:ddd d MMM}. Mark it done under Meetings, My actions, once it is."
                            : "Given to you in the meeting. Mark it done under Meetings, My actions, once it is.",
                        age, ToDoListRows.AgeLabel(age, overdue), overdue,
                        "/meetings?tab=actions",
                        null, null, "Staff", null, true, dto.SubmittedOn);
                }

            case ProposalKind:
                {
                    var into = dto.MeetingId ?? 0;
                    // Proposals are never marked overdue, so AgeLabel is always asked for the
                    // not-overdue wording.
                    return new ToDoListRow(
                        $"{ProposalKind}:{dto.MeetingProposalId}",
                        Proposal,
                        0,
                        dto.ClientName ?? "An item",
                        string.Empty,
                        [],
                        dto.ClientName ?? "An item",
                        "For " + dto.ServiceName + (dto.EndsOn is { } at ? $" · {at:ddd d MMM}" : ""),
                        dto.SubmittedByName ?? "Someone invited",
                        dto.SubmittedOn,
                        FundingText.Stamp(dto.SubmittedOn),
                        "Proposed for your meeting's agenda. Approve it and place it, or decline it with a reason, on the Programme tab.",
                        age, ToDoListRows.AgeLabel(age, false), false,
                        MeetingsCentreRules.MeetingRoute(into, "programme"),
                        null, null, "Staff", null, true, dto.SubmittedOn);
                }

            // The key holds the meeting id, not a proposal or action id, so there is one minutes
            // row per meeting.
            default:
                {
                    // The meeting itself, not its proposals or actions.
                    return new ToDoListRow(
                        $"{MinutesKind}:{meeting}",
                        Minutes,
                        0,
                        dto.ServiceName ?? "A meeting",
                        string.Empty,
                        [],
                        "Minutes · " + dto.ServiceName,
                        dto.EndsOn is { } at ? $"Held {at:ddd d MMM}" : string.Empty,
                        dto.SubmittedByName ?? "The minute taker",
                        dto.SubmittedOn,
                        FundingText.Stamp(dto.SubmittedOn),
                        "The minutes were sent to everyone invited. The row goes once you have opened them.",
                        age, ToDoListRows.AgeLabel(age, false), false,
                        MeetingsCentreRules.MeetingRoute(meeting, "minutes"),
                        null, null, "Staff", null, true, dto.SubmittedOn);
                }

        }
    }
}
