using System.Globalization;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Core;

namespace Raldalio.Client.Policies;

/// <summary>
/// The words and the two lines of fact behind <see cref="PolicyReaderPage"/>: the titles, the empty states, what counts as
/// one of our policies and what counts as a resource, and the line that names who approved the words and who wrote them.
/// </summary>
/// <remarks>
/// Kept out of the page so the page owns the view rather than the policy: a reader of the words is read only. New Zealand
/// English throughout, and in the voice of someone sitting across the desk, because this is the page a support officer reads
/// aloud when someone asks what a policy says.
/// </remarks>
public static class PolicyReaderRules
{
    // ---- The words ----

    /// <summary>
    /// The button that opens the exact words the Open button opens - the one PDF of the policy, signed, full size. Same words
    /// as the editor and the drawer use, because it is the one thing a person means by them.
    /// </summary>
    public const string OpenTheFile = "Open the file";

    /// <summary>Why the policy is not readable - the one reason that is not the list's to solve.</summary>
    public const string NotReadable =
        "This policy is not one you can read. It may have been changed, or it is not for your position.";

    /// <summary>The one reason that is not the page's to fix: a policy signed off before its first web text was recorded.</summary>
    public const string NotInRaldalioYet =
        "This policy's words are not in Raldalio yet. Ask the people who look after your policies when it will be ready to read.";

    /// <summary>
    /// The tag above the list: how many are live and that they are read only, or just read only when there is no count.
    /// </summary>
    public static string Meta(int? count)
    {
        // A null count is the only way to get the bare tag; zero still reads "0 live · read only".
        if (count is not { } n)
        {
            return "Read only";
        }

        // The count is written as a plain number, so 1200 reads "1200 live" with no separator.
        return $"{n} live · read only";
    }

    /// <summary>
    /// The heading of the empty list: saying that there is no match reads as though the information is missing, which is never
    /// true here - the list only ever holds policies ready to show.
    /// </summary>
    public static string EmptyTitle(string query) => string.IsNullOrWhiteSpace(query)
        ? "No policies have been shared with you yet"
        : "No policy matches that search";

    /// <summary>
    /// What to do about an empty list: who decides what is here, or what the search reads.
    /// </summary>
    public static string EmptyNote(string query) => string.IsNullOrWhiteSpace(query)
        ? "A policy shows here once it is live and the people who look after your policies share it with you."
        : "The search reads each policy's title and its words. Try fewer or other words.";

    /// <summary>
    /// The cell beside a row in the list: the version of ours for a policy, who wrote it for a resource. A resource has no
    /// version of ours, so it names who wrote the words instead.
    /// </summary>
    public static string VersionCell(PolicyReadRowDto r) =>
        r.IsResource ? "Written by " + r.WrittenBy : "Version " + r.Version.ToString(CultureInfo.InvariantCulture) + (r.HasText ? "" : " · not ready to read");

    /// <summary>A date on the page: day, month and year, the way New Zealand writes one (24 Jul 2026).</summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    /// <summary>The next date one of them is looked at, on the page: as required reads better than no date at all.</summary>
    public static string Review(DateTime? d) => d is { } date ? date.ToString("MMM yyyy", Nz) : "As required";

    /// <summary>
    /// The cell beside a row in the list: when a policy comes up to look at again. A resource is not looked at again on any
    /// clock - someone updates it when the world does - so its cell says nothing rather than inventing a date.
    /// </summary>
    public static string ReviewCell(PolicyReadRowDto r) =>
        r.IsResource ? "" : Review(r.NextReview);

    /// <summary>The filter's two chips, named exactly as the two things a row's tag names: policies are approved, resources are written.</summary>
    public static string KindWord(PolicyReadRowDto r) => r.IsResource ? "Resources" : "Policies";

    /// <summary>
    /// Who wrote a resource, said where a policy's owner is said - but apologetically, because a resource is not ours and the
    /// page should be honest about that without being hostile.
    /// </summary>
    public static string ResourceLine(PolicyReadRowDto r) =>
        "Written by " + r.WrittenBy + ". It is not one of our policies: it is kept here for you to read.";

    // ---- The tag and the head line ----

    /// <summary>
    /// The tag on a row: the version for a policy, because a version is what a person keeps and asks for. A resource shows no
    /// number, because a resource has none.
    /// </summary>
    public static string Tag(PolicyReadRowDto r) =>
        r.IsResource ? "Resource" : "Version " + r.Version.ToString(CultureInfo.InvariantCulture) + " · live";

    /// <summary>
    /// The line above the words: what kind of policy this is, which area it is about, when it went live, and when its next
    /// review falls.
    /// </summary>
    public static string HeadLine(PolicyReadRowDto r) => r.IsResource
        ? "Resource · " + r.Area + " · written by " + r.WrittenBy
        : $"Policy · {r.Area} · live from {Day(r.LiveFrom)} · next review {(r.NextReview is null ? "as required" : Review(r.NextReview))}";

    /// <summary>
    /// The line that names who approved the words and when: a board or the shareholders are "the" board or shareholders, the
    /// decision reference follows in brackets when one was recorded, and the live date is added when it differs from the day
    /// of approval.
    /// </summary>
    public static string Approval(PolicyReadDto p)
    {
        // Only the exact spellings "Board" and "Shareholders" gain "the"; any other approver, or a
        // differently cased one, is written as stored.
        var by = p.ApprovedBy is "Board" or "Shareholders" ? "the " + p.ApprovedBy : p.ApprovedBy;
        // An empty or null decision reference adds no brackets, so a line never ends in "()".
        var line = "Approved by " + by + ", " + Day(p.ApprovedOn)
            + (p.DecisionRef is { Length: > 0 } decision ? " (" + decision + ")" : "");

        // Compared by date alone, so a policy approved and made live on the same day at different
        // times gets no live-from tail.
        return p.Policy.LiveFrom.Date != p.ApprovedOn.Date
            ? line + " · live from " + Day(p.Policy.LiveFrom)
            : line;
    }

    /// <summary>
    /// Every date on the page goes through this one culture, so month names stay the same whatever
    /// the browser's own culture is.
    /// </summary>
    static readonly CultureInfo Nz = NzCulture.Nz;
}
