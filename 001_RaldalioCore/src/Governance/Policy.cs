namespace Raldalio.Core.Governance;

/// <summary>A numbered line as the checker finds it in the document.</summary>
public sealed record PolicySourceLine(
  string Key, int Page, int Index, string Text, PolicyLineState State);

/// <summary>Where a key should have been found and was not.</summary>
public sealed record PolicyMissing(
  IReadOnlyList<string> Keys, int Page, string Text, int InsertAfter);

/// <summary>What the check found.</summary>
public sealed record PolicyCheckResult(
  IReadOnlyList<PolicySourceLine> Lines,
  IReadOnlyList<PolicyMissing> Missing,
  IReadOnlyList<string> Added)
{
  /// <summary>
  /// True only when no missing entry exists; added lines do not affect it, so a result with extras
  /// still counts as complete.
  /// </summary>
  public bool AllCameAcross => Missing.Count == 0;
  /// <summary>
  /// Each page appears once, in ascending order, taken from found lines only; pages holding only
  /// missing keys are left out.
  /// </summary>
  public IEnumerable<int> Pages => Lines.Select(l => l.Page).Distinct().Order();
}
