namespace Raldalio.Client.Import;

/// <summary>
/// What a payee invoice can put on a new payee's record — and what it cannot — as pure rules,
/// so the line drawn between the two is testable. A disagreement about where that line falls is
/// a field read onto someone's record, which is the whole trap the prefill was built to avoid.
///
/// One rule: a field the invoice shows goes onto the record. A text invoice shows the name, the
/// IRD number and the address. The contact details it does not show — the email, the mobile —
/// are not on the record, and are asked for rather than left out. No detail is fetched to be
/// shown and then set aside: if it came off the invoice it is on the record; if it did not, it
/// was asked for.
/// </summary>
public static class PayeePrefillRules
{
    // The other fields dialog matches these case-insensitively, so finding the label is enough —
    // the shape used to derive them does not have to be carried too.
    public const string PaidAs = "Paid as";
    public const string Name = "Name";
    public const string IrdNumber = "IRD number";
    // GST claimed is not read from the invoice: it is Finance's answer, so it comes from Review
    // instead.
    public const string Email = "Email";
    public const string Mobile = "Mobile";
    public const string Address = "Address";
    public const string AccountName = "Account name";
    public const string BankAccount = "Bank account";

    /// <summary>
    /// Pure: reads only the invoice and the linked name, and never fetches anything.
    /// </summary>
    public static PrefillOutcome Read(ClaimInvoicePdf source, string? linkedPayee = null)
    {
        // A null source and a file that is not an invoice both come back Unreadable, with empty
        // lists and no notes.
        if (source is null || !source.IsInvoice)
            return new PrefillOutcome(PrefillState.Unreadable, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>(), null);
        // Linked to an existing payee: that record is authoritative and is not offered for
        // overwrite. Saying so — rather than showing every field empty — is the whole difference
        // between this and a record left half-empty.
        if (!string.IsNullOrEmpty(linkedPayee))
        {
            // Which sentence is used depends only on whether the invoice carried an IRD number.
            var basis = string.IsNullOrEmpty(source.GstNumber)
                ? $"{linkedPayee} was linked from the invoice."
                : $"{linkedPayee} already holds IRD {source.GstNumber}, so they were linked.";
            // Not "prefilled for review" — reviewing a payee who already exists would read them
            // onto a new record and re-check everything this rule exists to get out of the way.
            return new PrefillOutcome(PrefillState.Read, Array.Empty<string>(), Array.Empty<string>(), Array.Empty<string>(),
                new[] { basis + " Their details stay as they are on their own record — only this client's arrangement is asked for below." });
        }
        var filled = new List<string>();
        var missing = new List<string>();
        // Each field lands in exactly one of the two lists, so filled and missing together always
        // name all seven fields.
        void Field(string field, bool value) => (value ? filled : missing).Add(field);

        // PaidAs is never placed in either list: it is not something an invoice is read for.
        Field(Name, !string.IsNullOrEmpty(source.PayeeName));
        Field(IrdNumber, !string.IsNullOrEmpty(source.GstNumber));
        Field(Email, !string.IsNullOrEmpty(source.Email));
        Field(Mobile, !string.IsNullOrEmpty(source.Mobile));
        Field(Address, !string.IsNullOrEmpty(source.Address));
        Field(AccountName, !string.IsNullOrEmpty(source.AccountName));
        Field(BankAccount, !string.IsNullOrEmpty(source.BankAccount));

        var notes = new List<string>();
        if (!string.IsNullOrEmpty(source.Address))
            notes.Add("The address was read from the letterhead — pick the match under it so it can be mapped.");
        // This note is added on every readable invoice, whichever fields were found.
        notes.Add("GST claimed is not read from an invoice: it is Finance's answer, asked for from the Review tab.");

        // None filled gives Unreadable, all seven gives Read, anything between gives Partial — for
        // example a name and IRD number alone give Partial.
        return new PrefillOutcome(
            filled.Count == 0 ? PrefillState.Unreadable : missing.Count == 0 ? PrefillState.Read : PrefillState.Partial,
            filled, missing, Array.Empty<string>(), notes);
    }

    /// <summary>
    /// Splits a single name into the pair the dialog asks for. The invoice gives one string and
    /// the dialog gives two; this is where the string is put where both can be seen and changed,
    /// rather than guessing silently underneath an editable field.
    /// </summary>
    public static (string First, string Last) SplitPersonName(string name)
    {
        // Runs of spaces are collapsed; other whitespace such as tabs stays inside a part.
        var parts = (name ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // The last word is taken as the surname: "Mary Ann Smith" gives ("Mary Ann", "Smith"), and
        // a single word "Smith" gives ("", "Smith").
        return parts.Length switch
        {
            0 => (string.Empty, string.Empty),
            1 => (string.Empty, parts[0]),
            _ => (string.Join(' ', parts[..^1]), parts[^1]),
        };
    }
}
