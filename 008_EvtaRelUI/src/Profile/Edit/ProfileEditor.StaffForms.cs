/*
 * Turns a staff member's edit-panel inputs into fields of an UpdateUserRequest. The inputs cover
 * identity documents, immigration status, payroll and bank details. Small static helpers map DTOs
 * to contact rows and back. Each form class holds field objects set from outside, and its Apply or
 * Validate method returns a message for the user, or null when the input reads. Each Apply checks
 * all its inputs before writing any request field, so a failed check leaves the request untouched.
 * The identity form's Apply also sets the editor's _followUpOnSave as a side effect.
 */
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// Drives the profile's edit panel. One panel edits one section and nothing
/// else on the page.
/// </summary>
public sealed partial class ProfileEditor
{
    /// <summary>An agency's identity as the funding rules read it.</summary>
    private static AgencyIdentity AgencyIdentityOf(AgencyDto agency) =>
        new(agency.Id, agency.Name, agency.IrdNumber);

    /// <summary>Whether a funding purpose has been chosen at all.</summary>
    private static bool IsSetPurpose(FundingPurpose purpose) => purpose != default;

    /// <summary>A phone number as an editable contact row.</summary>
    private static ContactEntry PhoneEntry(PhoneNumberDto phone) => new(phone.Id,
        new TextField("Number", phone.Number, true),
        new SelectField("Type", Enum.GetNames<PhoneNumberType>(), phone.Type.ToString()),
        new SelectField("Primary", YesNo, phone.IsPrimary ? "Yes" : PrimaryNo),
        new TextField("Label", phone.Label));

    /// <summary>
    /// Only the literal "Yes" counts as primary, so any other selection, including PrimaryNo or an
    /// empty one, reads as not primary.
    /// </summary>
    private static bool IsPrimaryEntry(ContactEntry entry) => entry.Primary.Selected == "Yes";

    /// <summary>A phone row's update, with an unreadable type falling back to mobile.</summary>
    private static PhoneNumberUpdateDto PhoneUpdate(ContactEntry entry) => new()
    {
        Id = entry.Id,
        Number = entry.Value.Value.Trim(),
        Type = Enum.TryParse<PhoneNumberType>(entry.Type.Selected, out var type) ? type : PhoneNumberType.Mobile,
        IsPrimary = entry.Primary.Selected == "Yes",
        Label = entry.Label.Blank,
    };

    private static string RelationshipLabel(RelationshipType type) =>
        RelationshipTypeExtensions.Display(type, null);

    /// <summary>
    /// Both conditions must hold: an in-place edit that keeps the allocation, or a reduction that
    /// is not in place, gives false.
    /// </summary>
    private static bool ReducesInPlace(SupersedeEdit edit) => edit.InPlace && edit.ReducesAllocation;

    /// <summary>
    /// Discards the first element of the tuple ReadBudget returns and keeps only its string second
    /// element.
    /// </summary>
    private static string TaxiBudgetText(string text) => TaxiRules.ReadBudget(text).Item2;

    /// <summary>A taxi pick-up time's reading, or why it does not read.</summary>
    private static string? TaxiTimeError(string text) =>
        TaxiRules.ReadTime(text).HasValue ? null : "Type the time as 9:15am or 14:30.";

    /// <summary>
    /// The identity document's fields: a passport or a birth certificate, and
    /// the visa follow-up a foreign passport opens after saving.
    /// </summary>
    private sealed class IdentityDocumentForm
    {
        public SelectField Type = null!;
        public SelectField Country = null!;
        public DateField Issued = null!;
        public DateField Expiry = null!;
        public TextField BirthNumber = null!;
        public TextField PassportNumber = null!;
        /// <summary>
        /// Back-reference to the owning editor, needed because Apply writes the editor's pending
        /// follow-up.
        /// </summary>
        public ProfileEditor Editor = null!;

        /// <summary>
        /// Null when the selected label matches no document type, which Apply turns into a refusal.
        /// </summary>
        public IdentityDocumentType? Kind() => IdentityDocumentRules.FromLabel(Type.Selected);

        public bool IsBirthCertificate() => Kind() == IdentityDocumentType.BirthCertificate;

