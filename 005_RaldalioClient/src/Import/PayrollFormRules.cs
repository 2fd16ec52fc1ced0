using System.Text;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Import;

/// <summary>
/// What the payroll information form a new hire fills in does when a staff
/// member is created from it: the wording on each card and the decisions
/// behind them, kept somewhere a test can see them.
///
/// The IRD number is the one field on the form that identifies a person rather
/// than describing one. A number already held by somebody on the payroll
/// refuses the whole form (<see cref="JudgeIrd"/>, <see cref="MayProceed"/>).
/// One held by a payee is only a warning, because a contractor may be taken on
/// as staff.
///
/// Values with no field on the screen go on the record when it is created
/// (<see cref="Behind"/>), and values with no field anywhere are named rather
/// than dropped (<see cref="NowhereToGo"/>).
/// </summary>
public static class PayrollFormRules
{
    /// <summary>
    /// Said beside the email field: the address on the form is the candidate's
    /// own, not a work address.
    /// </summary>
    public const string PersonalEmailNote =
        "The email on the form is the candidate's own, so it goes on the record as a "
        + "personal email. Work email is the address you issue — it stays empty here.";

    /// <summary>The card that names the form itself.</summary>
    public const string DropTitle = "Add from a payroll information form";

    /// <summary>The line under it. One form is filled in per new hire, so say that.</summary>
    public const string DropBody =
        "The form the new hire fills in. Reading it fills the fields below and puts the "
        + "rest of their half of the record — tax, licence, next of kin, documents — on "
        + "the record when you create them.";

    /// <summary>
    /// What is said about the PDF itself to somebody who may not file staff
    /// paperwork: it is not filed against the record.
    /// </summary>
    public const string FormNotFiled =
        "The form itself. You cannot file a staff member's paperwork, so it is "
        + "not filed against their record. Someone who files staff paperwork can "
        + "attach it on the Human resources tab.";

    /// <summary>
    /// Decides what the IRD number on the form means for this firm's payroll.
    /// </summary>
    public static IrdOutcome JudgeIrd(string? onTheForm, IrdHolderDto? holder)
    {
        // The check-digit test runs before the holder is looked at, so a number that fails it is
        // Invalid even when a holder was passed in, and is never reported as held.
        if (!IrdNumberRules.IsValid(onTheForm)) return IrdOutcome.Invalid;
        // No holder and a valid number is the only way to reach Free.
        if (holder is null) return IrdOutcome.Free;

        // Only a holder flagged as a contractor softens to a warning; any other holder refuses the
        // form through MayProceed.
        return holder.IsContractor ? IrdOutcome.HeldByAPayee : IrdOutcome.HeldByAPerson;
    }

    /// <summary>
    /// Only a number already held by a person on the payroll stops the form.
    /// </summary>
    public static bool MayProceed(IrdOutcome outcome) =>
        outcome is not IrdOutcome.HeldByAPerson;

    /// <summary>The card that refuses to fill the form in any way.</summary>
    public static string RefusalTitle(string ird) =>
        "IRD " + IrdNumberRules.Formatted(ird) + " already belongs to a person on the payroll";

    /// <summary>
    /// The refusal. Said in two beats, because the two questions a reader has
    /// are different ones: <i>what is stopping me</i> and <i>what would I do
    /// instead</i> — and the second one is "open their record".
    /// </summary>
    public static string RefusalBody(string name, string? detail = null)
    {
        // A name that is null would throw here; an all-blank name trims to empty and falls back to
        // "Somebody on the payroll".
        var who = name.Trim();

        // With detail "Auckland team" the first sentence reads "Jo, Auckland team, holds that IRD
        // number."; with no detail it reads "Jo holds that IRD number."
        var sb = new StringBuilder(who.Length > 0 ? who : "Somebody on the payroll")
            .Append(detail is { Length: > 0 } ? $", {detail.Trim()}, holds that IRD number. " : " holds that IRD number. ")
            .Append("Nothing here was filled in and no record was created — ")
            .Append("a second payroll record for somebody already on it is the one ")
            .Append("thing this check exists to stop. ")
            .Append("Open their record if the details have changed.");

        // The sentences are joined with trailing spaces, so the result has no leading or doubled
        // space between them.
        return sb.ToString();
    }

