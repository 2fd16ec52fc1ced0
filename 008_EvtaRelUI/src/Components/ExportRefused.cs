namespace EvtaRel.UI.Components;

/// <summary>An export the grid will not make, with the sentence that says why and what to do.</summary>
public sealed class ExportRefused(string message) : InvalidOperationException(message);
