using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Client.Import;

/// <summary>
/// The Payroll Information Form's chosen words read as the values the staff record keeps; null
/// where nothing was chosen or the words are not known. One read of a form (<see cref="Compose"/>)
/// holds what the drawer shows of it and what it adds to the record.
/// </summary>
public sealed class PayrollFormRead
{
    private PayrollFormRead(PayrollFormPdf form, PayrollFormRules.IrdOutcome ird,
        IReadOnlyList<int> ethnicityIds, IReadOnlyList<int> languageIds,
        IReadOnlyList<PayrollFormRules.BehindTheForm> behind, IReadOnlyList<string> nowhereToGo)
    {
        Form = form;
        Ird = ird;
        EthnicityIds = ethnicityIds;
        LanguageIds = languageIds;
        Behind = behind;
        NowhereToGo = nowhereToGo;
    }

    public PayrollFormPdf Form { get; }
    public PayrollFormRules.IrdOutcome Ird { get; }
    /// <summary>The organisation's ethnicities and languages the form's answers name.</summary>
    public IReadOnlyList<int> EthnicityIds { get; }
    public IReadOnlyList<int> LanguageIds { get; }
    /// <summary>The values that go on the record with no field on the screen (<see cref="PayrollFormRules.Behind"/>).</summary>
    public IReadOnlyList<PayrollFormRules.BehindTheForm> Behind { get; }
    /// <summary>What the form says that has no field anywhere (<see cref="PayrollFormRules.NowhereToGo"/>).</summary>
    public IReadOnlyList<string> NowhereToGo { get; }

    /// <summary>False when somebody on the payroll already holds the form's IRD number.</summary>
    public bool MayProceed => PayrollFormRules.MayProceed(Ird);
    public string BehindSummary => PayrollFormRules.BehindSummary(Behind);
    public string FootNote => PayrollFormRules.FootNote(Behind);
    public string? NotBroughtIn => PayrollFormRules.NotBroughtInLine(Form);

    /// <summary>The receipt line, with <paramref name="filled"/> fields filled on the screen.</summary>
    public string Summary(int filled)
    {
        var files = Behind.Count(b => b.Card == "Documents");
        return PayrollFormRules.FileSummary(Form, Ird, filled, Behind.Count - files, files);
    }

    /// <summary>
    /// Reads a form against the IRD number's holder and the organisation's lists. Somebody who
    /// may not file staff paperwork gets no Documents row: the form is named as not filed.
    /// </summary>
    public static PayrollFormRead Compose(PayrollFormPdf form, IrdHolderDto? holder,
        (int Id, string Name)[] ethnicities, (int Id, string Name)[] languages, bool canFileHr)
    {
        var ird = PayrollFormRules.JudgeIrd(form.IrdNumber, holder);
        var ethnicity = Matching(form.Ethnicity, ethnicities);
        var language = Matching(form.Languages, languages);
        var behind = PayrollFormRules.Behind(form, ird,
            new PayrollFormMatches([.. ethnicity.Select(e => e.Name)], [.. language.Select(l => l.Name)]));
        var nowhere = PayrollFormRules.NowhereToGo(form);
        if (!canFileHr)
        {
            behind.RemoveAll(b => b.Card == "Documents");
            nowhere.Add(PayrollFormRules.FormNotFiled);
        }
        return new PayrollFormRead(form, ird, [.. ethnicity.Select(e => e.Id)], [.. language.Select(l => l.Id)], behind, nowhere);
    }

    /// <summary>The values of the form that the create request carries: home phone and emergency contact.</summary>
    public void ApplyToCreate(CreateUserRequest request)
    {
        if (Form.HomePhone is { Length: > 0 } home) request.HomePhone = home.Trim();
        if (Form.NextOfKin.HasAnything)
        {
            request.EmergencyContactName = Form.NextOfKin.Name;
            request.EmergencyContactRelationship = Form.NextOfKin.Relationship;
            if (PayrollFormRules.LooksLikeAPhoneNumber(Form.NextOfKin.Phone))
                request.EmergencyContactPhone = Form.NextOfKin.Phone!.Trim();
        }
    }

    /// <summary>The listed names the form's answer names, matched whole and ignoring case.</summary>
    private static List<(int Id, string Name)> Matching(string? answer, (int Id, string Name)[] known)
    {
        var said = (answer ?? "").Split([',', ';', '/', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        return [.. known.Where(k => said.Any(w => string.Equals(w, k.Name.Trim(), StringComparison.OrdinalIgnoreCase)))];
    }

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
