using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core;
using Raldalio.Core.Roster;

namespace EvtaRel.UI.Appointments.Own;

/// <summary>
/// The client's own-roster words, in one place (SCRIPT-VOICE, SCRIPT-COPY).
/// </summary>
public static class OwnRosterWords
{
    /// <summary>New Zealand culture, for the dates and the figures. One instance, not one per word:
    /// these run once per row of the rota.</summary>
    private static readonly System.Globalization.CultureInfo Nz = NzCulture.Nz;

    /// <summary>What approving means, for an approver who can then add the claim.</summary>
    public const string ApproveLine =
        "Approving says these hours were worked. The shifts on it are locked, and you can then add the claim to be paid.";

    /// <summary>
    /// What the client sees when their account cannot add the claim: approving is theirs, the claim
    /// is their manager's.
    /// </summary>
    public const string ApproveLineNoClaim =
        "Approving says these hours were worked. The shifts on it are locked, and your manager can "
        + "then add the claim so your contractor is paid.";

    /// <summary>Why a client sees no Record claim action on an approved invoice.</summary>
    public const string NoClaimLine =
        "Your account cannot add claims. Ask your manager to add the claim for this invoice.";

    /// <summary>
    /// Where the claim is added: the invoice in the To do list.
    /// </summary>
    public const string ClaimInToDoListLine =
        "To add the claim, open this invoice in your To do list.";

    /// <summary>What sending an invoice back does, for the person returning it.</summary>
    public const string ReturnLine =
        "Say what is not right. The contractor is told, and the shifts can be changed again.";

    /// <summary>Who can see an own roster.</summary>
    public const string NoLetInLine =
        "Only you can see this. Your contractors see their own shifts, and only once you give them a login.";

    /// <summary>
    /// The ownership and reach note, by the viewer's reach on the roster.
    /// </summary>
    public static (string Title, string Body) Note(ApptOwnRosterDto own) =>
        own.Reach switch
        {
            OwnRosterReach.Owner => ("Your own roster", "Private: only you and the people you share it with see the shifts you book with your contractors."),
            OwnRosterReach.ShareView => ($"Shared by {own.ClientFirst}",
                $"{own.ClientFirst} shares their own roster with you. You can look at it, not change it."),
            OwnRosterReach.ShareWrite => ($"Shared by {own.ClientFirst}",
                $"{own.ClientFirst} shares their own roster with you. You can book and change the shifts on it."),
            OwnRosterReach.Contractor => ($"{own.ClientFirst}'s roster", "You see your own shifts only."),
            _ => ($"Run by {own.ClientFirst}",
                $"{own.ClientFirst} runs their own roster and has not shared it with you, so only the organisation's shifts are shown."),
        };

    /// <summary>The note's tone: a warning when the viewer has no reach on the roster.</summary>
    public static string NoteTone(ApptOwnRosterDto own) =>
        own.Reach == OwnRosterReach.None ? "warn" : "info";

    /// <summary>
    /// The pattern puts the dollar sign in directly instead of using the culture's currency format,
    /// so every amount reads like "$1,234.50" whatever the symbol setting. Negatives take a leading
    /// minus, as "-$5.00".
    /// </summary>
    public static string Money(decimal amount) => amount.ToString("$#,##0.00", Nz);

    /// <summary>No amount shows as "No rate" rather than $0.00.</summary>
    public static string Money(decimal? amount) => amount is { } a ? Money(a) : "No rate";

    /// <summary>
    /// Exactly 1 is singular. The format drops trailing zeros, so 7.50 reads "7.5 hours", and 1.00
    /// counts as 1 because the decimal comparison ignores scale.
    /// </summary>
    public static string Hours(decimal hours) =>
        hours == 1 ? "1 hour" : hours.ToString("0.##", Nz) + " hours";

    /// <summary>One shift, in the words the rota itself is read with.</summary>
    public static string When(DateTime start, DateTime end) =>
        start.ToString("ddd d MMM", Nz) + ", " + SeriesRules.Span(start, end)
        + (end.Date > start.Date ? " (next day)" : "");

    /// <summary>
    /// Used for single dates, including the paid date in State.
    /// </summary>
    public static string Day(DateTime d) => d.ToString("d MMM yyyy", Nz);

    /// <summary>
    /// In the same year the first year is left out, as in "3 Mar to 16 Mar 2025". Across a year
    /// boundary both dates carry their own year.
    /// </summary>
    public static string Period(DateTime from, DateTime to) =>
        from.Year == to.Year
            ? from.ToString("d MMM", Nz) + " to " + to.ToString("d MMM yyyy", Nz)
            : Day(from) + " to " + Day(to);

    /// <summary>How often a shift repeats; nothing for a shift that does not.</summary>
    public static string Repeats(int everyWeeks) =>
        everyWeeks switch
        {
            <= 0 => "",
            1 => "Every week",
            _ => $"Every {everyWeeks} weeks",
        };