    /// <summary>The softer note under a card where an existing payee is only a warning.</summary>
    public static string PayeeWarning(string name) =>
        $"{name.Trim()} is already a payee with this IRD number. That is expected where a "
        + "contractor is being taken on as staff: the payee record is how they are paid for a "
        + "client, and this one is how they are employed. The form is filled in below and "
        + "Create still works — check it is the same person.";

    /// <summary>
    /// The note on a form whose IRD number is missing or fails its check digit.
    /// The form is not refused; the number is left out.
    /// </summary>
    public static string InvalidIrdNote(string? ird)
    {
        // A null or empty input gives no digits, which is treated the same as an unreadable
        // number.
        var digits = IrdNumberRules.Digits(ird);
        // Both null and zero-length digits take this branch, so the formatted number is only shown
        // when there is something to show.
        if (digits is not { Length: > 0 })
            return "No IRD number could be read from the form, so it is left out.";

        // The number is still shown formatted here, so the reader can compare it with the paper
        // form.
        return $"The IRD number on the form ({IrdNumberRules.Formatted(ird)}) does not pass its "
            + "check digit, so it is left out. If the form has it right and the read is wrong, "
            + "it can be added on their Payroll tab, under Payroll inputs, once they are created.";
    }

    /// <summary>
    /// What the closing card tells somebody to finish from. Only a form that
    /// was filed is said to be on their Human resources tab.
    /// </summary>
    public static string FinishFromTheForm(bool filed, bool cameByLink) =>
        !filed
            ? cameByLink
                ? "Open their record and add the rest from the payroll form they sent back."
                : "Open their record and add the rest from the form you have."
            : "Open their record and add the rest from the form. It is filed on their Human "
              + "resources tab.";

    /// <summary>
    /// What the receipt card at the top says, in one line.
    /// </summary>
    public static string FileSummary(
        PayrollFormPdf form, IrdOutcome ird, int filled, int values, int files)
    {
        // Trim keeps a form with only one of the two names from leaving a stray space; with
        // neither, the name clause is dropped.
        var name = $"{form.FirstName} {form.LastName}".Trim();
        var sb = new StringBuilder("Read cleanly. Payroll information form");

        sb.Append(name.Length > 0 ? $" for {name}" : "");

        // Only Free and HeldByAPayee print the number as valid; every other outcome falls to the
        // invalid-number note.
        sb.Append(ird switch
        {
            IrdOutcome.Free          => $" (IRD {IrdNumberRules.Formatted(form.IrdNumber)}, "
                                      + "check digit valid). Nobody holds that IRD number, so "
                                      + "this is a new person.",
            IrdOutcome.HeldByAPayee  => $" (IRD {IrdNumberRules.Formatted(form.IrdNumber)}, "
                                      + "check digit valid). A payee already holds that "
                                      + "number — see below.",
            _ =>                        ". " + InvalidIrdNote(form.IrdNumber),
        });

        // Singular and plural are chosen together: 1 gives "1 field below is filled in", 4 gives
        // "4 fields below are filled in".
        sb.Append($" {filled} {(filled == 1 ? "field" : "fields")} below "
            + $"{(filled == 1 ? "is" : "are")} filled in");

        // The clause is added if either count is non-zero. With values 0 and files 2 it reads "0
        // more values and 2 files go on the record".
        if (values > 0 || files > 0)
        {
            sb.Append("; ");
            // Only exactly 1 takes the singular, so 0 reads "0 more values".
            sb.Append(values == 1 ? "1 more value" : $"{values} more values");
            if (files > 0) sb.Append(files == 1 ? " and 1 file" : $" and {files} files");
            sb.Append(" go on the record when you create them");
        }

        // This sentence is always appended, so the summary always ends with a full stop.
        sb.Append(". Check them against the form before you create.");
        return sb.ToString();
    }