        /// <summary>The passport's country when it is not a New Zealand one.</summary>
        public string? ForeignCountry()
        {
            // A birth certificate never yields a foreign country, whatever country is selected, so
            // it never opens the visa follow-up.
            if (IsBirthCertificate())
            {
                return null;
            }
            var country = Countries.Find(Country.Selected);
            // A country missing from the list and a country whose code is NZL both give null, so
            // only a found, non-NZL country counts as foreign.
            return country is not null && country.Code != "NZL" ? country.Name : null;
        }

        public bool ExpiryVisible() => !IsBirthCertificate();

        public bool PassportVisible() => !IsBirthCertificate();

        public string? FollowUpHint() => ForeignCountry() is null
            ? null
            : "After you save, Immigration status opens so you can add the visa enquiry.";

        public string? Apply(UpdateUserRequest request)
        {
            if (Kind() is not { } kind)
            {
                return "Choose whether this is a passport or a birth certificate.";
            }
            if (!Issued.TryParse(out DateTime? issued))
            {
                return "The issue date does not read as a date.";
            }
            // Expiry is read for both kinds, so an unreadable expiry blocks saving even for a
            // birth certificate, whose expiry ExpiryVisible reports as hidden.
            if (!Expiry.TryParse(out DateTime? expiry))
            {
                return "The expiry does not read as a date.";
            }
            request.IdentityDocumentType = kind;
            // Only the number matching the document kind is written; the other number on the
            // request is left as it was.
            if (kind == IdentityDocumentType.BirthCertificate)
            {
                request.BirthCertificateNumber = BirthNumber.Blank;
            }
            else
            {
                request.PassportNumber = PassportNumber.Blank;
            }
            // A country not found in the list sends a null code.
            request.IdentityDocumentCountry = Countries.Find(Country.Selected)?.Code;
            request.IdentityDocumentIssued = issued;
            // A birth certificate always sends a null expiry, whatever the field holds.
            request.IdentityDocumentExpiry = kind == IdentityDocumentType.Passport ? expiry : null;
            var foreign = ForeignCountry();
            // Overwritten on every successful Apply, so a non-foreign save replaces any earlier
            // pending follow-up with null.
            Editor._followUpOnSave = foreign is not null
                ? new CredentialFollowUp("credVisa", ForeignPassportLine(foreign))
                : null;
            return null;
        }
    }

    /// <summary>Immigration status and how long the person may work.</summary>
    private sealed class ImmigrationForm
    {
        public SelectField Status = null!;
        public DateField Expiry = null!;
        public TextField Passport = null!;

        public ImmigrationStatus? Chosen() => RightToWork.FromLabel(Status.Selected);

        public bool WorksIndefinitely() => RightToWork.WorksIndefinitely(Chosen());

        public string? Reading()
        {
            if (WorksIndefinitely())
            {
                return "Can work in New Zealand indefinitely. There is no end date.";
            }
            // Gives no reading when the expiry does not parse or parses to no date; otherwise the
            // d MMM yyyy format prints day, short month name and four-digit year.
            if (!Expiry.TryParse(out DateTime? until) || until is not { } date)
            {
                return null;
            }
            return $"Can work in New Zealand until {date:d MMM yyyy}.";
        }

        public bool ExpiryVisible() => !WorksIndefinitely();

        public string? Apply(UpdateUserRequest request)
        {
            if (Chosen() is not { } status)
            {
                return "Choose their immigration status.";
            }
            // Expiry is parsed before the status is tested, so an unreadable expiry blocks even a
            // status that works indefinitely.
            if (!Expiry.TryParse(out DateTime? expiry))
            {
                return "The expiry does not read as a date.";
            }
            request.ImmigrationStatus = status;
            // For an indefinite status, VisaExpiry and PassportNumber are left untouched on the
            // request rather than cleared.
            if (!RightToWork.WorksIndefinitely(status))
            {
                request.VisaExpiry = expiry;
                request.PassportNumber = Passport.Blank;
            }
            return null;
        }
    }

