/*
 * Turns a user record, a staff record and the viewer's access into the payroll part of a staff
 * profile, as lists of display fields. Build formats each value into a field. A missing value
 * becomes a "Not recorded" or gap field whose fourth argument is false. The banking list is filled
 * only for a viewer with bank access. The two counts differ only by the banking list: TabCount
 * includes it and InputCount does not.
 */
using System.Collections.Generic;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The payroll-side records of the staff profile and what the viewer may do
/// with them.
/// </summary>
public sealed record ProfilePayroll(
    IReadOnlyList<ProfileField> TaxFields,
    IReadOnlyList<ProfileField> PayBasisFields,
    IReadOnlyList<ProfileField> AllowanceFields,
    bool BankAccess,
    IReadOnlyList<ProfileField> BankingFields,
    bool BankLocked = false)
{
    /// <summary>Every field gathered on the payroll records.</summary>
    public int InputCount => TaxFields.Count + PayBasisFields.Count + AllowanceFields.Count;

    /// <summary>The payroll fields, banking included.</summary>
    public int TabCount => InputCount + BankingFields.Count;

    /// <summary>
    /// Builds the payroll records: the tax set, the pay set, the allowances
    /// and, for a viewer with bank access, the banking details. A field the
    /// staff did not answer reads as a gap, never as a zero.
    /// </summary>
    public static ProfilePayroll Build(UserDetailDto user, StaffDetailsDto staff, ProfileAccess access)
    {
        // This is "HR" only for a viewer with HR access, and otherwise null; only the Staff ID
        // field receives it.
        string? hr = access.HrAccess ? "HR" : null;

        var tax = new List<ProfileField>();
        // The printed form is used when AsIrdPrints returns a non-empty string; otherwise the raw
        // IRDNumber is passed through unchanged.
        tax.Add(ProfileFormat.Field("IRD number",
            IrdNumberRules.AsIrdPrints(user.IRDNumber) is { Length: > 0 } ird ? ird : user.IRDNumber));
        // The fourth argument is true only for a non-empty EmployeeId, so a null or empty ID shows
        // as unanswered.
        tax.Add(new ProfileField("Staff ID", ProfileFormat.Text(staff.EmployeeId),
            null, staff.EmployeeId is { Length: > 0 }, hr,
            Hint: "The key the export matches on — assigned on creation"));
        // The student-loan hint is checked on the normalised code, not the raw one; a null or
        // empty normalised code yields a gap field.
        if (TaxCodeRules.Normalise(staff.TaxCode) is { Length: > 0 } code)
            tax.Add(new ProfileField("Tax code", code, null, true, null,
                Hint: TaxCodeRules.HasStudentLoan(code) ? "Includes a student loan deduction" : null));
        else
            tax.Add(ProfileFormat.Gap("Tax code"));

        // "0.#" drops a trailing zero, so 37.5 reads "37.5 per week" and 40 reads "40 per week".
        // The four-week average needs a value above zero, so a zero average reads "Not recorded".
        var pay = new List<ProfileField>
        {
            ProfileFormat.Field("Pay basis", staff.PayBasis is { } basis ? ProfileFormat.Humanize(basis.ToString()) : null),
            staff.AvailableHours is { } hours
                ? new ProfileField("Expected hours", $"{hours:0.#} per week", null, true, null)
                : new ProfileField("Expected hours", "Not recorded", null, false, null),
            staff.FourWeekAverage is > 0 and var avg
                ? new ProfileField("Four-week average", $"{avg:0.#} hours", null, true, null, Hint: "Rolling, from worked hours")
                : new ProfileField("Four-week average", "Not recorded", null, false, null, Hint: "Rolling, from worked hours"),
        };

        // Phone plan has three states: true reads "On", false reads "Off", and null reads "Not
        // recorded".
        var pool = new List<ProfileField>
        {
            staff.OnPhonePlan is { } phone
                ? new ProfileField("Phone plan", phone ? "On" : "Off", null, true, null, Hint: "Drives a payroll deduction")
                : new ProfileField("Phone plan", "Not recorded", null, false, null, Hint: "Drives a payroll deduction"),
        };

        // Without bank access this list stays empty, so TabCount equals InputCount.
        var banking = new List<ProfileField>();
        if (access.BankAccess)
        {
            banking.Add(staff.BankAccountNumber is { Length: > 0 } account
                ? new ProfileField("Bank account", account, null, true, null, Hint: BankAccountRules.BankCaption(account))
                : new ProfileField("Bank account", "Not recorded", null, false, null));
            banking.Add(staff.BankAccountName is { Length: > 0 } holder
                ? ProfileFormat.Field("Account name", holder)
                : new ProfileField("Account name", "Not recorded", null, false, null));
            banking.Add(staff.KiwiSaverStatus is { } scheme
                ? ProfileFormat.Field("KiwiSaver", ProfileFormat.Humanize(scheme.ToString()))
                : new ProfileField("KiwiSaver", "Not recorded", null, false, null));
            // "0.##" keeps up to two decimals, so 3 reads "3%" and 3.25 reads "3.25%".
            banking.Add(staff.KiwiSaverContributionRate is { } rate
                ? new ProfileField("Contribution rate", $"{rate:0.##}%", null, true, null)
                : new ProfileField("Contribution rate", "Not recorded", null, false, null,
                    Hint: "On the KS2 form, not the payroll one"));
        }

        // The pool list fills AllowanceFields. BankLocked comes from the "bank" lock, separately
        // from BankAccess.
        return new ProfilePayroll(tax, pay, pool, access.BankAccess, banking, access.IsLocked("bank"));
    }
}
