namespace Raldalio.Application.Help;

/// <summary>
///   A single piece of text on a guide screen, either as prose (<paramref name="Html"/>) or as one of the
///   guide's lines, a topic or an action to take (<paramref name="Go"/>), with its <paramref name="Label"/>.
/// </summary>
public sealed record HelpPiece(string Html, string Go, string Label);

/// <summary>
///   One group of text on a guide screen: a heading, links to related lines, then the explanatory notes.
///   <see cref="Id"/> is the section's anchor within the page so a search result can bring its reader
///   to that part directly.
/// </summary>
public sealed record HelpSection(
    string Id,
    string Centre,
    string Heading,
    IReadOnlyList<string> Leads,
    string Text);

/// <summary>One run of a shown line: its words, and whether the search matched it.</summary>
/// <remarks>A line is divided into runs rather than left whole so that the matched words can be shown
/// and announced as the match they are; the plain words go as their own runs.</remarks>
public readonly record struct HelpMatchPart(string Text, bool Marked);

/// <summary>One match: the guide screen, the line shown for it (its words divided ready for emphasis), and what the line is.</summary>
/// <param name="Snippet">True when the match was a matched run of words cut out of longer text rather than the whole line.</param>
public sealed record HelpSearchHit(HelpGuide Guide, IReadOnlyList<HelpMatchPart> Title,
    string Where, IReadOnlyList<HelpMatchPart> Line, bool Snippet);

/// <summary>
///   What a search of the help turned up, apart: matches on the guide screen the user was already
///   reading (<paramref name="Here"/>), and matches elsewhere (<paramref name="Elsewhere"/>).
///   <paramref name="Near"/> marks the matches as near rather than exact.
/// </summary>
public sealed record HelpSearchResult(string Words, IReadOnlyList<HelpSearchHit> Here, IReadOnlyList<HelpSearchHit> Elsewhere, bool Near = false)
{
    /// <summary>The result of a question with no matches at all.</summary>
    public static readonly HelpSearchResult None = new(string.Empty, [], []);

    /// <summary>
    /// Total across both groups, so a caller can tell an empty search without checking each list.
    /// On None it is zero, since both lists are empty. Here and Elsewhere are counted separately
    /// rather than merged, and the total does not look at Near; near matches count just as exact
    /// ones do. Example: two hits on the open page and three elsewhere give 5.
    /// </summary>
    public int Count => Here.Count + Elsewhere.Count;
}
