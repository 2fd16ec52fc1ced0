using System;
using Raldalio.Application.DTOs.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>
/// One action being added, shaped for the request rather than for the toggle list it grew
/// from.
/// </summary>
public sealed class ComposedAction
{
    public bool Included { get; set; } = true;
    public int? AssigneeId { get; set; }
    public string? AssigneeName { get; set; }
    public DateTime? Due { get; set; }
    public bool Must { get; set; }
    public string What { get; set; } = "";
    public string? SuggestionKey { get; set; }
    public bool Editing { get; set; }

    /// <summary>
    /// A suggestion with DueDays of zero or less has no due date. Otherwise, if today is 1 March
    /// and DueDays is 14, Due is 15 March.
    /// </summary>
    public static ComposedAction From(FormSuggestedActionDto s, DateTime today) => new()
    {
        What = s.What,
        AssigneeId = s.AssigneeId,
        AssigneeName = s.AssigneeId is null ? null : s.Who,
        Due = s.DueDays > 0 ? today.AddDays(s.DueDays) : null,
        Must = s.Must,
        SuggestionKey = s.Key,
    };

    /// <summary>
    /// Only the text is trimmed. Included and Editing are not sent with the request.
    /// </summary>
    public AddFormActionRequest ToRequest() => new(
        What.Trim(), AssigneeId, Due, Must, SuggestionKey);
}
