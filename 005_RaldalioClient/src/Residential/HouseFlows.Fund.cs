/*
 * Builds the form specifications and the history record for a house's fund. MoneyFor picks a form
 * by action id from the context's house, fund, entry or receipt. It returns null when the id
 * matches no case, or when a case's entry or receipt is missing. The spending and correction forms
 * share StaffField's staff list. EntryRecord lists an entry's details and the steps its flags
 * allow, and it labels entries through EntryWord. The remaining helpers turn choice rows, defaults
 * and amounts into form strings.
 */
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using Raldalio.Core.Time;

namespace Raldalio.Client.Residential;

public static partial class HouseFlows
{
    private static Spec? MoneyFor(string id, Ctx c)
    {
        // The house's today date, as an ISO string, pre-fills the date fields. The coded house
        // name becomes the subtitle of the spending, money-in and set-up forms.
        var h = c.House;
        var today = Iso(h.Today);
        var name = Code(h) + " house fund";
        switch (id)
        {
            case FundSpend:
                return new Spec(id, "Record spending", name, "Save spending",
                    new[]
                    {
                        new Field("date", Kind.Date, "Date", true, today, null, "Not in the future."),
                        new Field("what", Kind.Text, "What it was", true, null, null, null, "Groceries, Pak'nSave Manukau"),
                        new Field("amount", Kind.Money, "Amount", true),
                        StaffField(h, null),
                        new Field("files", Kind.File, "Receipts", false, null, null, ReceiptTypes)
                    },
                    notice: "Spending saved");
            // The "amount" field is tied by its ("type", value) pair to the MoneyIn choice. The
            // "signed" field is tied to the adjustment choice. So each Type choice has its own
            // amount field: a positive one for money in, a plus-or-minus one for an adjustment.
            case FundIn:
                return new Spec(id, "Money in or adjustment", name, "Save entry",
                    new[]
                    {
                        new Field("type", Kind.Seg, "Type", false, MoneyIn, Opts(MoneyIn, AdjustmentWord)),
                        new Field("amount", Kind.Money, "Amount", true, null, null, "Above $0.00", null, ("type", MoneyIn)),
                        new Field("signed", Kind.Money, "Amount, plus or minus", true, null, null, "Minus takes money off the balance. Not $0.00.", null, ("type", AdjustmentWord)),
                        new Field("date", Kind.Date, "Date", true, today),
                        Reason()
                    },
                    notice: "Entry saved");
            // An adjustment keeps its sign in the pre-filled amount. Other types show the absolute
            // value, so a spending stored as -45.5 shows "45.50". The staff field appears only for
            // types other than MoneyIn and Adjustment. It gets the entry, so a staff member who
            // has since left is still offered.
            case FundCorrect when c.Entry is { } e:
                return new Spec(id, "Correct entry", e.Description, "Save correction",
                    [
                        new("info", Kind.Info, "", false, null, null, null, null, null, null,
                            new[] { ("Type", FundRules.TypeWord(e.Type)), ("Recorded", ResidentialCentreRules.Day(e.Date) + " · " + (e.RecordedBy ?? ByStaff)) }),
                        new("date", Kind.Date, "Date", true, Iso(e.Date)),
                        new("what", Kind.Text, "What it was", true, e.Description),
                        new("amount", Kind.Money, e.Type == HouseFundEntryType.Adjustment ? "Amount, plus or minus" : "Amount", true,
                            (e.Type == HouseFundEntryType.Adjustment ? e.Amount : Math.Abs(e.Amount)).ToString("0.00", Inv)),
                        .. e.Type is not (HouseFundEntryType.MoneyIn or HouseFundEntryType.Adjustment) ? new[] { StaffField(h, e) } : Array.Empty<Field>(),
                        new("warn", Kind.Warn, "Adds a reversal of the entry and a corrected one. Both stay in the ledger.", false, null, null, null, null, null, "info"),
                        Reason("Why it is being corrected")
                    ], notice: "Entry corrected");
            // The warning shows the negated amount, so an entry of -20 reads as a reversal of
            // Signed(20). The form is flagged as dangerous.
            case FundReverse when c.Entry is { } e:
                return new Spec(id, "Reverse entry", e.Description, "Reverse entry",
                    new[]
                    {
                        new Field("info", Kind.Info, "", false, null, null, null, null, null, null,
                            new[] { ("Amount", Signed(e.Amount)), ("Date", ResidentialCentreRules.Day(e.Date)) }),
                        new Field("warn", Kind.Warn, "Adds a reversal of " + Signed(-e.Amount) + ". The entry stays, marked reversed.", false, null, null, null, null, null, "info"),
                        Reason()
                    }, danger: true, notice: "Entry reversed");
            case FundReceipt when c.Entry is { } e:
                return new Spec(id, "Add receipt", e.Description, "Add receipt",
                    new[] { new Field("files", Kind.File, "Receipt", true, null, null, ReceiptTypes) },
                    notice: "Receipt added");
            // Matches only when the context carries a receipt; otherwise control falls through to
            // return null.
            case FundReceiptRemove when c.Receipt is { } r:
                return new Spec(id, "Remove receipt", r.FileName, "Remove receipt",
                    new Field[]
                    {
                        new("warn", Kind.Warn, "Removed receipts stay on the entry for the people who manage the fund.", false, null, null, null, null, null, "info"),
                        Reason()
                    }, danger: true, notice: "Receipt removed");
            case FundSetup:
                var f = c.Fund;
                // The toggle starts on ("1") when there is no fund, the fund does not exist yet,
                // or it is on. It starts off only for an existing fund that has been turned off.
                // The top-up amount is pre-filled only while the fund is on. Frequency falls back
                // to Fortnightly.
                var on = f is null || !f.Exists || f.On ? "1" : null;
                return new Spec(id, "Fund set-up", name, "Save set-up",
                    new[]
                    {
                        new Field("on", Kind.Toggle, "The fund is on", false, on),
                        new Field("name", Kind.Text, "Name", true, f?.Name, null, null, Code(h) + " grocery card"),
                        new Field("reference", Kind.Text, "Bank reference", false, null, null,
                            f is { HasBankReference: true } ? "Set. Reveal shows it on the fund card, and each reveal is written to the house history." : "The card or account the fund is paid to.",
                            f is { HasBankReference: true } ? "Set · type to replace" : "Not set"),
                        new Field("amount", Kind.Money, "Top-up amount", true, f is { On: true } ? f.Allocated.ToString("0.00", Inv) : null, null,
                            "A change applies from the next top-up.", null, ("on", "1")),
                        new Field("freq", Kind.Seg, "Frequency", false, FundRules.FrequencyWord(f?.Frequency ?? HouseFundFrequency.Fortnightly),
                            Opts("Weekly", "Fortnightly", "Monthly"), null, null, ("on", "1")),
                        new Field("next", Kind.Date, "Next top-up", true, f?.NextTopUp is { } n ? Iso(n) : null, null, "Today or later.", null, ("on", "1")),
                        new Field("warn", Kind.Warn, "Top-ups are posted by SiteTerminal until the move to Raldalio NEXT; this schedule is what it will follow from then.", false, null, null, null, null, null, "info")
                    }, notice: "Fund set-up saved");
            // This form has just a warning and is built with block set to true.
            case CostAdd:
                // House costs have no record of their own until the move to Raldalio
                // NEXT, where each is filed as a House cost form and Finance decides.
                return new Spec(id, "House cost", "At " + h.Name, "Send to Finance",
                    new[]
                    {
                        new Field("warn", Kind.Warn, "House costs are filed as House cost forms from the move to Raldalio NEXT, and Finance checks and pays them there. Until then, add them in SiteTerminal or the old system as you do today.", false, null, null, null, null, null, "info")
                    }, notice: "Sent to Finance", block: true);
        }
        // Reached when no case returned, including a correct, reverse, receipt or receipt-removal
        // id whose entry or receipt is missing.
        return null;
    }

