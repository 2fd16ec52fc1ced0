using Raldalio.Application.DTOs.Forms;

namespace EvtaRel.UI.Forms;

/// <summary>What the page reads off a Write, Agree or Deny form for the act,
/// plus the two things only Deny carries: what it does to the ask, and the
/// actions to record.</summary>
public sealed record FormActInput(ThreadAct Act, string Note, int? PersonId,
    string SendBackTo, string TypeKey,
    IReadOnlyList<AddFormActionRequest> Actions, DateTime? Due = null, bool Must = false,
    string? RaiseTo = null, IReadOnlyDictionary<int, int>? Assign = null);

/// <summary>One action still to be recorded when a form is completed: a
/// follow-up, and where it lands.</summary>
public sealed class GivenAction
{
    /// <summary>
    /// Id, What and Meta are set only at creation; To and ToName stay settable so the owner can be
    /// picked after the action exists.
    /// </summary>
    public int Id { get; init; }
    public string What { get; init; } = "";
    public string Meta { get; init; } = "";
    /// <summary>Who they want to own it.</summary>
    public int? To { get; set; }
    /// <summary>
    /// Kept beside To so the page can show the chosen owner without looking the person up again.
    /// </summary>
    public string? ToName { get; set; }
}
