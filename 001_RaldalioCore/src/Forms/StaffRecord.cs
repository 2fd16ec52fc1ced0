/*
 * Defines the fixed list of staff record fields that form fields can fill, and the rules for which
 * form field may fill which target. Keep runs over a new form definition: it restores the seed's
 * mappings on shipped system fields, reverts mappings the form type may not choose to the
 * published ones, and collects problems for invalid or duplicated mappings. Choices gives an
 * editor the targets still free for one field. The remaining helpers turn free-text answers into a
 * Title or a RelationshipType.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core.Forms;

/// <summary>
/// Maps is the target's name and the key every lookup matches on; Kinds lists the form field kinds
/// whose answers it accepts, and Pickable says whether a form author may point a field at it.
/// </summary>
public sealed record StaffRecordField(
    string Maps,
    string Part,
    IReadOnlyList<FormFieldKind> Kinds,
    bool Pickable
);

public static class StaffRecordFields
{
    /// <summary>
    /// The three Part values that group the entries in All.
    /// </summary>
    public const string Information = "Staff information";
    public const string HumanResources = "Human resources";
    public const string Payroll = "Payroll";
    public const string Title = "Title";
    /// <summary>
    /// These equal Maps values in All, so Of finds their entries.
    /// </summary>
    public const string NextOfKinName = "Next of kin name";
    public const string NextOfKinPhone = "Next of kin phone";
    public const string NextOfKinRelationship = "Next of kin relationship";
    public const string DriverLicenceNumber = "Driver licence number";
    public const string DriverLicenceExpiry = "Driver licence expiry";
    public const string PassportNumber = "Passport number";
    public const string PassportExpiry = "Passport expiry";
    public const string VisaExpiry = "Visa expiry";

    /// <summary>
    /// Shared by every single-kind text or date entry below.
    /// </summary>
    private static readonly FormFieldKind[] Text = [FormFieldKind.ShortText];
    private static readonly FormFieldKind[] Day = [FormFieldKind.Date];

    /// <summary>
    /// Choices keeps this order. Entries with Pickable false still resolve through Of, but Keep
    /// reports a problem when a chooser form maps to them.
    /// </summary>
    public static IReadOnlyList<StaffRecordField> All { get; } =
    [
        new("Title", Information, [FormFieldKind.OneChoice, FormFieldKind.ShortText], Pickable: true),
        new("Legal name", Information, Text, Pickable: true),
        new("Preferred name", Information, Text, Pickable: true),
        new("Date of birth", Information, Day, Pickable: true),
        new("Mobile", Information, Text, Pickable: true),
        new("Personal email", Information, Text, Pickable: true),
        new("Home address", Information, Text, Pickable: true),
        new("Languages", Information, [FormFieldKind.SeveralChoices], Pickable: false),
        new("Ethnicity", Information, [FormFieldKind.SeveralChoices], Pickable: false),
        new("Next of kin name", Information, Text, Pickable: true),
        new("Next of kin phone", Information, Text, Pickable: true),
        new("Next of kin relationship", Information, [FormFieldKind.ShortText, FormFieldKind.OneChoice], Pickable: true),
        new("Immigration status", HumanResources, [FormFieldKind.OneChoice], Pickable: false),
        new(DriverLicenceNumber, HumanResources, Text, Pickable: true),
        new(DriverLicenceExpiry, HumanResources, Day, Pickable: true),
        new(PassportNumber, HumanResources, Text, Pickable: true),
        new(PassportExpiry, HumanResources, Day, Pickable: true),
        new(VisaExpiry, HumanResources, Day, Pickable: true),
        new("IRD number", Payroll, Text, Pickable: true),
        new("Tax code", Payroll, [FormFieldKind.OneChoice], Pickable: false),
        new("KiwiSaver", Payroll, [FormFieldKind.YesNo], Pickable: true),
        new("KiwiSaver rate", Payroll, [FormFieldKind.OneChoice], Pickable: false),
        new("Account name", Payroll, Text, Pickable: true),
        new("Bank account", Payroll, Text, Pickable: true),
    ];

    /// <summary>
    /// Exact, case-sensitive match on Maps; a null or unknown name gives null.
    /// </summary>
    public static StaffRecordField? Of(string? maps)
        => maps is null ? null : All.FirstOrDefault(t => t.Maps == maps);

    /// <summary>
    /// Only the payroll form type keeps author-set mappings; Keep reverts them for every other
    /// type.
    /// </summary>
    public static bool Chooses(string typeKey) => typeKey == "payroll";

    /// <summary>
    /// A target is offered when it is pickable, accepts the field's kind, and no other field
    /// (compared by Key) already maps to it, so the field's own current target stays listed. A Date
    /// field sees Date of birth and the expiry targets, minus any taken elsewhere.
    /// </summary>
    public static List<StaffRecordField> Choices(FormDefinitionBody body, FormFieldDef field)
        => All.Where(t => t.Pickable
                        && t.Kinds.Contains(field.Kind)
                        && !body.AllFields().Any(f => f.Key != field.Key && f.Maps == t.Maps))
              .ToList();

    public static FormDefinitionBody WithSeedMaps(FormDefinitionBody? seed, FormDefinitionBody body)
    {
        // Without a seed there is nothing to restore.
        if (seed is null) return body;
        // Seed keys must be unique, since ToDictionary throws on a repeated key.
        var shipped = seed.AllFields().ToDictionary(f => f.Key, f => f.Maps);
        var changed = false;
        var sections = body.Sections.Select(s => s with
        {
            Fields = s.Fields.Select(f =>
            {
                // Only system fields that also exist in the seed are touched, and only when their
                // mapping differs.
                if (!f.IsSystem || !shipped.TryGetValue(f.Key, out var maps) || f.Maps == maps) return f;
                changed = true;
                return f with { Maps = maps };
            }).ToList(),
        }).ToList();
        // When no mapping moved, the original body instance is returned rather than a copy.
        return changed ? body with { Sections = sections } : body;
    }

    public static (FormDefinitionBody Body, List<FormProblem> Problems) Keep(
        string typeKey,
        FormDefinitionBody? seed,
        FormDefinitionBody? published,
        FormDefinitionBody next)
    {
        var problems = new List<FormProblem>();
        var body = WithSeedMaps(seed, next);
        var chooses = Chooses(typeKey);
        // Empty without a seed, which sends every system field to the published branch below.
        var shipped = seed?.AllFields().Select(f => f.Key).ToHashSet() ?? [];
        var sections = body.Sections.Select(s => s with
        {
            Fields = s.Fields.Select(f =>
            {
                // These already carry the seed mapping from WithSeedMaps.
                if (f.IsSystem && shipped.Contains(f.Key)) return f;
                // For non-chooser types, and for system fields absent from the seed, any edit to
                // Maps is dropped: the mapping reverts to what the published body gives the same
                // key, and is cleared when there is no published body.
                if (!chooses || f.IsSystem)
                {
                    var given = published?.Field(f.Key)?.Maps;
                    return f.Maps == given ? f : f with { Maps = given };
                }

                // Only chooser-type custom fields reach here; an unmapped one needs no check.
                if (f.Maps is null) return f;
                var target = Of(f.Maps);
                // Invalid mappings are reported but left in the returned body. A Date field mapped
                // to Mobile fails the kind check, since Mobile takes only ShortText.
                if (target is null || !target.Pickable)
                    problems.Add(new FormProblem(f.Key, $"{Named(f)} cannot fill {f.Maps}: it is not a staff record field a form can fill."));
                else if (!target.Kinds.Contains(f.Kind))
                    problems.Add(new FormProblem(f.Key, $"{Named(f)} cannot fill {target.Maps}: its answer is not the kind that field takes."));
                return f;
            }).ToList(),
        }).ToList();
        body = body with { Sections = sections };

        // Runs over the corrected body, so a duplicate can come from a seed or published mapping
        // as well as an edit; the problem is pinned on the last field AllFields yields for that
        // target.
        foreach (var lands in body.AllFields()
                                   .Where(f => f.Maps is not null)
                                   .GroupBy(f => f.Maps!)
                                   .Where(g => g.Count() > 1))
            problems.Add(new FormProblem(lands.Last().Key, $"Only one field can fill {lands.Key} on the staff record."));

        return (body, problems);
    }

    /// <summary>
    /// A null or empty label reads as "A field".
    /// </summary>
    private static string Named(FormFieldDef f)
        => f.Label is { Length: > 0 } label ? $"“{label}”" : "A field";

    /// <summary>
    /// Trailing colons and spaces are ignored and case does not matter, so "Salutation :" and
    /// "Title:" both match.
    /// </summary>
    public static bool IsTitleBox(string? label)
        => (label ?? "").Trim().TrimEnd(':').Trim().ToLowerInvariant() is "title" or "salutation";

    /// <summary>
    /// A trailing dot is dropped first, so "Dr." gives Dr; anything unrecognised, including empty,
    /// gives null.
    /// </summary>
    public static Enums.Title? TitleOf(string? words) => (words ?? "").Trim().TrimEnd('.').Trim().ToLowerInvariant() switch
    {
        "mr" or "mister" => Enums.Title.Mr,
        "ms" => Enums.Title.Ms,
        "mrs" => Enums.Title.Mrs,
        "miss" => Enums.Title.Miss,
        "mx" => Enums.Title.Mx,
        "dr" or "doctor" => Enums.Title.Dr,
        _ => null,
    };

    public static (RelationshipType Type, string? Other) Relationship(string? words)
    {
        // Matching uses the lowercased text, but Other keeps this trimmed text in its own casing.
        var text = (words ?? "").Trim();
        var type = text.ToLowerInvariant() switch
        {
            "" => RelationshipType.OtherFamily,
            "mother" or "mum" or "mom" => RelationshipType.Mother,
            "father" or "dad" => RelationshipType.Father,
            "spouse" or "partner" or "husband" or "wife"
                or "spouse or partner" or "spouse/partner" or "de facto" => RelationshipType.SpousePartner,
            "sister" or "sibling" or "brother" => RelationshipType.Sibling,
            "son" or "daughter" or "child" => RelationshipType.Child,
            "nan" or "grandma" or "grandad" or "nana" or "granddad" or "grandparent"
                or "grandmother" or "grandfather" => RelationshipType.Grandparent,
            "auntie" or "aunt" or "uncle" or "aunty" => RelationshipType.AuntUncle,
            "cousin" => RelationshipType.Cousin,
            "guardian" => RelationshipType.Guardian,
            "friend" => RelationshipType.Friend,
            _ => RelationshipType.OtherFamily,
        };
        // Other is set only for OtherFamily: "Stepmother" gives (OtherFamily, "Stepmother"), empty
        // gives (OtherFamily, "Next of kin"), and "Mum" gives (Mother, null).
        return (type, type == RelationshipType.OtherFamily ? text.Length > 0 ? text : "Next of kin" : null);
    }
}
