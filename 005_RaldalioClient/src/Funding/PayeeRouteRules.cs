using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Raldalio.Application.DTOs.Services;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using static Raldalio.Core.Funding.PaymentReviewRules;

namespace Raldalio.Client.Funding;

/// <summary>The choice as the page records it: the route, its title and when to pick it.</summary>
public sealed record PayeeRouteChoice(PayeeRoute Route, string Label, string Sub);

/// <summary>
/// One payee at a time, everywhere it is named and in how claims to it are reviewed.
///
/// <para><b>The whole application shares one definition of a payee.</b> A record for one person, a
/// company or a payroll bureau, a name, and money paid into an account. What each party is called
/// and what it is told is decided here and nowhere else, so a contractor never stops being a
/// contractor, a bureau's claims are not read as a person's, and a word that changes the record
/// used to decide where a claim waits lives in exactly one place.</para>
///
/// <para>Pure so the behaviour is tested without standing up the interface.</para>
/// </summary>
public static class PayeeRouteRules
{
    /// <summary>
    /// A body printed above the choice under "What kind of payee is this?". It states what finding
    /// an existing record drops into the form: it drops into <i>this</i> form and changes nothing on
    /// its own.
    /// </summary>
    public const string SearchNote = "On the register already, and their record fills this form in. Not on it, and this creates them.";

    /// <summary>The head line of a note that explains choosing a client as the payee.</summary>
    public const string SelfSub = "The client — paid back for what they have already paid";

    /// <summary>How a payee signs who signs as their company rather than in their own name.</summary>
    public const string SignAsCompany = "As the company";

    /// <summary>Routes in the order the choice is offered.</summary>
    public static readonly IReadOnlyList<PayeeRouteChoice> Choices =
    [
        new(PayeeRoute.Reimbursement, "Reimbursement account", "The client is paid back for what they have already paid."),
        new(PayeeRoute.PayrollBureau, "Payroll bureau", "The client employs their own support workers and a bureau runs the payroll. The bureau is paid, not the support workers."),
        new(PayeeRoute.IndependentContractor, "Independent contractor", "One person paid for the support they provide. Their IRD number is checked first."),
        new(PayeeRoute.Company, "Company", "A business paid for the support it provides. Its IRD number is checked first."),
    ];

    // ---- the record itself -------------------------------------------------------------

    /// <summary>What the provider calls this party, on every screen. The sentence varies around it.</summary>
    public static string Label(PayeeRoute route) => route switch
    {
        PayeeRoute.Reimbursement => "Reimbursement account",
        PayeeRoute.PayrollBureau => "Payroll bureau",
        PayeeRoute.IndependentContractor => "Independent contractor",
        PayeeRoute.Company => "Company",
        _ => "Payee",
    };

    /// <summary>Whether the party carries an IRD number at all, and so is checked and rated.</summary>
    public static bool CarriesIrd(PayeeRoute route) =>
        route is PayeeRoute.IndependentContractor or PayeeRoute.Company;

    /// <summary>One person, or a company. What the ACC-approved tick asks is being<i>somebody.</i></summary>
    public static bool IsContractor(PayeeRoute route) =>
        route is not (PayeeRoute.Reimbursement or PayeeRoute.PayrollBureau);

    /// <summary>The ACC rating is for somebody the provider pays, and a bureau is not one.</summary>
    public static bool IsRated(PayeeRoute route) => CarriesIrd(route);

    /// <summary>The user-facing claim can go to these. A bureau is a provider, and its claims are typed.</summary>
    public static bool IsInvoiceable(PayeeRoute route) => CarriesIrd(route);

    /// <summary>
    /// Whether choosing this route means splitting what was keyed apart. A contractor gives a name
    /// and a kind, a company gives a name and no kind, and a bureau gives a name and nothing else, so
    /// putting the whole string through "last then first" leaves a bureau with a surname and no first
    /// name. An existing record is edited as one string, so is left alone.
    /// </summary>
    /// <remarks>
    /// An existing record is split the same way, though it is one string. What needs keeping whole is
    /// a bureau's own name: splitting it leaves "Payroll" on the record. Checking a record is a
    /// contractor by its Kind was tried first, but a person kind is derived as Sole trader or
    /// Partnership precisely because neither field is asked for, and then a full name found in the
    /// directory was glued back together and saved over itself.
    /// </remarks>
    public static bool SplitsToIrd(PayeeRoute route, bool? existingIsPerson) => route switch
    {
        PayeeRoute.IndependentContractor => existingIsPerson ?? true,
        PayeeRoute.Company               => existingIsPerson ?? false,
        _                                => false,
    };

    /// <summary>
    /// Whether a contractor asks the question a company does not answer: is this the work they do?
    /// A bureau is not one, so the ACC-approved tick and the declaration below are not asked of it.
    /// An existing record is judged by its kind, as a plain string is treated as a new one.
    /// </summary>
    public static bool NeedsDeclaration(PayeeRoute route, bool? existingIsPerson) => route switch
    {
        PayeeRoute.IndependentContractor => existingIsPerson ?? true,
        PayeeRoute.Company               => existingIsPerson ?? false,
        _                                => false,
    };

