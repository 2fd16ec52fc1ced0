using System.Globalization;
using System.Text;

namespace Raldalio.Core.Funding;

/// <summary>Rules for a direct-credit run: its bank lines, the checks before export, and the bank file itself.</summary>
public static class DirectCreditRules
{
    public const string MadeInPc3 = "Made in PC3";

    public const string IrdAccount = "03-0049-0001100-027";
    public const string IrdAccountName = "Inland Revenue Department";

    /// <summary><c>DCS-</c> plus the run's timestamp, to the second.</summary>
    public static string ReferenceFor(DateTime ranAt) => "DCS-" + ranAt.ToString("yyyyMMdd-HHmmss", CultureInfo.InvariantCulture);

    /// <summary>
    /// The date uses day-month-year order with hyphens, so the name holds no slashes.
    /// </summary>
    public static string FileNameFor(DateTime processingDate) => "DirectCreditSchedule " + processingDate.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture) + ".csv";

    /// <summary>Shows the old system's file name in plain words.</summary>
    public static string FileWords(string fileName) => fileName == MadeInPc3 ? "Made in the old system" : fileName;

    /// <summary>
    /// Collapse a run's claims into bank lines: one per line key, with claims that carried on
    /// after their own lines, plus one IRD line for every claim with a withheld share.
    /// </summary>
    public static IReadOnlyList<DirectCreditLine> Lines(IEnumerable<DirectCreditClaim> claims)
    {
        // The claims are read twice, once for the lines and once for the IRD lines, so a one-pass
        // sequence is materialised first.
        IReadOnlyList<DirectCreditClaim> all = claims as IReadOnlyList<DirectCreditClaim> ?? claims.ToList();
        List<DirectCreditLine> lines = new();
        Dictionary<string, int> ownIndex = new(StringComparer.Ordinal);
        // Claims with their own line come before carried-on claims, so a carried-on claim finds
        // its target line already made and adds to it. The sort is stable, so input order holds
        // within each group.
        foreach (DirectCreditClaim c in all.OrderBy(x => x.CarriedOnKey == null ? 0 : 1))
        {
            string key = LineKey(c);
            if (ownIndex.TryGetValue(key, out int at))
            {
                DirectCreditLine old = lines[at];
                // Each merge is rounded to cents. The party, account, particulars and reference
                // stay as the first claim on the line gave them.
                lines[at] = old with { Amount = decimal.Round(old.Amount + c.ToTheParty, 2), ClaimCount = old.ClaimCount + 1, ClaimIds = [.. old.ClaimIds, c.ClaimId] };
            }
            else
            {
                ownIndex[key] = lines.Count;
                // An internal line never carries a bank account or account name, which keeps it
                // from becoming a bank row.
                lines.Add(new DirectCreditLine(key, PartyPaid(c), c.Route, c.Route == DirectCreditRoute.Internal ? null : c.BankAccount,
                    c.Route == DirectCreditRoute.Internal ? null : c.BankAccountName, c.Particulars, c.Code, c.BankReference, c.ToTheParty, 1, [c.ClaimId]));
            }
        }
        // every withheld share is its own bank line, paid to IRD
        foreach (DirectCreditClaim c in all.Where(x => x.WithheldToIrd > 0m))
            lines.Add(new DirectCreditLine("ird:" + c.ClaimId, "IRD — " + c.PayeeName, DirectCreditRoute.Ird,
                IrdAccount, IrdAccountName, c.IrdParticulars, c.IrdCode, c.BankReference, c.WithheldToIrd, 1, [c.ClaimId]));
        return lines;
    }

    /// <summary>
    /// Anything but letters and digits is dropped, so "12-A b" becomes "12Ab". Null and empty both
    /// give an empty string.
    /// </summary>
    public static string Clean(string? value) => string.IsNullOrEmpty(value) ? string.Empty : new string(value.Where(char.IsLetterOrDigit).ToArray());

    /// <summary>The bank reference is the arrangement's reference, or the invoice number on request when there is one.</summary>
    public static string PayeeReference(string arrangementReference, bool invoiceNumberAsReference, string? invoiceNumber) =>
        !invoiceNumberAsReference || string.IsNullOrWhiteSpace(invoiceNumber) ? arrangementReference : invoiceNumber!;

    /// <summary>The carried-on key when the claim has one, otherwise the claim's own key.</summary>
    public static string LineKey(DirectCreditClaim c) => c.CarriedOnKey ?? OwnLineKey(c);
    /// <summary>
    /// The reference is part of the key only when the invoice number is the reference and the route
    /// is the client's account. Each distinct reference then gets its own line and is not summed
    /// into one. Example: doc:12:pi:- for a claim with no payment information.
    /// </summary>
    public static string OwnLineKey(DirectCreditClaim c) => (c.Route == DirectCreditRoute.Ird ? "ird:" : string.Empty) + "doc:" + c.ServiceDocumentId.ToString(CultureInfo.InvariantCulture) + ":pi:" + (c.PaymentInformationId?.ToString(CultureInfo.InvariantCulture) ?? "-") + (c.InvoiceNumberAsReference && c.Route == DirectCreditRoute.ClientsAccount ? ":ref:" + c.BankReference : string.Empty);

    /// <summary>Tax year codes run <c>INC ddMMyyyy</c> to the 31st of March.</summary>
    public static string IrdTaxYearCode(DateTime today) => "INC " + new DateTime(today.Month >= 4 ? today.Year + 1 : today.Year, 3, 31).ToString("ddMMyyyy", CultureInfo.InvariantCulture);

    /// <summary>Who a bank line pays: the client for the client's account, IRD in the payee's name for a withheld share, otherwise the payee.</summary>
    public static string PartyPaid(DirectCreditClaim c) =>
        c.Route == DirectCreditRoute.ClientsAccount ? c.ClientName : c.Route == DirectCreditRoute.Ird ? "IRD — " + c.PayeeName : c.PayeeName;

    /// <summary>The party paid, followed by the particulars when there are any.</summary>
    public static string BankRowLabel(DirectCreditClaim c) =>
        string.IsNullOrWhiteSpace(c.Particulars) ? PartyPaid(c) : PartyPaid(c) + " · " + c.Particulars;

    public static string RouteWord(DirectCreditRoute route) => route switch { DirectCreditRoute.PayeeDirect => "Direct to them", DirectCreditRoute.ClientsAccount => "Client's account", DirectCreditRoute.Ird => "IRD", _ => "Internal" };
    public static string RouteSub(DirectCreditRoute route) => route switch { DirectCreditRoute.PayeeDirect => "their own account", DirectCreditRoute.ClientsAccount => "through the provider", DirectCreditRoute.Ird => "withheld in the contractor's name", _ => "no bank row" };
    public static IReadOnlyList<DirectCreditLine> BankRows(IEnumerable<DirectCreditLine> lines) => lines.Where(l => l.ProducesBankRow).ToList();
    public static decimal Total(IEnumerable<DirectCreditLine> lines) => decimal.Round(lines.Sum(l => l.Amount), 2);

    /// <summary>The distinct parties paid directly or through the client's account — IRD rows are left out.</summary>
    public static IReadOnlyList<string> PartiesPaid(IEnumerable<DirectCreditLine> lines) =>
        lines.Where(l => l.Route is DirectCreditRoute.PayeeDirect or DirectCreditRoute.ClientsAccount).Select(l => l.PartyPaid).Distinct(StringComparer.OrdinalIgnoreCase).ToList();

    /// <summary>
    /// Worth a look before the bank gets the file: a changed bank account, a payee being paid for
    /// the first time, and one client on several rows. Each is a prompt, not a block.
    /// </summary>
    public static IReadOnlyList<DirectCreditFlag> Flags(IReadOnlyList<DirectCreditClaim> claims, IReadOnlyList<DirectCreditLine> lines, IReadOnlyDictionary<int, PayeeHistory> history, DateTime today)
    {
        List<DirectCreditFlag> flags = [];
        ILookup<string, DirectCreditClaim> byLine = claims.ToLookup(LineKey);
        foreach (DirectCreditLine line in lines.Where(l => l.ProducesBankRow && l.Route != DirectCreditRoute.Ird))
        {
            // A line takes its payee history from its first claim. When that claim has no payment
            // information, or no history is held for it, the line gets no flags.
            int? payment = byLine[line.Key].FirstOrDefault()?.PaymentInformationId;
            if (payment is not int p || !history.TryGetValue(p, out PayeeHistory? h)) continue;

            if (h.AccountChangedOn is DateTime changed)
            {
                flags.Add(new DirectCreditFlag(line.PartyPaid + "'s bank account changed " + Raldalio.Core.Time.NzStamp.ToStamp(changed, "d MMM yy"),
                    $"Changed by {h.ChangedBy ?? "somebody"}, {Ago((today.Date - changed.Date).Days)}. "
                    + (h.PhonedOn is DateTime phoned
                        ? PaymentReviewRules.PhoneConfirmedMeta(h.PhonedBy, Ago((today.Date - phoned.Date).Days)) + "."
                        : "Check " + (line.BankAccount ?? "the account") + " against a bank deposit slip or statement from them, or phone them on the number already on their record. Not against the email that asked for the change: whoever sent it chose both."),
                    line.Amount, DirectCreditFlagTone.Bad, "Payment details ›",
                    "Open " + line.PartyPaid + "'s payment information record, where the account and its history live", p));
            }
            if (h.NeverPaid)
            {
                // The withheld IRD line is keyed "ird:" plus a claim id, not "ird:" plus this
                // line's key. The lookup finds it only when the two strings happen to match.
                DirectCreditLine? ird = lines.FirstOrDefault(l => l.Key == "ird:" + line.Key);
                flags.Add(new DirectCreditFlag("First payment to " + line.PartyPaid, "No payment has tested this account."
                    + (ird is null ? string.Empty : " They asked to be paid in two parts, and the part paid to IRD in their name at their own rate is a second row — " + Money(ird.Amount) + " — so that split has never run for them either."),
                    line.Amount, DirectCreditFlagTone.Warn, "Payment details ›", "Open " + line.PartyPaid + "'s payment information record", p));
            }
        }

        // One client on more than one row.
        foreach (IGrouping<int, DirectCreditClaim> clientRun in claims.Where(c => c.Route != DirectCreditRoute.Ird).GroupBy(c => c.ServiceClientId).Where(g => g.Select(LineKey).Distinct().Count() > 1))
        {
            List<DirectCreditClaim> those = clientRun.ToList();
            List<IGrouping<string, DirectCreditClaim>> rows = those.GroupBy(LineKey).ToList();
            IEnumerable<string> kinds = rows.Select(row =>
            {
                List<string> purposes = row.Select(c => c.Purpose.ToLowerInvariant()).Distinct().ToList();
                // This sums the invoiced amount, not the amount paid to the party, so it can
                // differ from the line amounts.
                decimal sum = decimal.Round(row.Sum(c => c.Invoiced), 2);
                string count = row.Count() == 1 ? string.Empty : $" over {row.Count()} claims";
                return $"{row.First().PayeeName}, {string.Join(" and ", purposes)} {Money(sum)}{count}";
            });
            flags.Add(new DirectCreditFlag($"{those[0].ClientName} is on {rows.Count} rows", string.Join(" · ", kinds) + ". Read the invoices rather than the total.",
                decimal.Round(those.Sum(c => c.Invoiced), 2), DirectCreditFlagTone.Plain,
                "The client ›", "Open " + those[0].ClientName + "'s Funding tab", default, clientRun.Key));
        }
        return flags;
    }

    public static string NothingUnusual(int claims, int bankRows, decimal bankTotal) =>
        $"No changed accounts, no first payments and no client on more than one row. {claims} claims, {bankRows} bank rows, {Money(bankTotal)}.";

    /// <summary>
    /// Returns null when export may go ahead, otherwise the first reason against it. The checks run
    /// in order: provider account, then blank accounts, then negative amounts.
    /// </summary>
    public static string? RefuseExport(string providerAccount, IReadOnlyList<DirectCreditLine> bankRows)
    {
        if (string.IsNullOrWhiteSpace(providerAccount))
            return "The bank file cannot be made until the provider's own bank account is recorded in Funding › Contractors, on the provider's record. Ask Finance or a tenant administrator to add it.";

        List<string> blank = bankRows.Where(l => string.IsNullOrWhiteSpace(l.BankAccount)).Select(l => l.PartyPaid).Distinct().ToList();
        if (blank.Count > 0)
            return "No bank account is recorded for " + string.Join(", ", blank) + ". A file with a blank account is one the bank cannot process — add the account on the payment information record, then make the file again.";

        // Only the first negative row is reported.
        DirectCreditLine? negative = bankRows.FirstOrDefault(l => l.Amount < 0m);
        return negative is null ? null : CreditApplyRules.NegativeRow(negative.PartyPaid, negative.Amount);
    }

    public static byte[] WriteBankFile(IReadOnlyList<DirectCreditLine> bankRows, string providerAccount, string statementNarration, DateTime processingDate)
    {
        // Headerless: the columns are identified by position.
        StringBuilder sb = new();
        foreach (DirectCreditLine c in bankRows)
        {
            sb.Append(Csv("Direct Credit")).Append(',');                     // Transaction type
            sb.Append(Csv(processingDate.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture))).Append(',');          // Processing date
            sb.Append(Csv(providerAccount)).Append(',');                     // The provider's own account
            sb.Append(Cents(c.Amount)).Append(',');                          // Amount in cents
            sb.Append(Csv(c.Particulars)).Append(',');                       // Particulars
            sb.Append(Csv(c.Code)).Append(',');                              // Code
            sb.Append(Csv(c.Reference)).Append(',');                         // Reference
            sb.Append(Csv(c.BankAccount)).Append(',');                       // Account paid into
            sb.Append(Csv(statementNarration)).Append(',');                  // Statement narration
            // Two columns are left empty on purpose, so the account name lands in the twelfth
            // position the bank expects.
            sb.Append(',');
            sb.Append(',');
            sb.Append(Csv(c.AccountName));                                   // Account name
            // Every row ends in CRLF, including the last one.
            sb.Append("\r\n");
        }
        return Encoding.UTF8.GetBytes(sb.ToString());
    }

    /// <summary>Bank amounts are whole cents, unpadded.</summary>
    public static string Cents(decimal amount) => ((long)decimal.Round(amount * 100m, 0, MidpointRounding.AwayFromZero)).ToString(CultureInfo.InvariantCulture);
    /// <summary>
    /// A value is quoted only when it holds a comma, quote or newline, and any inner quotes are
    /// doubled. A bare carriage return is left unquoted.
    /// </summary>
    private static string Csv(string? value) => string.IsNullOrEmpty(value) ? string.Empty : !value.Contains(',') && !value.Contains('"') && !value.Contains('\n') ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
    private static string Money(decimal amount) => amount.ToString("C2", NzCulture);
    private static readonly CultureInfo NzCulture = Raldalio.Core.NzCulture.Nz;
    /// <summary>
    /// A negative count is a date in the future, so -3 reads "in 3 days".
    /// </summary>
    private static string Ago(int days) => days switch { 0 => "today", 1 => "yesterday", < 0 => $"in {-days} days", _ => $"{days} days ago" };
}
