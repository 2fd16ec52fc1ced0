using System.Linq.Expressions;
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.People;

/// <summary>
/// The agency contractor, who is a shift rather than a wage.
/// </summary>
public static class ContractorRules
{
    /// <summary>The position whose hours the business cannot check. Contractors on this
    /// position have their own states - Approved automatically, Changed after approval,
    /// Not paid - and their own refusals.</summary>
    public const string RosteredPosition = "Rostered Contractor";

    /// <summary>Kept for the saved data and for anyone whose grant still carries it. Nothing
    /// chooses it any more.</summary>
    public const string ClientFundedPosition = "Client-funded Contractor";

    /// <summary>What a timesheet entry reads as, wherever the person has the rostered
    /// contractor position. Said once, here, so every word on that state agrees.</summary>
    public const string ApprovedWords = "Approved automatically · contractor";

    /// <summary>How the phrase reads when a sentence refuses an edit: the hours will not be
    /// entered because they will not be counted, and % is where that is read back. The same
    /// meaning as <see cref="ApprovedWords"/> read as a reason rather than a state, so the
    /// two cannot disagree.</summary>
    public const string NotPaidWords = "contractor, on the invoice the agency sends";

    /// <summary>How an agreement describes what it costs. Shared so the Agreement, the page
    /// that writes it, and the notice that traces it agree.</summary>
    public const string ChargeWords = "On the agency's invoice";

    /// <summary>The two agreement versions are written differently but mean the same
    /// thing, so there's one phrase for "the agency's invoice" and both are checked
    /// against it.</summary>
    public const string InvoiceWords = "on the agency's invoice";

    /// <summary>What a person's file says, wherever ₱ shows one: how they are paid, from
    /// their position rather than from what could once be chosen.</summary>
    public const string KeyWords = "Agency: a rostered contractor, not paid, on the invoice the agency sends";

    /// <summary>What the finder's card says about how a contractor is paid, in the words
    /// the one place for it uses. The tag on a person's own page says the same thing,
    /// which is what the two are checked against each other for.</summary>
    public const string CardTag = "Agency";

    /// <summary>
    /// Either the user type or the band makes a contractor. Both are checked so that the two ways
    /// of recording it are treated the same.
    /// </summary>
    public static bool IsContractor(UserType type, AuthorityLevel? band)
        => type == UserType.Contractor || band == AuthorityLevel.Contractor;

    /// <summary>
    /// The position name is compared after trimming and ignoring case, so " rostered contractor"
    /// still matches. The match counts only for someone who is already a contractor.
    /// </summary>
    public static bool IsRostered(UserType type, AuthorityLevel? band, string? position)
        => IsContractor(type, band)
        && string.Equals(position?.Trim(), RosteredPosition, StringComparison.OrdinalIgnoreCase);

    /// <summary>Registered without a distinct legal name is one person: there is only one
    /// name, and the preferred name is how they asked to be known. Each part falls back
    /// to the one the person registered under. The record keeps both, because the Agency
    /// signs the contract with one of them.</summary>
    public static string PersonName(string? first, string? last, string? preferredFirst, string? preferredLast)
        => $"{(string.IsNullOrWhiteSpace(preferredFirst) ? first : preferredFirst)?.Trim()} {(string.IsNullOrWhiteSpace(preferredLast) ? last : preferredLast)?.Trim()}".Trim();

    /// <summary>
    /// What the roster says, wherever it says it — page title, page description, a
    /// finder — rather than deciding it anywhere of its own, so the person and the
    /// agency company they work for can never both be on screen, nor either of them
    /// absent, on one row. Agreed 22/5/2026.
    /// </summary>
    /// <remarks>
    /// For a contractor who works for an organisation the organisation <i>is</i> the
    /// worker (<see cref="PersonNames.Of"/>), so their row carries the agency and nothing
    /// else can put a person's name on their line.
    /// </remarks>
    public static string DisplayName(
        string? first, string? last, string? preferredFirst, string? preferredLast,
        string? company, bool contractor, bool? isOrganization = null)
        => contractor && !string.IsNullOrWhiteSpace(company)
            ? company.Trim()
            : PersonNames.Of(first, last, preferredFirst, preferredLast, isOrganization, company);

    /// <summary>
    /// Paid means this hour is costed to wages (Sprint-8 Entity.estimatedRate → Sprint-18
    /// labour report). A kind has no reason to know who works in it, so the position has
    /// the last word: a role set not to be paid stays not paid on every kind.
    /// </summary>
    public static bool Paid(bool kindPaid, bool rosteredContractor) => kindPaid && !rosteredContractor;

    /// <summary>
    /// For the same reason, a rostered contractor never checks in on any kind.
    /// </summary>
    public static bool ChecksIn(bool kindChecksIn, bool rosteredContractor) => kindChecksIn && !rosteredContractor;

    /// <summary>You cannot clash with yourself: one contractor may work two places at once
    /// under <see cref="MultipleActivityRules"/>, so any <em>other</em> clash is genuine.
    /// Decided on the position, not on whether the person is a contractor, so an agency
    /// company cannot be recorded on an hour it could not open.</summary>
    public static bool ClashesWithItself(bool rosteredContractor) => !rosteredContractor;

    /// <summary>
    /// Though the timesheet says otherwise: a rostered contractor has no timesheet to
    /// approve (Sprint-18 Part B), so when an edit re-opens the day it must not come
    /// back as approved. The band question left with <see cref="ApprovedWords"/>: the
    /// position alone falls a member to Staff, and falling must still take a contractor
    /// out of contractor clothing.
    /// </summary>
    public static bool ChangedAfterTheFact(bool rosteredContractor) => rosteredContractor;

    /// <summary>
    /// What the roster counts: the people aren't every person - the support contractors,
    /// the founder and the client-funded are paid by someone else.
    /// </summary>
    /// <remarks>
    /// For EF that run server-side, e.g. in the User Management grid: <c>RoleId != 14</c>
    /// would hold whether or not the role is joined, while <c>Role.RoleName != "Client-funded
    /// Contractor"</c> is false for every user with no role at all (a missing row is NULL in
    /// SQL, not <c>!= 'x'</c>). Either one <i>alone</i> silently drops every NULL-role row
    /// from the set - the grid regression that shipped 15-02-2026 - so the name is read where
    /// the role is joined and the id where it is not.
    /// </remarks>
    public static readonly Expression<Func<User, bool>> NotClientFunded =
        u => !(u.Role != null ? u.Role.RoleName == ClientFundedPosition : u.RoleId == 14);

    /// <summary>
    /// Held to the rules that bind everyone else, which is why it can stand.
    /// </summary>
    /// <remarks>
    /// By the position rather than the band: in the older data the agency company is a
    /// Staff-band row, and it is the position above — not a kind, and not this band — that says
    /// what they are and how they are paid.  The band is read too, because a contractor can be
    /// given either and the difference must never be a reason to treat them differently.
    /// </remarks>
    public static readonly Expression<Func<User, bool>> Rostered = u =>
        u.Role != null
        && u.Role.RoleName == RosteredPosition
        && (u.UserType == UserType.Contractor || u.Role.AuthorityLevel == AuthorityLevel.Contractor);
}
