namespace EvtaRel.UI.Components;

/// <summary>
/// One group's loaded rows.  <see cref="All"/> is every loaded row in that group and
/// <see cref="Drawn"/> is the window actually rendered.
/// </summary>
public sealed record GridBucketWindow<T>(
    string Key,
    IReadOnlyList<T> All,
    IReadOnlyList<T> Drawn);
