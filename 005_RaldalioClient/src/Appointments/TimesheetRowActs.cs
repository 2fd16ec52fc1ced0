using Raldalio.Application.DTOs.AppointmentCentre;

namespace Raldalio.Client.Appointments;

/// <summary>One line on a row's button: what it does, and what it reads as.</summary>
public sealed record TimesheetRowItem(TimesheetRowAct Act, string Label);

public static class TimesheetRowActs
{
    /// <summary>What can be done about a row, worded here. Approval is offered only when
    /// the row can be decided and has a suggestion.</summary>
    public static IReadOnlyList<TimesheetRowItem> For(ApptReviewRowDto? row, ApptActsDto? acts, bool canApprove)
    {
        if (row is null)
            return [];

        var items = new List<TimesheetRowItem>();

        // Needs all three: permission, a decidable shift and a suggestion; the label repeats the
        // suggestion's own label.
        if (canApprove && row.Shift.CanDecide && row.Suggestion is { } suggestion)
            items.Add(new(TimesheetRowAct.Approve, $"Approve as suggested · {suggestion.Label}"));

        // Offered only when the edit act has no Why and the shift has a worker; a null acts offers
        // no edit.
        if (acts?.Edit is { Why: null } && row.Shift.Card.WorkerId is not null)
            items.Add(new(TimesheetRowAct.Edit, "Edit…"));

        // Always added for a non-null row, so the list is never empty unless the row is null.
        items.Add(new(TimesheetRowAct.Open, row.Shift.CanDecide ? "Open to decide" : "Open"));
        return items;
    }
}
