using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Pure logic of the paySauce new-staffer CSV -- the TimeSheets.App
/// command only adds the data-gathering and file/download edges. A selector
/// field carries the word paySauce expects in Settings > Staff exactly.
/// Fields this software does not capture are left blank, never guessed.
/// </summary>
public static class PaySauceNewStaff
{
    /// <summary>paySauce's words for the Gender selector.</summary>
    public static string GenderWords(Gender? gender, string other) => gender switch
    {
        Gender.Female => "Female",
        Gender.Male => "Male",
        Gender.NonBinary => "Non-binary",
        Gender.Other => string.IsNullOrWhiteSpace(other) ? "Other" : other.Trim(),
        _ => null,
    };

    /// <summary>paySauce's words for the savings-scheme selector.</summary>
    public static string KiwiSaverWords(KiwiSaverStatus? status) => status switch
    {
        KiwiSaverStatus.Enrolled => "Enrolled",
        KiwiSaverStatus.NotEnrolled => "Not enrolled",
        KiwiSaverStatus.OptedOut => "Opted out",
        KiwiSaverStatus.SavingsSuspension => "Savings suspension",
        _ => null,
    };

    /// <summary>The Employer KiwiSaver Contribution: a word only when the
    /// person is actually enrolled with a rate above zero;
    /// opted out / suspension / not enrolled carry no contribution.</summary>
    public static string RateWords(KiwiSaverStatus? status, decimal? rate) =>
        status == KiwiSaverStatus.Enrolled && rate is > 0m
            ? rate.Value.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%"
            : null;

    /// <summary>
    /// The onboarding fields, in paySauce's own column vocabulary.
    /// </summary>
    public static readonly IReadOnlyList<string> Fields = new[]
    {
        "Alpha ID", "First name", "Last name", "Gender", "Personal email",
        "IRD number", "Bank account", "Start date", "Job title",
        "KiwiSaver", "Tax code"
    };

    /// <summary>
    /// The fields still missing before the hire can be imported; a hidden
    /// bank account counts as present.
    /// </summary>
    public static IReadOnlyList<string> Missing(
        string alphaId, string firstName, string lastName, string gender, string email,
        string ird, string bank, bool bankHidden, System.DateTime? start, string jobTitle,
        KiwiSaverStatus? kiwiSaver, decimal? rate, string taxCode)
    {
        // Entries are added in the same order as Fields, so the result lists missing columns in
        // paySauce's own column order; an empty list means ready to import.
        var missing = new List<string>();
        void need(bool has, string field) { if (!has) missing.Add(field); }

        need(!string.IsNullOrWhiteSpace(alphaId), "Alpha ID");
        need(!string.IsNullOrWhiteSpace(firstName), "First name");
        need(!string.IsNullOrWhiteSpace(lastName), "Last name");
        // Gender is the already-translated word, so only null counts as missing; GenderWords never
        // returns blank for a set value.
        need(gender is not null, "Gender");
        need(!string.IsNullOrWhiteSpace(email), "Personal email");
        need(!string.IsNullOrWhiteSpace(ird), "IRD number");
        // A hidden bank account counts as present because its value is not supplied here, so an
        // empty bank string must not flag it.
        need(bankHidden || !string.IsNullOrWhiteSpace(bank), "Bank account");
        need(start is not null, "Start date");
        need(!string.IsNullOrWhiteSpace(jobTitle), "Job title");
        // enrolled without a rate is incomplete;
        // opted out / suspension / not enrolled need none
        need(kiwiSaver is not null
                && (kiwiSaver is not KiwiSaverStatus.Enrolled || rate is > 0m), "KiwiSaver");
        // Tax code is checked last to keep the order matching Fields.
        need(!string.IsNullOrWhiteSpace(taxCode), "Tax code");

        return missing;
    }
}