    /// <summary>
    /// Offers every staff member whose stint has not ended. For a correction, the entry's recorded
    /// staff member is added if they are not in that list, using the stored name or ByStaff. The
    /// choices are sorted by label, ignoring case under the current culture, after a leading
    /// "Nobody" option with an empty value. That empty value is also the selection when nothing is
    /// kept.
    /// </summary>
    private static Field StaffField(HouseDto h, FundEntryDto? kept)
    {
        var list = h.Staff.Where(s => s.State != StintState.Ended)
            .Select(s => new Option(s.UserId.ToString(Inv), s.Name)).ToList();
        if (kept?.StaffUserId is { } k && list.All(o => o.Value != k.ToString(Inv)))
            list.Add(new(k.ToString(Inv), kept.StaffName ?? ByStaff));
        return new Field("staff", Kind.Choice, "Staff member", false, kept?.StaffUserId?.ToString(Inv) ?? "",
            new[] { new Option("", "Nobody") }.Concat(list.OrderBy(o => o.Label, StringComparer.CurrentCultureIgnoreCase)).ToArray());
    }

    /// <summary>The House history record for one fund entry and the steps it allows.</summary>
    public static Record EntryRecord(HouseDto h, FundEntryDto e)
    {
        // The steps are added in a fixed order (receipt, correct, reverse), each only when the
        // entry's matching flag allows it. Reverse is the only one built with Like set to true.
        var acts = new List<Act>();
        if (e.CanAddReceipt) acts.Add(new(FundReceipt, "Add receipt"));
        if (e.CanCorrect) acts.Add(new(FundCorrect, "Correct entry"));
        if (e.CanReverse) acts.Add(new(FundReverse, "Reverse entry", Like: true));
        // The recording time is stored in UTC and converted through NzClock before being shown as
        // a day.
        var details = new List<(string, string)>
        {
            ("Date", ResidentialCentreRules.Day(e.Date)),
            ("Amount", Signed(e.Amount)),
            ("Balance after", ResidentialCentreRules.Money(e.Balance)),
            ("Type", EntryWord(e)),
            ("Recorded", (e.RecordedBy ?? ByStaff) + " · " + ResidentialCentreRules.Day(NzClock.FromUtc(e.RecordedAt)))
        };
        // Index 4 puts the staff member just after Type and before Recorded.
        if (e.StaffUserId is not null)
            details.Insert(4, ("Staff member", e.StaffName ?? ByStaff));
        if (e.Reverses is { } p) details.Add(("Reverses", "Entry " + p));
        if (e.ReversedBy is { } b) details.Add(("Reversed by", "Entry " + b));
        if (e.Replaces is { } r) details.Add(("Replaces", "Entry " + r));
        if (e.ReplacedBy is { } cb) details.Add(("Corrected by", "Entry " + cb));
        // The reason is left out for entries whose origin is Reversal.
        if (e.Reason is { } reason && e.Origin != HouseFundEntryOrigin.Reversal)
            details.Add(("Reason", reason));
        if (e.LegacySiteExpenseId is { } x)
            details.Add(("Linked", "Linked to SiteTerminal expense " + x));
        return new Record(EntryWord(e) + " · " + Code(h), e.Description, details, acts);
    }

