namespace EvtaRel.UI.Components;

/// <summary>
/// What a grid shows while its rows are loading.
/// </summary>
/// <param name="Title">The line a spinner carries.</param>
/// <param name="Note">The small line beneath it.</param>
public sealed record GridLoading(string? Title = null, string? Note = null);