    /// <summary>
    /// What the form asks for that it did not say, or a line saying every
    /// field was there when nothing is missing.
    /// </summary>
    public static string NotInFileLine(IReadOnlyList<string> missing)
        => missing.Count > 0
            ? "Not in the file: " + string.Join(", ", missing)
              + ". That half of the record is the employer's and is not on a form the candidate "
              + "fills in — left empty, never guessed."
            : "Every field this form asks for was on the file.";

    /// <summary>
    /// What on the form was left blank or is not brought in, said in one line.
    /// </summary>
    public static string? NotBroughtInLine(PayrollFormPdf form)
    {
        // Notes are built in order, so blank fields are always said before the signed-and-returned
        // line.
        var notes = new List<string>();

        var blank = new List<string>();
        // Whitespace-only counts as blank here, the same as null or empty.
        if (string.IsNullOrWhiteSpace(form.PreferredName)) blank.Add("Preferred name");
        if (string.IsNullOrWhiteSpace(form.HomePhone)) blank.Add("Home phone");
        // Two blanks read "Preferred name and Home phone were left blank on the form."
        if (blank.Count > 0)
            notes.Add(string.Join(" and ", blank) + (blank.Count == 1 ? " was" : " were")
                + " left blank on the form.");

        // The "have you signed and returned" questions are asked of the
        // candidate rather than describing them, so they are named here
        // rather than imported.
        notes.Add("The two \"have you signed and returned\" questions are not brought in — "
            + "they are questions to the candidate, not facts about the person.");

        // The signed-and-returned note is added unconditionally above, so notes has at least one
        // entry by this point.
        return notes.Count > 0 ? string.Join(" ", notes) : null;
    }

    /// <summary>
    /// The body of the card a page has failed on. A failed read fills in
    /// nothing and keeps no file, and the card says so.
    /// </summary>
    public static string UnreadableBody(string? reason)
        => (reason is { Length: > 0 } ? reason
            : "Could not be read. The layout does not match a payroll information form, "
              + "so nothing was filled in.")
           + " Fill the form in by hand — the file is not kept, because there is no record "
           + "yet to attach it to.";

    // ------------------------------------------------------------------
    // Behind the expander
    //
    // Values from the form that have a place on the record but no field on
    // this screen. They are written when the record is created.
    //
    // A candidate's email being recorded as theirs rather than the firm's is
    // the point of the PersonalEmailNote above.
    // ------------------------------------------------------------------

