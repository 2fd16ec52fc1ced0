using Raldalio.Core.Enums;

namespace Raldalio.Core.Forms;

/* The choices the change-of-details forms offer, and the field keys and record fields they use. */
public static class FormChanges
{
    public const string WhatField = "what";

    // Personal details.
    public const string Mobile = "mobile";
    public const string HomePhone = "home-phone";
    public const string Email = "personal-email";

    public const string Address = "address";

    public const string NextOfKin = "next-of-kin";

    // Payroll details.
    public const string Bank = "bank-account";

    public const string TaxCode = "tax-code";
    public const string KiwiSaver = "kiwisaver";

    public const string Ird = "ird-number";

    // The record fields an answer may be mapped to.
    public const string MapsMobile = "Mobile";
    public const string MapsHomePhone = "Home phone";
    public const string MapsEmail = "Personal email";

    public const string MapsAddress = "Home address";

    public const string MapsAccountName = "Account name";
    public const string MapsBank = "Bank account";

    public const string MapsTaxCode = "Tax code";
    public const string MapsKiwiSaverRate = "KiwiSaver rate";

    public const string MapsIrd = "IRD number";

    // The next-of-kin questions.
    public const string NokWhoField = "nokwho";

    public const string NokNameField = "nokname";

    public const string NokRelationField = "nokrel";

    public const string NokMobileField = "nokmobile";

    public const string NokHomeField = "nokhome";

    public const string NokEmailField = "nokemail";

    public const string OwnContactsList = "own-contacts";
    public const string SomeoneNew = "new";

    public sealed record Choice(string Key, string Label, string? ProofField = null);

    public const int KiwiSaverChangeMonths = 3;

    // IR's forms for a tax code declaration and a KiwiSaver rate change.
    public const string Ir330Url = "https://www.ird.govt.nz/income-tax/income-tax-for-individuals/tax-codes-and-tax-rates-for-individuals/complete-my-tax-code-declaration";
    public const string Ks2Url = "https://www.ird.govt.nz/kiwisaver/kiwisaver-individuals/making-changes-to-my-kiwisaver/changing-my-kiwisaver-contribution-rate/change-my-kiwisaver-contribution-rate";

    // The choices each type of change form offers; none for any other type. ProofField names the
    // field a supporting document may be given in.
    public static IReadOnlyList<Choice> ChoicesOf(string typeKey) => typeKey switch
    {
        "changepersonal" => PersonalChoices,
        "changepayroll" => PayrollChoices,
        _ => [],
    };

    public static IReadOnlyList<Choice> Asked(string typeKey, IReadOnlyDictionary<string, FormValue> answers)
    {
        // With no answer for the "what" question, nothing is asked. The result follows the order
        // of the choice list, not the order of the ticks.
        var ticked = answers.TryGetValue(WhatField, out var forms) ? forms.Keys.ToHashSet() : [];
        return ChoicesOf(typeKey).Where(c => ticked.Contains(c.Key)).ToList();
    }

    public static bool IsAddressLookup(FormFieldDef f) => f.Kind == FormFieldKind.ShortText && f.Maps == MapsAddress;

    // A relationship kept as its number, and read back; a key that names none is no relationship.
    public static string RelationshipKey(RelationshipType r) => ((int)r).ToString(System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// A number that parses but names no defined relationship gives null.
    /// </summary>
    public static RelationshipType? RelationshipOf(string key)
        => int.TryParse(key, System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out var number)
            && Enum.IsDefined(typeof(RelationshipType), number)
            ? (RelationshipType)number
            : null;

    public static IReadOnlyList<Choice> PersonalChoices { get; } =
    [
        new(Mobile, "Mobile"),
        new(HomePhone, "Home phone"),
        new(Email, "Personal email"),
        new(Address, "Address"),
        new(NextOfKin, "Next of kin"),
    ];

    public static IReadOnlyList<Choice> PayrollChoices { get; } =
    [
        new(Bank, "Bank account", "proof"),
        new(TaxCode, "Tax code", "ir330"),
        new(KiwiSaver, "KiwiSaver", "ks2"),
        new(Ird, "IRD number", "irdletter"),
    ];

    /* The relationships a next of kin may be named by: every family one. */
    public static IReadOnlyList<RelationshipType> Relationships { get; } = Enum.GetValues<RelationshipType>().Where(r => r.IsFamily()).ToList();

    /* The KiwiSaver contribution rates offered. */
    public static IReadOnlyList<string> KiwiSaverRates { get; } = ["3%", "3.5%", "4%", "6%", "8%", "10%"];

    /* The percentage a rate's words name, with or without the percent sign; words that are not a
       number are no rate. */
    public static decimal? RateOf(string? words)
        => decimal.TryParse(words?.Trim().TrimEnd('%'), System.Globalization.NumberStyles.Number,
            System.Globalization.CultureInfo.InvariantCulture, out var rate) ? rate : null;

    /// <summary>
    /// At most two decimals are kept and trailing zeros drop, so 3.50 gives "3.5%" and 10 gives
    /// "10%".
    /// </summary>
    public static string RateWords(decimal rate) => rate.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture) + "%";

    /* Numbers compared by their digits alone, leading zeros ignored; one with no digits matches
       nothing. */
    public static string Digits(string? s) => new(s?.Where(char.IsDigit).ToArray() ?? []);
    /// <summary>
    /// Spacing and dashes are ignored, so "012-345" matches "12345". "000" matches "0" because both
    /// still have digits before the zeros are trimmed.
    /// </summary>
    public static bool SameNumber(string? a, string? b) => Digits(a).TrimStart('0') == Digits(b).TrimStart('0') && Digits(a).Length > 0;

    // A loose check that a text is shaped like an email address: something before an '@', a dot
    // somewhere after it, and no spaces.
    public static bool LooksLikeEmail(string? s)
    {
        var v = s?.Trim();
        if (v is { Length: >= 5 })
        {
            var at = v.IndexOf('@');
            // Only the first '@' is used. It may not be first or last, and a dot must follow it.
            if (at > 0 && at < v.Length - 1 && v.Substring(at + 1).Contains('.'))
                return !v.Contains(' ');
        }
        return false;
    }
}
