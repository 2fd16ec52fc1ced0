using System.Linq;

namespace Raldalio.Core.Funding;

/// <summary>One name, and the words one reader reads it in.</summary>
public sealed record CheckRow(string Label, string Value, CheckTier Tier);

/// <summary>
/// The words the two end checks show, and how a bank account is written there.
/// </summary>
public static class MoneyCheckRules
{
    public const string PayeeTitle = "Check the bank details";
    public const string ClaimTitle = "Check who is being paid";

    public const string LeadLine =
        "Read each line against the source before you confirm. "
        + "Money sent to the wrong account is not recovered from here.";

    /// <summary>These values are copied, not typed, and the check screen says so.</summary>
    public const string FromFileLine =
        "Values marked From the file were read from the invoice, not typed.";

    public const string ConfirmAdd = "Confirm and add";
    public const string ConfirmSave = "Confirm and save";
    public const string AccountOnArrangement = "The account on their payment information";

    private const string Dash = "—";

    /// <summary>
    /// A 15- or 16-digit account as <c>12-3456-1234567-00</c>: the NZ
    /// bank–branch–account–suffix grouping. Anything that is not 15 or 16
    /// digits after trimming is returned trimmed and unchanged — this is
    /// grouping, not validation.
    /// </summary>
    public static string GroupAccount(string raw)
    {
        // A null account is treated as empty, so the result is never null.
        var trimmed = (raw ?? string.Empty).Trim();
        var digits = new string(trimmed.Where(char.IsDigit).ToArray());
        // A number with 15 or 16 digits is rebuilt from its digits alone, so separators in the
        // input are dropped: "12 3456 1234567 001" becomes 12-3456-1234567-001.
        if (digits.Length is not (15 or 16)) return trimmed;
        // Both lengths take 2, 4 and 7 digits; the suffix is whatever remains, 2 or 3 digits.
        return $"{digits[..2]}-{digits.Substring(2, 4)}-{digits.Substring(6, 7)}-{digits[13..]}";
    }

    /// <summary>The payee check: payee → account → IRD. The IRD row is drawn
    /// only when a value exists for it — the caller passes null otherwise.</summary>
    public static IReadOnlyList<CheckRow> PayeeRows(
        string? payee, string? accountName, string? account, string? ird)
    {
        var rows = new List<CheckRow>
        {
            new("Payee", Or(payee), CheckTier.Big),
            new("Account name", Or(accountName), CheckTier.Big),
            new("Bank account", Or(GroupAccount(account)), CheckTier.Huge),
        };
        // An empty but non-null IRD still draws the row, showing "Not recorded"; only null hides
        // it.
        if (ird is not null)
            rows.Add(new CheckRow("IRD number", Or(ird, "Not recorded"), CheckTier.Plain));
        return rows;
    }

    /// <summary>The claim check: <c>Paid to</c>, <c>Into</c>, <c>Amount</c>,
    /// <c>For</c>. <c>Into</c> holds an account only when one was given —
    /// otherwise it carries the words <see cref="AccountOnArrangement"/> and
    /// no number.</summary>
    public static IReadOnlyList<CheckRow> ClaimRows(
        string? paidTo, string? intoAccount, string? invoicedText, string? purpose, string? reference)
    {
        // An empty or blank account groups to an empty string, which selects the words row below
        // instead of a number.
        var account = GroupAccount(intoAccount ?? string.Empty);
        // Blank purpose or reference is dropped, so "Rent" and null give "Rent", not "Rent · ".
        var details = string.Join(" · ",
            new[] { purpose, reference }.Where(s => !string.IsNullOrWhiteSpace(s)).Select(s => s!.Trim()));
        return
        [
            new CheckRow("Paid to", Or(paidTo), CheckTier.Big),
            account.Length > 0
                ? new CheckRow("Into", account, CheckTier.Huge)
                : new CheckRow("Into", AccountOnArrangement, CheckTier.Plain),
            new CheckRow(
                "Amount",
                string.IsNullOrWhiteSpace(invoicedText) ? Dash : invoicedText!.Trim() + " as invoiced",
                CheckTier.Big),
            new CheckRow("For", details.Length > 0 ? details : Dash, CheckTier.Plain),
        ];
    }

    /// <summary>Whether the account name or the account changed, ignoring
    /// surrounding white space.</summary>
    public static bool BankDetailsChanged(string? wasName, string? wasAccount, string? nowName, string? nowAccount) =>
        !Same(wasName, nowName) || !Same(wasAccount, nowAccount);

    /// <summary>
    /// Null and blank compare equal, so clearing a value that was only white space is not a change;
    /// case still counts.
    /// </summary>
    private static bool Same(string? a, string? b) =>
        string.Equals((a ?? string.Empty).Trim(), (b ?? string.Empty).Trim(), StringComparison.Ordinal);

    /// <summary>
    /// A value is shown trimmed; null or white space shows the fallback, a dash unless one is
    /// given.
    /// </summary>
    private static string Or(string? value, string fallback = Dash) =>
        !string.IsNullOrWhiteSpace(value) ? value!.Trim() : fallback;
}