    /// <summary>
    /// Every field in the document that is neither prefilled nor dropped, and
    /// where it goes. Ordered the way the drawer shows it: the parts of the
    /// record it corresponds to, so the list reads as where each thing lands
    /// rather than as the order the form happened to print them in.
    /// </summary>
    public static List<BehindTheForm> Behind(
        PayrollFormPdf form,
        IrdOutcome ird,
        PayrollFormMatches matches)
    {
        // Rows are added in the order the drawer shows them, grouped by card: Information, Human
        // resources, Payroll, then Documents.
        var items = new List<BehindTheForm>();

        // This is where the form's email is recorded as a personal email; no work email row is
        // ever produced.
        if (form.Email is { Length: > 0 })
            items.Add(new("Information", "Personal email", form.Email!));
        if (form.HomePhone is { Length: > 0 })
            items.Add(new("Information", "Home phone", form.HomePhone!));

        if (matches.EthnicityNames.Count > 0)
            items.Add(new("Information", "Ethnicity", string.Join(", ", matches.EthnicityNames)));
        if (matches.LanguageNames.Count > 0)
            items.Add(new("Information", "Languages", string.Join(", ", matches.LanguageNames)));
        // The phone is only appended when it passes LooksLikeAPhoneNumber, so text such as "None"
        // never appears in the contact.
        if (form.NextOfKin.HasAnything)
            items.Add(new("Information", "Emergency contact",
                form.NextOfKin.Name
                + (form.NextOfKin.Relationship is { Length: > 0 } r ? $" · {r}" : string.Empty)
                + (LooksLikeAPhoneNumber(form.NextOfKin.Phone) ? $" · {form.NextOfKin.Phone}" : string.Empty)));

        if (PayrollFormRead.ImmigrationStatusOf(form.ResidencyStatus) is { } status)
            items.Add(new("Human resources", "Immigration status", Spaced(status.ToString())));

        // The licence number is shown only if it matches the two-letters-six-digits shape;
        // otherwise NowhereToGo names it instead.
        if (PayrollFormRead.LicenceTypeOf(form.LicenceType) is { } licence)
            items.Add(new("Human resources", "Driver licence",
                Spaced(licence.ToString())
                + (LooksLikeALicenceNumber(form.LicenceNumber) ? $" · {form.LicenceNumber!.Trim()}" : string.Empty)
                + (form.LicenceExpiry is { } expiry ? $" · expires {AuthorisationPageRules.Long(expiry)}" : string.Empty)));

        // An invalid number, or one held by a person on the payroll, is never written to the
        // record.
        if (ird is IrdOutcome.Free or IrdOutcome.HeldByAPayee)
            items.Add(new("Payroll", "IRD number", IrdNumberRules.Formatted(form.IrdNumber)));
        if (form.TaxCode is { Length: > 0 } code)
            items.Add(new("Payroll", "Tax code", code.Trim().ToUpperInvariant()));
        if (form.AccountNumber is { Length: > 0 } account)
            items.Add(new("Payroll", "Bank account", account.Trim()));

        // This row is always added, so Behind never returns an empty list and always counts one
        // file.
        items.Add(new("Documents", "Payroll information form", "filed against the record"));

        return items;
    }

    /// <summary>
    /// Documents the form says were returned with it that are not in the PDF,
    /// or null when it names none.
    /// </summary>
    public static string? NamedButNotAttached(PayrollFormPdf form)
        => form.AttachedFiles.Count > 0
            ? $"The form names {form.AttachedFiles.Count} other {(form.AttachedFiles.Count == 1 ? "document" : "documents")} as returned with it "
              + $"({string.Join(", ", form.AttachedFiles)}). That is a line the candidate typed, not "
              + "an attachment — the files are not in this PDF, so they are not filed. Add them on "
              + "the record's Documents tab."
            : null;

    /// <summary>
    /// An enum name with its words spaced out and lowered, for the drawer.
    /// </summary>
    private static string Spaced(string name) => string.Concat(name.Select((c, i) => i > 0 && char.IsUpper(c) ? $" {char.ToLowerInvariant(c)}" : c.ToString()));

    /// <summary>
    /// The footer. Counted from what <see cref="Behind"/> actually produced, so
    /// it cannot promise a number the drawer does not contain.
    /// </summary>
    public static string BehindSummary(IReadOnlyList<BehindTheForm> items)
    {
        // Behind always adds its Documents row, so this wording only appears for a list built some
        // other way.
        if (items.Count == 0) return "Nothing else on the form has a field on a staff record.";

        // Files are counted by the exact card name "Documents", which has to match the card name
        // Behind uses.
        var files = items.Count(i => i.Card == "Documents");
        // With the usual list of 7 rows, one of them the form, this gives "6 more values and 1
        // file".
        var values = items.Count - files;

        var sb = new StringBuilder();
        sb.Append(values == 1 ? "1 more value" : $"{values} more values");
        if (files > 0) sb.Append(files == 1 ? " and 1 file" : $" and {files} files");
        sb.Append(" go on the record. Open to check them.");

        return sb.ToString();
    }

