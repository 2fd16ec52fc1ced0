/*
 * Holds what was read from a claim invoice PDF, how that page fits a client and payee, and what
 * the read can fill on a claim form. ClaimPrefillRules.Read takes the parsed page and its fit and
 * sorts each form field into filled or missing. It also collects notes and picks one overall
 * prefill state. TaxNumber reduces typed identifiers to a canonical form so two spellings of the
 * same number compare equal.
 */
using Raldalio.Core;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Core;

namespace Raldalio.Client.Import;

/// <summary>
/// Mutable holder for one page's reading. String fields stay null until set, while TextLines starts
/// as an empty list.
/// </summary>
public class ClaimInvoicePdf
{
  public bool IsInvoice { get; set; }
  public string RejectionReason { get; set; }

  public bool HasText { get; set; }
  public bool FromScan { get; set; }

  /* The payee on the page. */
  public string PayeeName { get; set; }
  public string GstNumber { get; set; }

  /* The client on the page. */
  public string ClientName { get; set; }
  public bool ClientNameUnlabelled { get; set; }
  public string NhiNumber { get; set; }

  public string Reference { get; set; }
  public string Email { get; set; }
  public string Mobile { get; set; }
  public string Address { get; set; }

  public string BankAccount { get; set; }
  public string AccountName { get; set; }

  public decimal? Total { get; set; }
  public bool? GstShown { get; set; }
  public DateTime? PeriodStart { get; set; }
  public DateTime? PeriodEnd { get; set; }
  public bool PeriodIsInvoiceDate { get; set; }

  public List<string> TextLines { get; set; } = new();
}

public record ClaimPayee(
  string Name,
  string IrdNumber,
  string PurposeLabel = null);

public record ClaimInvoiceFit(
  ClaimFitOutcome Outcome,
  string OtherClientName = null,
  IReadOnlyList<string> Warnings = null,
  int? MatchedPayeeIndex = null,
  string UnmatchedPayeeName = null,
  string MatchedPurpose = null,
  PayeeMatch PayeeMatchedBy = PayeeMatch.None,
  string OtherClientNhi = null,
  bool PurposeFromPayee = false)
{
  /* Fits, but with warnings. */
  public bool NeedsAnswer =>
    Outcome == ClaimFitOutcome.Fits && (Warnings?.Count ?? 0) > 0;
}

public static class TaxNumber
{
  /// <summary>
  /// Keeps only the digits and drops leading zeros, then accepts 7 to 9 digits; for example
  /// "012-345-678" gives "012345678", trimmed to "12345678", which is 8 digits and is returned.
  /// </summary>
  public static string Normalise(string text)
  {
    if (string.IsNullOrWhiteSpace(text)) return null;
    var digits = new string(
      text.Where(char.IsDigit).ToArray()).TrimStart('0');
    return digits.Length is 9 or 8 or 7 ? digits : null;
  }

  /// <summary>
  /// Two values that both fail to normalise are never the same, because a null result on the left
  /// returns false.
  /// </summary>
  public static bool Same(string a, string b)
  {
    var na = Normalise(a);
    return na != null && na == Normalise(b);
  }

  /// <summary>
  /// Drops everything but letters and digits and upper-cases the rest, so "abc 1234" becomes
  /// "ABC1234"; any length other than 7 gives null.
  /// </summary>
  public static string NormaliseNhi(string text)
  {
    if (string.IsNullOrWhiteSpace(text)) return null;
    var nhi = new string(
      text.Where(char.IsLetterOrDigit).ToArray()).ToUpperInvariant();
    return nhi.Length == 7 ? nhi : null;
  }
}

public static class ClaimPrefillRules
{
  public const string FundingPurpose = "Funding purpose";
  public const string PaidTo = "Paid to";
  public const string From = "From";
  public const string To = "To";
  public const string AmountAsInvoiced = "Amount as invoiced";
  public const string InvoiceNumber = "Invoice number";
  public const string AddressedTo = "Addressed to";
  public const string BankAccountOnInvoice = "Bank account on the invoice";

