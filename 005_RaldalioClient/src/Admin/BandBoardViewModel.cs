namespace Raldalio.Client.Admin;

/// <summary>
/// One band as the screen shows it. Built in the rules, so the view only
/// draws it.
/// </summary>
public sealed record BandRow(
    string AuthorityLevel,
    string Label,
    string? Sub,
    string Ranks,
    int Positions,
    int People,
    int Defaults,
    int Total,
    IReadOnlyList<BandDiffer> Differs,
    bool CanEdit);

/// <summary>
/// How one position in a band stands against the band's defaults. Extra counts
/// the permissions the position holds that the defaults do not give; Missing
/// those the defaults give that it does not hold.
/// </summary>
public sealed record BandDiffer(int RoleId, string Name, int People, int Extra, int Missing);
