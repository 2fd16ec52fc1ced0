namespace EvtaRel.UI.Manager;

/// <summary>
/// One filter card of the dashboard's list filter bar: a headline that
/// doubles as the open button and a live count.
/// </summary>
public sealed record DashCardFilter(
    string Label,
    string Count,
    string Width,
    bool Selected,
    Action Open,
    string? Title = null,
    bool LabelWarn = false);