    /// <summary>The funding warning a booking check carried, appended to the booking message.
    /// Nothing when the booking is within funding or the check has no words for it.</summary>
    public static string MoveWarned(OwnBookCheckDto? check)
    {
        // A booking within funding shows no warning even when FundingWords has text, and a warning
        // with no words is dropped rather than shown empty.
        if (check is null || check.WithinFunding || string.IsNullOrWhiteSpace(check.FundingWords))
            return "";
        return " · 1 warning: " + check.FundingWords;
    }

    /// <summary>The repeating choices: does not repeat, then each of
    /// <see cref="OwnRosterRules.RepeatWeeks"/>.</summary>
    public static IReadOnlyList<(int Key, string Label)> RepeatChoices { get; } = new List<(int, string)>
    {
        (0, "Does not repeat"),
    }.Concat(OwnRosterRules.RepeatWeeks.Select(w => (w, Repeats(w)))).ToArray();

    /// <summary>The invoice's stage, for the page and the drawer head.</summary>
    public static string State(OwnInvoiceDto invoice, bool asClient, bool mayClaim = true) =>
        invoice.State switch
        {
            OwnInvoiceState.AwaitingApproval => asClient
                ? "Waiting for you to approve it"
                : "Sent: waiting for " + First(invoice.ClientName),
            OwnInvoiceState.Approved => asClient && mayClaim ? "Approved: add the claim" : "Approved: waiting for the claim",
            OwnInvoiceState.ReturnedForEdit => "Sent back",
            OwnInvoiceState.Claimed => invoice.Paid
                ? invoice.PaidOn is { } paidOn ? "Paid on " + Day(paidOn) : "Paid"
                : "Claimed: waiting for payment",
            _ => "",
        };

    /// <summary>The tone that goes with each stage.</summary>
    public static string StateTone(OwnInvoiceDto invoice) =>
        invoice.State switch
        {
            OwnInvoiceState.ReturnedForEdit => "err",
            OwnInvoiceState.Claimed when invoice.Paid => "ok",
            OwnInvoiceState.AwaitingApproval => "warn",
            _ => "",
        };

    /// <summary>The same thing shorter, for a list cell that has no room.</summary>
    public static string Stage(OwnInvoiceDto invoice) => invoice.State switch
    {
        OwnInvoiceState.AwaitingApproval => "Sent",
        OwnInvoiceState.Approved => "Approved",
        OwnInvoiceState.ReturnedForEdit => "Sent back",
        OwnInvoiceState.Claimed => invoice.Paid ? "Paid" : "Claimed",
        _ => "",
    };

    /// <summary>The figures the drawer leads with: hours first, then the amount and the GST.</summary>
    public static string Total(OwnInvoiceDto invoice) =>
        Hours(invoice.Hours) + ", " + Money(invoice.Amount)
        + (invoice.Gst > 0 ? ", includes GST of " + Money(invoice.Gst) : ", no GST");

    /// <summary>
    /// What a booking left out, for the message after it.
    /// </summary>
    public static string BookLeftOut(int skipped) => skipped switch
    {
        1 => "Booked, but 1 week was left out because the contractor is already booked then.",
        _ => $"Booked, but {skipped} weeks were left out because the contractor is already booked then.",
    };

    /// <summary>
    /// The singular and plural sentences differ in more than the noun, so each count takes a whole
    /// sentence. A count of 0 falls to the plural form, so callers should skip the message when
    /// nothing was left out.
    /// </summary>
    public static string ChangeLeftOut(int skipped) => skipped switch
    {
        1 => "Changed, but 1 later shift stayed as it was because it is on an invoice or the contractor is already booked then.",
        _ => $"Changed, but {skipped} later shifts stayed as they were because they are on an invoice or the contractor is already booked then.",
    };

    /// <summary>
    /// Only invoiced shifts are named as the reason here, unlike a change, which can also be
    /// stopped by a clash.
    /// </summary>
    public static string CancelLeftOut(int skipped) => skipped switch
    {
        1 => "Cancelled, but 1 later shift was not because it is on an invoice.",
        _ => $"Cancelled, but {skipped} later shifts were not because they are on an invoice.",
    };

    /// <summary>The message that hands a new sign-in over to the client, shown once.</summary>
    public static string SignInGiven(string name, string username, string password) =>
        $"{First(name)} can now sign in to Raldalio as {username} with the password {password}. "
        + "Give it to them yourself: it is shown only this once, and they choose their own when they first sign in.";

    /// <summary>
    /// Takes the first word of the trimmed name, splitting on spaces only. A null or blank name
    /// gives "them", so sentences such as the sign-in message still read.
    /// </summary>
    public static string First(string? fullName) =>
        string.IsNullOrWhiteSpace(fullName) ? "them" : fullName.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries)[0];
}