    /// <summary>
    /// What a route makes a new record of it into. A payroll bureau is a company: it is not a person
    /// and it is not a reimbursement account, so the provider as principal is the only honest
    /// description of it. <see langword="null"/> means no new record is made of this route.
    /// </summary>
    public static PayeeKind? KindOf(PayeeRoute route) => route switch
    {
        PayeeRoute.IndependentContractor => PayeeKind.Person,
        PayeeRoute.Company               => PayeeKind.Company,
        PayeeRoute.PayrollBureau         => PayeeKind.ServiceProvider,
        _                                => null,
    };

    /// <summary>The word for the payee beside the route's own name. Singular, lower case.</summary>
    public static string Noun(PayeeRoute route) => route == PayeeRoute.Company ? "company" : "contractor";

    // ---- words -------------------------------------------------------------

    /// <summary>The heading above the IRD search field.</summary>
    public static string SearchTitle(PayeeRoute route) =>
        route == PayeeRoute.Company ? "The company's IRD number" : "The contractor's IRD number";

    /// <summary>
    /// The create row's name. It is what the button creates, so it has to name the right thing: this
    /// used to read "creates a person", which was wrong for the default route's own payee.
    /// </summary>
    public static string CreateLabel(PayeeRoute route, string irdAsPrinted) =>
        $"Create a new {Noun(route)} with IRD {irdAsPrinted}";

    /// <summary>The line under the create row. A bureau is already a name, so is not "added" to anything.</summary>
    public static string CreateSub(PayeeRoute route) =>
        route == PayeeRoute.Company
            ? "No party on this provider's register holds this number. Its legal name, a contact and an address are added below."
            : "No party on this provider's register holds this number. Their name, a contact and an address are added below.";

    /// <summary>
    /// The note under a match whose kind does not fit the route, or <c>null</c> when it fits. What
    /// it says shows who is wasting their time picking the other route: naming the anyway lets a
    /// contractor be set up by picking the reimbursement account.
    /// </summary>
    public static string? KindMismatch(PayeeRoute route, bool foundIsCompany) =>
        (route == PayeeRoute.Company) == foundIsCompany ? null :
        foundIsCompany ? "on the register as a company, not a contractor"
                       : "on the register as an independent contractor, not a company";

    /// <summary>The default name above the details a fresh route's payee is added with.</summary>
    public static string NewName(PayeeRoute route) => route switch
    {
        PayeeRoute.IndependentContractor => "New independent contractor",
        PayeeRoute.Company               => "New company",
        PayeeRoute.PayrollBureau         => "New payroll bureau",
        _                                => string.Empty,
    };

    /// <summary>The small note under the default name, which hid the field behind the blur until it was read.</summary>
    public static string NewSub(PayeeRoute route) => route == PayeeRoute.PayrollBureau
        ? "The client employs their own support workers and the bureau runs the payroll. Created with this arrangement."
        : "Created with this arrangement, from what you enter below";

    /// <summary>
    /// The client as the register keys them: the last name and the first initial, in upper case.
    /// Where one of the two is missing, the other stands alone.
    /// </summary>
    public static string ClientParticulars(string? firstName, string? lastName)
    {
        // Null names are treated as empty and trimmed, so a missing or blank part never leaves a
        // stray space or throws on indexing.
        var last = (lastName ?? string.Empty).Trim();
        var first = (firstName ?? string.Empty).Trim();
        // With no last name the first name stands alone in full, not reduced to an initial: "ann"
        // becomes "ANN".
        if (last.Length == 0)
        {
            return first.ToUpperInvariant();
        }
        // Only the first character of the first name is kept, after trimming, so "Smith" and "
        // john " give "SMITH J". Upper-casing uses the invariant culture, so the result does not
        // change with the user's locale.
        return first.Length == 0 ? last.ToUpperInvariant() : $"{last} {first[0]}".ToUpperInvariant();
    }

    // ---- review --------------------------------------------------------------
    /// <summary>
    /// The first line under a payee in a list: who the payee is, or pre-funding when they have not
    /// been chosen yet. Written once rather than once per page, so the two pages cannot drift apart.
    /// </summary>
    public static string PayeeLine(string? payee, string? place)
    {
        // Whitespace counts as not chosen, so a payee name of spaces reads as pre-funding rather
        // than as a blank line.
        if (string.IsNullOrWhiteSpace(payee))
        {
            return "Payee not chosen — pre-funding";
        }
        // The place is appended after a middle dot only when it has text; otherwise the payee is
        // returned as given, untrimmed.
        return string.IsNullOrWhiteSpace(place) ? payee! : $"{payee} · {place}";
    }

