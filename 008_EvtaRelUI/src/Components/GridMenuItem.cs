namespace EvtaRel.UI.Components;

// An entry in a grid's menu.
public sealed record GridMenuItem(string Label, Action Run, bool Danger = false, string? Off = null);

// A labelled figure, with an optional tone.
public sealed record GridFigure(string Label, string Value, string? Tone = null);