    /// <summary>
    /// What is on the form and has no field anywhere — named, not dropped.
    /// </summary>
    public static List<string> NowhereToGo(PayrollFormPdf form)
    {
        // The KiwiSaver entry is always present, so the list has at least one item and the title
        // never says zero.
        var left = new List<string>
        {
            // The form prints both Yes and No for KiwiSaver, and which one was
            // ticked is not read, so it is left for the Payroll tab.
            "KiwiSaver enrolment — the form prints Yes and No and the file does not say which "
            + "was ticked, so it is not read. Set it on the Payroll tab.",
        };

        // The bank name is only named as left out; it is never written to the record.
        if (form.BankName is { Length: > 0 } bank)
            left.Add($"The bank's name ({bank}) — the account number carries the bank in its "
                + "first two digits, so there is no separate field for it.");

        // What reads as a licence number is not always one; it is named so the
        // licence is not silently recorded without a number.
        if (form.LicenceNumber is { Length: > 0 } licence && !LooksLikeALicenceNumber(licence))
            left.Add($"The licence number on the form reads \"{licence}\", which is the version "
                + "rather than the number, so the licence is recorded without one.");

        // "None" (or anything else with no number in it) is an answer, but it is
        // not a phone number, and a point of contact has to reach somebody.
        if (form.NextOfKin.AlternativeContact is { Length: > 0 } alt
            && !LooksLikeAPhoneNumber(alt))
            left.Add($"The alternative contact number reads \"{alt}\", which is not a number, "
                + "so it is left out.");

        return left;
    }

    /// <summary>The heading over the list <see cref="NowhereToGo"/> returns.</summary>
    public static string NowhereToGoTitle(IReadOnlyList<string> left)
        => left.Count == 1 ? "One value on the form is left out" : $"{left.Count} values on the form are left out";

    /// <summary>
    /// Two letters then six digits after trimming, e.g. "AB123456"; anything else, including a null
    /// value, is not treated as a number.
    /// </summary>
    public static bool LooksLikeALicenceNumber(string? value)
        => value is not null && System.Text.RegularExpressions.Regex.IsMatch(value.Trim(), @"^[A-Za-z]{2}[0-9]{6}$");

    /// <summary>
    /// A phone number starts with 0 and has eight to eleven digits; spaces and
    /// dashes are ignored.
    /// </summary>
    public static bool LooksLikeAPhoneNumber(string? value)
        => value is not null
           && System.Text.RegularExpressions.Regex.IsMatch(
               value.Replace(" ", string.Empty).Replace("-", string.Empty),
               @"^0[0-9]{7,10}$");

    /// <summary>The footer, said from the same list the drawer is built from.</summary>
    public static string FootNote(IReadOnlyList<BehindTheForm> items)
    {
        // This counts the same way as BehindSummary, so the footer and the drawer agree on the
        // figures.
        var files = items.Count(i => i.Card == "Documents");
        var values = items.Count - files;

        var sb = new StringBuilder("Creates the staff member");

        // With values 3 and files 1 this reads "Creates the staff member, writes 3 more values
        // from the form and files the form against the record — one press."
        sb.Append(values > 0 ? $", writes {values} more {(values == 1 ? "value" : "values")} from the form" : "");
        sb.Append(files > 0 ? " and files the form against the record" : "");
        sb.Append(" — one press.");

        return sb.ToString();
    }

    /// <summary>
    /// One row of the drawer. Card names a tab on the record; Label is the
    /// field's label there; Shown is what will be written into it, as read.
    /// </summary>
    public readonly record struct BehindTheForm(string Card, string Label, string Shown);

    /// <summary>Every field this form can fill in. The order is the form's.</summary>
    public static readonly string[] OnTheForm =
    [
        "Title", "First name", "Last name", "Date of birth", "Mobile", "Address",
    ];

    /// <summary>What a staff record needs that the form does not ask for.</summary>
    public static readonly string[] NotOnTheForm = ["Work email", "Gender", "Role", "Primary team"];

    /// <summary>What the IRD number on the form means for this firm's payroll.</summary>
    public enum IrdOutcome
    {
        /// <summary>
        /// Free is the zero value, so a default IrdOutcome reads as Free.
        /// </summary>
        Free = 0,
        Invalid = 1,
        HeldByAPerson = 2,
        HeldByAPayee = 3,
    }
}