    /// <summary>Working hours, pay basis, tax number, tax code and phone plan.</summary>
    private sealed class PayrollForm
    {
        /// <summary>
        /// Hr gates the hours and pay-basis fields, and Inputs gates the tax and phone-plan fields;
        /// the two flags are independent.
        /// </summary>
        public bool Hr;
        public TextField Hours = null!;
        public SelectField Basis = null!;
        /// <summary>
        /// Read by the Basis select's index, so entry i is the pay basis for option i and may
        /// itself be null.
        /// </summary>
        public PayBasis?[] BasisValues = [];
        public bool Inputs;
        public TextField Ird = null!;
        public SelectField TaxCode = null!;
        public SelectField PhonePlan = null!;

        public string? Apply(UpdateUserRequest request)
        {
            if (Hr)
            {
                float? hours = null;
                var text = Hours.Blank;
                // When Blank gives null, hours stays null and is sent as cleared, not treated as
                // an error.
                if (text is not null)
                {
                    if (!float.TryParse(text, out var parsed))
                    {
                        return "Expected hours must be a number.";
                    }
                    hours = parsed;
                }
                // No selection, index -1, sends a null pay basis instead of indexing the array.
                request.PayBasis = Basis.SelectedIndex < 0 ? null : BasisValues[Basis.SelectedIndex];
                request.AvailableHours = hours;
            }
            if (Inputs)
            {
                var ird = Ird.Blank;
                // A number that AsIrdPrints turns into a non-empty string is sent in that form;
                // otherwise the typed text goes as is, so an unformattable number is not rejected
                // here.
                request.IRDNumber = string.IsNullOrEmpty(ird)
                    ? null
                    : IrdNumberRules.AsIrdPrints(ird) is { Length: > 0 } printed ? printed : ird;
                var code = TaxCode.Selected;
                // Both an empty selection and "Not set" send null.
                request.TaxCode = !string.IsNullOrEmpty(code) && code != "Not set" ? TaxCode.Selected : null;
                // Any selection other than "On" or "Off", such as an empty one, sends null.
                request.OnPhonePlan = PhonePlan.Selected switch
                {
                    "On" => true,
                    "Off" => false,
                    _ => null,
                };
            }
            // Only unreadable hours can fail this form; every other input maps to a value or null.
            return null;
        }
    }

    /// <summary>Bank account and retirement-saving contribution checks.</summary>
    private sealed partial class BankForm
    {
        public bool Money;
        public TextField Account = null!;
        public bool Kiwi;
        public TextField Rate = null!;
        public StaffDetailsDto? Staff;
        public TextField AccountName = null!;
        public UserDetailDto User = null!;
        public SelectField KiwiSaver = null!;

        public string? Validate()
        {
            if (Money)
            {
                var number = Account.Blank;
                // An empty account skips the format check, so clearing the account passes.
                if (!string.IsNullOrEmpty(number) && !BankAccountRules.LooksLikeAnAccount(number))
                {
                    return "A bank account is fifteen or sixteen digits — 00-0000-0000000-00.";
                }
            }
            // The rate is checked only when Kiwi is set, and both ends count: 0 and 100 pass,
            // while -1, 101 or text that is not a number fail.
            var rate = Kiwi ? Rate.Blank : null;
            if (!string.IsNullOrEmpty(rate)
                && (!decimal.TryParse(rate, out var percent) || percent < 0 || percent > 100))
            {
                return "A contribution rate is a percentage between 0 and 100.";
            }
            return null;
        }

        /// <summary>The confirmation shown when the bank details change.</summary>
        public MoneyCheck? Check()
        {
            // Compares the stored name and number with the typed ones; with no Staff record both
            // stored values are null. Gives no check when Money is off or nothing changed.
            if (!Money || !MoneyCheckRules.BankDetailsChanged(Staff?.BankAccountName, Staff?.BankAccountNumber,
                    AccountName.Value, Account.Value))
            {
                return null;
            }
            // The payee rows take the person's full name with the typed account name and number,
            // and null as the last argument.
            return new MoneyCheck("Check the bank details",
                MoneyCheckRules.PayeeRows(User.FullName, AccountName.Value, Account.Value, null));
        }
    }
}
