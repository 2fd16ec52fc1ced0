/*
 * Declares init-only records that carry form requests and the result of a form move. The decision
 * body holds answers, loaded values, routing targets and follow-up actions.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>The decision body.</summary>
public sealed record FormDecideRequest
{
    public FormDecision Decision { get; init; }
    /// <summary>
    /// Answers and Loaded start as empty dictionaries, so readers can enumerate them without a null
    /// check unless a caller sets them to null.
    /// </summary>
    public Dictionary<string, FormValue> Answers { get; init; } = new();
    public Dictionary<string, FormValue> Loaded { get; init; } = new();

    public string? Note { get; init; }
    public int? ToUserId { get; init; }
    public string? SendBackTo { get; init; }
    public string? RaiseLevelTo { get; init; }
    public List<AddFormActionRequest> Actions { get; init; } = new();

    // The requests a decision can carry.
    public Dictionary<int, int> Assign { get; init; } = new();
    public int? IssueItemId { get; init; }
    public int? TakeBackItemId { get; init; }
    /// <summary>
    /// Apply and WholeShifts have no default, so null stays distinct from an empty list.
    /// </summary>
    public List<string>? Apply { get; init; }
    public List<string>? WholeShifts { get; init; }
}

public sealed record FormNoteRequest(string Note);
public sealed record FormCancellationDecisionRequest(bool Approve, string? Note);

public sealed record AddFormActionRequest(
    string What,
    int? AssigneeUserId,
    DateTime? DueDate,
    bool MustBeDone,
    string? SuggestionKey);

public sealed record RaiseLinkedFormRequest(string TypeKey);

public sealed record FormMoveResultDto
{
    public bool Ok { get; init; }
    /// <summary>
    /// Problems starts empty, so a result that sets only Ok reports no problems.
    /// </summary>
    public List<FormProblem> Problems { get; init; } = new();
    public string? Message { get; init; }
    public FormRecordDto? Record { get; init; }
    public int? NewRecordId { get; init; }
    public FormDraftFoundDto? DraftFound { get; init; }
}