    /// <summary>
    /// A sentence under the create form, naming the payee <i>and how</i> they are reviewed, in the
    /// language of the route, or <c>null</c> when the payee is not chosen.
    ///
    /// <para>
    /// It said how a company or a contractor is checked, which is not how a bureau is reviewed, so it
    /// now follows the configured rule rather than the kind of payee.
    /// </para>
    /// </summary>
    public static string? ClaimOutcome(string? payee, ClaimReviewRule rule, decimal? limit, ClaimReviewPeriod? period)
    {
        // No sentence is written for an unchosen payee, and callers rely on null to hide the line.
        if (string.IsNullOrWhiteSpace(payee))
        {
            return null;
        }
        // Trimmed so the name sits cleanly inside the sentence even when it was keyed with spaces.
        var name = payee.Trim();
        // A limit rule with no limit, or a zero or negative one, has no figure to quote, so it
        // falls through to the general wording along with any other rule. A missing period is read
        // as monthly, so the limit sentence always names one.
        return rule switch
        {
            ClaimReviewRule.RandomOnly =>
                $"Claims to {name} usually go straight to the payment queue, but any claim may still be reviewed at random to check their invoices have not changed.",
            ClaimReviewRule.LimitThreshold when limit is > 0 =>
                $"This claim may be reviewed before it is paid — claims that take {name} over ${limit.Value:N0} for the {PeriodNoun(period ?? ClaimReviewPeriod.Monthly)} are, and others may be checked at random.",
            _ =>
                $"This claim may be reviewed before it is paid. Claims to {name} are checked, but it remains the client's responsibility that a claim is correct and within the funding guidelines.",
        };
    }

    /// <summary>
    /// The line that says the entire-agreement sweep also writes an accrual claim, or <c>null</c>
    /// when there is none to write. Shown so the provider is never surprised by the second claim.
    /// </summary>
    /// <remarks>
    /// Newly invoiced money accrues as it goes, like any other invoice: what was already invoiced and
    /// sits on an open claim is not written again. When nothing has been invoiced there is no basis
    /// for a figure, so the line names the percentage and says the sum is known on posting.
    /// </remarks>
    public static string? AccrualLine(FundingPurpose purpose, decimal? invoiced, decimal? accrualPercentage) =>
        purpose != FundingPurpose.EntireAgreement || accrualPercentage is not > 0 ? null :
        invoiced is not > 0 ? $"It also writes an accrual claim at {accrualPercentage.Value.ToString("0.##", CultureInfo.InvariantCulture)}% of the amount, set aside and paid to the provider." :
            $"It also writes an accrual claim of {FundingText.Cents(Math.Round(invoiced.Value * accrualPercentage.Value / 100m, 2))} — {accrualPercentage.Value.ToString("0.##", CultureInfo.InvariantCulture)}% set aside, paid to the provider.";

    /// <summary>
    /// The warning under the invoice number when an open claim to this payee has the same one, or
    /// <c>null</c> when there is none. Adding it then holds the new claim for review, so the provider
    /// has to know before they add it.
    /// </summary>
    public static string? SameInvoiceLine(string reference, IReadOnlyList<ServiceClaimListDto> claims) =>
        claims.Count == 0 ? null :
        $"Invoice number {reference} is already claimed to this payee ({Described(claims)}). "
        + "Check it is not the same invoice. Adding it holds the new claim for review as a likely duplicate.";

    /// <summary>What a matched claim is described as, in one place so the two warnings cannot drift apart.</summary>
    private static string Described(IReadOnlyList<ServiceClaimListDto> claims) =>
        claims.Count == 1 ? One(claims[0]) :
            $"{claims.Count} claims: " + string.Join("; ", claims.Take(3).Select(One)) + (claims.Count > 3 ? $"; and {claims.Count - 3} more" : string.Empty);

    /// <summary>One matched claim: its id, its dates, its amount and its status.</summary>
    private static string One(ServiceClaimListDto c) =>
        $"claim {c.Id}, {FundingText.Day(c.ClaimStartDate)} to {FundingText.Day(c.ClaimEndDate)}, {FundingText.Cents(c.Amount)}, {c.StatusDisplay}";

    /// <summary>
    /// The line for a claim already held on a matched invoice number. It is held for review while it
    /// matches an open claim; once every match has gone, the provider may proceed. <c>claims</c> is
    /// what is <i>still</i> open now, which is what decides it.
    /// </summary>
    public static string HeldDuplicateLine(string reference, IReadOnlyList<ServiceClaimListDto> claims) =>
        claims.Count == 0
            ? "No other claim has invoice number " + reference + " to this payee now: the one it matched has since been deleted or denied."
            : claims.Count == 1
                ? "It matches " + Described(claims) + "."
                : $"It matches {claims.Count} claims: " + string.Join("; ", claims.Take(3).Select(One)) + (claims.Count > 3 ? $"; and {claims.Count - 3} more." : ".");
}
