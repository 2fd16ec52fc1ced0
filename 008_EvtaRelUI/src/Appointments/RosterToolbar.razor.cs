namespace EvtaRel.UI.Appointments;

/// <summary>
/// What a bulk create needs gathered: when and the people it applies to.
/// </summary>
public sealed record RosterCreateRequest(DateTime Start, DateTime End, IReadOnlyList<int> People);
