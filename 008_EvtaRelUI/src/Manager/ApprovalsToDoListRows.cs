/*
 * Builds a single approvals row for the manager to-do list from a manager row DTO. The overdue
 * flag drives the result text, the why-text and the age label, and a fixed submitter is used when
 * none is named.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client.Funding;
using EvtaRel.UI.Payroll;

namespace EvtaRel.UI.Manager;

/// <summary>
/// Shifts to approve, as a to-do-list row.
/// </summary>
public static class ApprovalsToDoListRows
{
    public const string Kind = "approvals";
    public const string What = "Shifts to approve";

    public const string Tile = "Shifts to approve";

    public static ToDoListRow From(ManagerToDoListRowDto dto, DateTime today, int age)
    {
        var overdue = dto.ApprovalsOverdue;
        // A null count is treated as zero before the chase word is chosen.
        var n = dto.ApprovalsCount ?? 0;
        var chaseWord = ApprovalChaseWords.ToDoListRecord(n, dto.ReceivedOn, dto.EndsOn);
        var result = overdue ? "Some are overdue" : null;

        // A null or empty submitter name falls back to "Payroll".
        var submittedBy = dto.SubmittedByName is { Length: > 0 } sb ? sb : "Payroll";

        // The key depends only on ReceivedOn's date, so two DTOs received on the same day give the
        // same key.
        var key = $"{Kind}:{dto.ReceivedOn:yyyyMMdd}";

        return new ToDoListRow(key, "Shifts to approve", 0, dto.ClientName, "Your staff", dto.TeamIds, chaseWord, result,
            submittedBy, dto.SubmittedOn, FundingText.Stamp(dto.SubmittedOn), ApprovalChaseWords.ToDoListWhy(overdue), age,
            ToDoListRows.AgeLabel(age, overdue), overdue, Route: "/appointments?review=team");
    }
}