  public static PrefillOutcome None() => NoFile;

  /// <summary>
  /// What a dropped invoice fills on the claim form, field by field, as the seed fills it: the
  /// purpose and payee from the match, the rest from the page. No reading gives the empty
  /// outcome; a page that is not an invoice, or that fits another client, fills nothing. A payee
  /// on the page that matches none is named, with whether one may be added here.
  /// </summary>
  public static PrefillOutcome Read(ClaimInvoicePdf parsed, ClaimInvoiceFit fit, bool mayAddPayee, bool ownRecord)
  {
    if (parsed is null) return NoFile;
    // A page that was read but is not an invoice, or does not fit, gives Unreadable with empty
    // lists and null notes, unlike the None outcome for no file.
    if (!parsed.IsInvoice || fit is null || fit.Outcome != ClaimFitOutcome.Fits)
      return new(PrefillState.Unreadable, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>(), null);

    var filled = new List<string>();
    var missing = new List<string>();
    // Puts each label in exactly one of the two lists, and the call order below sets the order of
    // labels in both.
    void Field(string field, bool value) => (value ? filled : missing).Add(field);
    Field(FundingPurpose, fit.MatchedPurpose is not null);
    Field(PaidTo, fit.MatchedPayeeIndex is not null);
    Field(From, parsed.PeriodStart is not null);
    Field(To, parsed.PeriodEnd is not null);
    Field(AmountAsInvoiced, parsed.Total is not null);
    Field(InvoiceNumber, !string.IsNullOrWhiteSpace(parsed.Reference));
    // Counts as filled only when the fit has no warnings.
    Field(AddressedTo, ClientNamedOnPage(fit));
    Field(BankAccountOnInvoice, !string.IsNullOrWhiteSpace(parsed.BankAccount));

    var notes = new List<string>(fit.Warnings ?? Array.Empty<string>());
    // The payee note appears only when no payee matched but a name was read; its wording depends
    // on whether a payee may be added here and whether the record is the user's own.
    if (fit.MatchedPayeeIndex is null && !string.IsNullOrWhiteSpace(fit.UnmatchedPayeeName))
      notes.Add(mayAddPayee
        ? $"{fit.UnmatchedPayeeName.Trim()} is not paid from {(ownRecord ? "your" : "this client's")} funding yet. Add them as a payee, or pick who is paid."
        : $"{fit.UnmatchedPayeeName.Trim()} is not paid from {(ownRecord ? "your" : "this client's")} funding yet. Pick who is paid, or ask for them to be added.");
    if (parsed.PeriodIsInvoiceDate && parsed.PeriodStart is not null)
      notes.Add("The invoice gives one date, so it is read as the period. Check the dates.");

    // Checks run in a fixed order: nothing filled gives Unreadable even for a fitting page, then
    // warnings give Attention before completeness is weighed. All eight filled with no warnings
    // gives Read, and one missing gives Partial.
    var state = filled.Count == 0 ? PrefillState.Unreadable
      : fit.NeedsAnswer ? PrefillState.Attention
      : missing.Count == 0 ? PrefillState.Read : PrefillState.Partial;
    return new(state, filled, missing, Array.Empty<string>(), notes);
  }

  /// <summary>
  /// True exactly when the fit is Fits and NeedsAnswer is false.
  /// </summary>
  public static bool ClientNamedOnPage(ClaimInvoiceFit fit) =>
    fit.Outcome == ClaimFitOutcome.Fits &&
    (fit.Warnings == null || fit.Warnings.Count == 0);

  /// <summary>
  /// A single shared instance, returned both by None and by Read when no page was parsed.
  /// </summary>
  static readonly PrefillOutcome NoFile = new(
    PrefillState.None,
    Array.Empty<string>(),
    Array.Empty<string>(),
    Array.Empty<string>(),
    null);
}

public sealed record ClaimReadFieldRow(
  string Key,
  string Label,
  string Read,
  string Answer,
  ClaimReadVerdict Verdict);
