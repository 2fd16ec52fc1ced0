namespace Raldalio.Application.Help;

/// <summary>
/// The Help hall, for one reader: a page's guides split by where their page is — here, on
/// the page the reader is standing on, or elsewhere — with the general help that names no page
/// after them.
/// </summary>
/// <param name="Centre">The page being asked about.</param>
/// <param name="Here">The guides for the page the reader is standing on.</param>
/// <param name="Elsewhere">Guides for a different page entirely.</param>
/// <param name="General">The organisation's general help.</param>
public sealed record HelpGuideList(
    string Centre,
    IReadOnlyList<HelpGuide> Here,
    IReadOnlyList<HelpGuide> Elsewhere,
    IReadOnlyList<HelpGuide> General)
{
    /// <summary>
    /// General help is left out on purpose, so a list holding only general guides still counts as
    /// empty.
    /// </summary>
    public bool IsEmpty => Here.Count == 0 && Elsewhere.Count == 0;
}
