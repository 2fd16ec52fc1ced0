using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>
/// The Payroll Information Form's chosen words read as the values the staff record keeps; null
/// where nothing was chosen or the words are not known.
/// </summary>
public static class PayrollFormRead
{
    /// <summary>"Residency Status": citizen, permanent resident or a visa; any other words read as Other.</summary>
    public static ImmigrationStatus? ImmigrationStatusOf(string? text)
    {
        var t = Words(text);
        if (t.Length == 0) return null;
        if (t.Contains("citizen")) return ImmigrationStatus.Citizen;
        if (t.Contains("permanent") || t.Contains("resident")) return ImmigrationStatus.PermanentResident;
        if (t.Contains("student")) return ImmigrationStatus.StudentVisa;
        if (t.Contains("partner")) return ImmigrationStatus.PartnerVisa;
        if (t.Contains("work")) return ImmigrationStatus.WorkVisa;
        return ImmigrationStatus.Other;
    }

    /// <summary>"Licence Type": full, restricted, learner, or none.</summary>
    public static DriversLicenceType? LicenceTypeOf(string? text)
    {
        var t = Words(text);
        if (t.Length == 0) return null;
        if (t.Contains("restricted")) return DriversLicenceType.Restricted;
        if (t.Contains("learner")) return DriversLicenceType.Learners;
        if (t.Contains("full")) return DriversLicenceType.Full;
        if (t is "none" or "no" or "n/a" || t.StartsWith("no ")) return DriversLicenceType.None;
        return null;
    }

    private static string Words(string? text) => (text ?? "").Trim().ToLowerInvariant();
}