    /// <summary>
    /// Origin is checked before type: reversals and top-ups get fixed words whatever their type.
    /// Every other entry uses FundRules' word for its type.
    /// </summary>
    public static string EntryWord(FundEntryDto e) => e.Origin switch
    {
        HouseFundEntryOrigin.Reversal => "Reversal",
        HouseFundEntryOrigin.TopUp => "Top-up",
        _ => FundRules.TypeWord(e.Type)
    };

    /// <summary>
    /// Each option's value is the row id in invariant-culture text, so it compares equal to the
    /// values DefaultOf returns.
    /// </summary>
    private static IReadOnlyList<Option> Choices(IEnumerable<HouseChoiceDto> list)
        => list.Select(c => new Option(c.Id.ToString(Inv), c.Name)).ToList();

    /// <summary>The row whose name matches, else the first row; null when the list is empty.</summary>
    private static string? DefaultOf(IReadOnlyList<HouseChoiceDto> list, string? name)
        => (list.FirstOrDefault(c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
            ?? list.FirstOrDefault())?.Id.ToString(Inv);

    /// <summary>
    /// Fixed help text that explains how likelihood and consequence pairs map to Low, Medium and
    /// High.
    /// </summary>
    private static string RatingNote
        => "The rating comes from likelihood and consequence: Unlikely or Minor pairs read Low, Possible with Moderate reads Medium, Likely with Major reads High.";

    /// <summary>
    /// A null amount becomes an empty string. Otherwise two decimals in invariant culture, so 12.5
    /// gives "12.50".
    /// </summary>
    private static string Cost(decimal? m) => m is { } v ? v.ToString("0.00", Inv) : "";

}
