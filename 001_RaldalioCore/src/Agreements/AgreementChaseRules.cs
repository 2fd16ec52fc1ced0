using Raldalio.Core.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Agreements;

/// <summary>
/// Where an agreement has got to, for chasing it: what to do about it, and how long since the
/// step counts from.
/// </summary>
public static class AgreementChaseRules
{
    /// <summary>The filter name for agreements not yet finalised.</summary>
    public const string NotFinalised = "Agreements not finalised";

    /// <summary>
    /// The step to do next with it, and when that step started; <c>null</c> for a document that
    /// is in none of the steps.
    /// </summary>
    /// <param name="status">Where the document is up to.</param>
    /// <param name="created">When it was generated.</param>
    /// <param name="published">When it was sent, when it has been.</param>
    /// <param name="signees">Every signature written, by whose side it was and when.</param>
    public static (AgreementChase Step, DateTime? Since)? Of(
        SaDocumentStatus status, DateTime created, DateTime? published,
        IEnumerable<(SaSigneeSide? Side, DateTime SignedAt)> signees)
    {
        // Only Draft and Published are chased. Every other status returns null, which callers read
        // as the agreement being in none of the steps.
        switch (status)
        {
            case SaDocumentStatus.Draft:
                // A draft counts from when it was generated. A generation date in or before 1900
                // gives a null start, so its day count is null too.
                return (AgreementChase.NotPublished, Dated(created));
            case SaDocumentStatus.Published:
                // The signees are materialised once because the two queries below each walk them.
                // A lazy sequence would otherwise be enumerated twice.
                var signed = signees.ToList();
                // Min over nullable values gives null when no signature is on that side, so a
                // missing side needs no separate test. The earliest signature for a side is the
                // one that counts.
                var person = signed.Where(s => s.Side == SaSigneeSide.Person).Select(s => (DateTime?)s.SignedAt).Min();
                var provider = signed.Where(s => s.Side == SaSigneeSide.Provider).Select(s => (DateTime?)s.SignedAt).Min();
                // Finalising is due only once both sides have signed. It counts from whichever
                // side signed last. For example, a person who signed on 2 March and a provider who
                // signed on 5 March give 5 March.
                if (person.HasValue && provider.HasValue)
                    return (AgreementChase.ToFinalise, Dated(person.Value > provider.Value ? person.Value : provider.Value));
                // Not signed counts from when it was published, and from the generation date
                // when there is no publish date.
                return (AgreementChase.NotSigned, Dated(published) ?? Dated(created));
            // Statuses beyond these two are past or outside the chase and are left off the
            // dashboard.
            default:
                return null;
        }
    }

    /// <summary>
    /// Whole days from the day a step started to <paramref name="today"/> — zero for a step that
    /// began today — or <c>null</c> where there is no date to count from.
    /// </summary>
    public static int? Days(DateTime? since, DateTime today)
        => since is { } start ? System.Math.Max(0, (today.Date - start.Date).Days) : null;

    /// <summary>
    /// The step a person is named by: "Not published", "Not signed", "To finalise".
    /// </summary>
    public static string Label(AgreementChase step) => step switch
    {
        AgreementChase.NotPublished => "Not published",
        AgreementChase.NotSigned    => "Not signed",
        _                           => "To finalise",
    };

    /// <summary>
    /// When the step is said to have started — the word the "started" column is headed with.
    /// </summary>
    public static string Started(AgreementChase step) => step switch
    {
        AgreementChase.NotPublished => "Generated",
        AgreementChase.NotSigned    => "Published",
        _                           => "Signed",
    };

    /// <summary>
    /// The filter name for a step: "Agreements not published" and so on.
    /// </summary>
    public static string Filter(AgreementChase step) => $"Agreements {Label(step).ToLowerInvariant()}";

    /// <summary>
    /// The counts of each step in one line, or <see cref="AllFinalised"/> when all are zero.
    /// </summary>
    public static string Split(int notPublished, int notSigned, int toFinalise)
        => notPublished + notSigned + toFinalise == 0
            ? AllFinalised
            : $"{notPublished} not published · {notSigned} not signed · {toFinalise} to finalise.";

    /// <summary>"Published 3 days ago", "Generated today" and so on.</summary>
    public static string AgoLine(AgreementChase step, int? days) => days switch
    {
        null => Started(step),
        0    => Started(step) + " today",
        1    => Started(step) + " 1 day ago",
        _    => Started(step) + " " + days + " days ago",
    };

    /// <summary>A date only where it is one — a date in or before 1900 stands for none.</summary>
    private static DateTime? Dated(DateTime? d) => d is { Year: > 1900 } ? d : null;

    /// <summary>The dashboard's label for having nothing outstanding at all.</summary>
    public const string AllFinalised = "Every agreement is finalised.";

    /// <summary>The steps, in the order a person is guided through them.</summary>
    public static readonly IReadOnlyList<AgreementChase> Steps =
    [
        AgreementChase.NotPublished, AgreementChase.NotSigned, AgreementChase.ToFinalise,
    ];
}
