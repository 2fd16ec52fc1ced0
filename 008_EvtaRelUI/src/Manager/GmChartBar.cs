namespace EvtaRel.UI.Manager;

/// <summary>One segment of a stacked bar on a GM chart.</summary>
public sealed record GmChartSegment(string Key, string Label, int Number, int Width, string Title, string Section);

/// <summary>One person's bar on a GM chart, split into segments.</summary>
public sealed record GmChartBar(string Key, string SupportManager, string Sub,
    IReadOnlyList<GmChartSegment> Segments, string Oldest, string OldestClient, bool Late, bool NoneOverdue, string Title);
