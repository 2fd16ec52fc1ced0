namespace EvtaRel.UI.Manager;

/// <summary>One support manager the review tile is grouped by.</summary>
public sealed record GmReviewRow(string Key, string SupportManager, string Team, int Staff, int Finals, int Overdue, int Soon, int LongestOverdueDays, string LongestOverdueName);
