namespace Raldalio.Core.People;

using Raldalio.Core.Modules;

/// <summary>
/// How a required field is entered. A kind decides what collection asks for and what
/// the required-record reader shows, so a kind is never free text on the wire.
/// </summary>
public enum RequirementKind
{
    /// <summary>A single value on the record itself — the sex, the date of birth, a tick.</summary>
    Field,

    /// <summary>A whole list the record holds more than one of — it is met by any one entry naming it.</summary>
    AtLeastOne,

    /// <summary>A credential the record holds, which falls out of date — the police check, the licence, the visa.</summary>
    Credential,
}

/// <summary>
/// Who a requirement counts against.
/// </summary>
public enum RequirementScope
{
    /// <summary>Every person this requirement applies to.</summary>
    All,

    /// <summary>Only a person on a visa.</summary>
    OnVisa,

    /// <summary>Only someone holding one of the listed positions.</summary>
    Positions,

    /// <summary>Only a person with an active service line.</summary>
    ActiveServiceLine,
}

/// <summary>
/// One thing a complete record of a person is asked for, wherever it lives — on the
/// record, in the credentials kept of it, or as an entry on it.
///
/// <para>
/// <b><see cref="Key"/> is stored.</b> A selection is remembered <i>by</i> key, so
/// renaming a key strands every selection already made.
/// </para>
/// </summary>
public sealed record RequiredField(
    string Key,
    RequirementAppliesTo AppliesTo,
    string? Section,
    string? Tab,
    string Name,
    RequirementKind Kind,
    bool SeedRequired = false,
    RequirementScope Scope = RequirementScope.All,
    IReadOnlyList<string>? Positions = null);

/// <summary>
/// The catalogue every surface reads. Row order is display order — the dialog shows and
/// saves in it.
/// </summary>
public static class RequiredRecordCatalog
{
    /// <summary>
    /// Section labels appear exactly as the dialog shows them; a client row and a staff row with
    /// the same section share the same heading.
    /// </summary>
    private const string Id = "Information · Identity";

    private const string Contact = "Information · Contact";

    private const string Places = "Information · Places and location";

    private const string Teams = "Information · Teams";

    public const string Credentials = "Human resources · Credentials";

    /// <summary>
    /// Builds a staff row; only staff rows can carry positions.
    /// </summary>
    private static RequiredField S(string key, string section, string tab, string name,
        RequirementKind kind = RequirementKind.Field, bool seed = false, RequirementScope scope = RequirementScope.All,
        IReadOnlyList<string>? positions = null) =>
        new(key, RequirementAppliesTo.Staff, section, tab, name, kind, seed, scope, positions);

    /// <summary>
    /// Builds a client row, always scoped with no position list.
    /// </summary>
    private static RequiredField C(string key, string section, string tab, string name,
        RequirementKind kind = RequirementKind.Field, bool seed = false, RequirementScope scope = RequirementScope.All) =>
        new(key, RequirementAppliesTo.Client, section, tab, name, kind, seed, scope);

    /// <summary>The positions the driver licence requirement falls on.</summary>
    private static readonly string[] LicencePositions = ["Support Worker", "Senior Support Worker", "Team Leader"];

    /// <summary>The key a required credential is listed and counted by, off its type's id.</summary>
    public static string CredentialKey(int certificationTypeId) => $"cred_{certificationTypeId}";

    /// <summary>A required credential's catalogue row — one per credential certification
    /// type, named by the type's own name. The key is derived off the type's id.</summary>
    public static RequiredField CredentialField(int certificationTypeId, string name) =>
        new(CredentialKey(certificationTypeId), RequirementAppliesTo.Staff, Credentials, "hr", name, RequirementKind.Credential);

    /// <summary>Whether a credential type is a first aid certificate, by its name.</summary>
    public static bool IsFirstAid(string credentialTypeName) =>
        credentialTypeName.Replace(" ", string.Empty).Contains("firstaid", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A key must be unique across staff and client rows, because Find returns the first match;
    /// keys are stored, so changing one loses selections made with it.
    /// </summary>
    public static readonly IReadOnlyList<RequiredField> Fields =
    [
        // Staff profile — Information.
        S("s_title", Id, "information", "Title"),
        S("s_middle", Id, "information", "Middle name"),
        S("s_legal", Id, "information", "Legal name"),
        S("s_dob", Id, "information", "Date of birth"),
        S("s_gender", Id, "information", "Gender"),
        S("s_eth", Id, "information", "Ethnicity", RequirementKind.AtLeastOne),
        S("s_lang", Id, "information", "Language", RequirementKind.AtLeastOne),
        // The immigration status, entered on the HR tab.
        S("s_imm", Id, "hr", "Immigration status", RequirementKind.Field, seed: true),
        // Information — contact: how someone can be reached, and where.
        S("s_phone", Contact, "information", "Phone number", RequirementKind.AtLeastOne),
        S("s_email", Contact, "information", "Email address", RequirementKind.AtLeastOne),
        S("s_wemail", Contact, "information", "Work email"),
        S("s_pref", Contact, "information", "Preferred communication"),
        S("s_home", Places, "information", "Home address", RequirementKind.AtLeastOne),
        S("s_region", Places, "information", "Region"),
        S("s_district", Places, "information", "District"),
        S("s_team", Teams, "information", "Primary team"),
        S("emergency", "Information · Emergency contacts", "information", "Emergency contact", RequirementKind.AtLeastOne, seed: true),
        // HR — Employment.
        S("s_type", "Human resources · Employment", "hr", "Employment type"),
        S("s_hours", "Human resources · Employment", "hr", "Contracted hours"),
        S("s_start", "Human resources · Employment", "hr", "Start date"),
        S("s_source", "Human resources · Employment", "hr", "Recruitment source"),
        // The next staff review, dated from Staff Reviews.
        S("s_review", "Human resources · Employment", "information", "Next review"),
        // HR — Right to work: only someone on a visa needs these.
        S("s_passport", "Human resources · Right to work", "hr", "Passport number", RequirementKind.Field, seed: false, RequirementScope.OnVisa),
        S("s_visa", "Human resources · Right to work", "hr", "Visa", RequirementKind.Credential, seed: false, RequirementScope.OnVisa),
        // HR — Credentials: the police check reads from the credentials register.
        S("police", "Human resources · Credentials", "hr", "Police check", RequirementKind.Credential, seed: true),
        S("licence", "Human resources · Credentials", "hr", "Driver licence", RequirementKind.Credential, seed: true, RequirementScope.Positions, positions: LicencePositions),
        // Payroll.
        S("ird", "Payroll", "payroll", "IRD number", seed: true),
        S("s_empid", "Payroll", "payroll", "Staff ID"),
        S("bank", "Payroll", "payroll", "Bank account", seed: true),
        // Client profile — Information.
        C("c_title", Id, "information", "Title"),
        C("c_middle", Id, "information", "Middle name"),
        C("c_legal", Id, "information", "Legal name"),
        C("c_dob", Id, "information", "Date of birth"),
        C("c_gender", Id, "information", "Gender"),
        C("c_eth", Id, "information", "Ethnicity", RequirementKind.AtLeastOne),
        C("c_lang", Id, "information", "Language", RequirementKind.AtLeastOne),
        C("nhi", Id, "information", "NHI number", seed: true),
        C("c_phone", Contact, "information", "Phone number", RequirementKind.AtLeastOne),
        C("c_email", Contact, "information", "Email address", RequirementKind.AtLeastOne),
        C("c_pref", Contact, "information", "Preferred communication"),
        C("c_home", Places, "information", "Home address", RequirementKind.AtLeastOne),
        C("c_region", Places, "information", "Region"),
        C("c_district", Places, "information", "District"),
        C("c_team", Teams, "information", "Primary team"),
        C("primary", "Information · Support network", "information", "Primary contact"),
        C("c_emerg", "Information · Support network", "information", "Emergency contact", RequirementKind.AtLeastOne),
        C("c_gp", "Information · Support network", "information", "GP", RequirementKind.AtLeastOne),
        // A person on a service line is someone a review is owed to, so the
        // requirement falls on them and nobody else.
        C("c_review", "Information · Service review", "information", "Next service review",
            RequirementKind.Field, seed: false, scope: RequirementScope.ActiveServiceLine),
        // Client profile — Health.
        C("disability", "Health", "health", "Primary disability", RequirementKind.Field, seed: true),
        C("c_allergy", "Health", "health", "Allergies, or none known"),
    ];

    /// <summary>The entry for <paramref name="key"/>, or <c>null</c>.</summary>
    public static RequiredField? Find(string key)
    {
        // The match is exact and case-sensitive; a credential key made by CredentialKey is not in
        // this list and gives null.
        return Fields.FirstOrDefault(f => f.Key == key);
    }

    /// <summary>
    /// Why a requirement cannot be met, or <c>null</c> when it can. Every catalogued
    /// requirement can be met.
    /// </summary>
    public static string? Unavailable(string key)
    {
        // Always null for any key, including one not in the catalogue.
        return null;
    }

    /// <summary>
    /// The record sections the requirement is followed on. A field on a tab with no
    /// section of its own has none.
    /// </summary>
    public static IReadOnlyList<string> SectionsFor(RequiredField field) =>
        field.Key switch
        {
            "bank" => ["payroll", "bank"],
            "s_review" => ["staffreviews"],
            "c_review" => ["information", "reviews"],
            "c_gp" or "c_phone" or "c_email" or "primary" or "c_emerg" => ["information", "contact"],
            _ => field.Tab switch
            {
                "hr" => ["hr"],
                "payroll" => ["payroll"],
                "health" => ["health"],
                "information" when field.AppliesTo == RequirementAppliesTo.Client => ["information"],
                _ => Array.Empty<string>(),
            },
        };

    /// <summary>
    /// Whether the requirement is asked of this office — the module owning its tab is
    /// on, and so is the module owning every section from <see cref="SectionsFor"/>.
    /// A tab or section no module owns is always asked.
    /// </summary>
    public static bool AskedWith(RequiredField field, ModuleSet set, ModuleLookups? owners = null)
    {
        // Reading a null field or set would fail later with a less clear error, so both throw
        // here.
        ArgumentNullException.ThrowIfNull(field);
        ArgumentNullException.ThrowIfNull(set);
        // With no lookups given, the built-in module map decides ownership.
        var lookups = owners ?? ModuleMap.Catalogue;
        // A field whose SectionsFor list is empty passes the section test, because All is true
        // over an empty list, so only its tab is gated.
        return (lookups.ModuleOfProfileTab(field.Tab) is not { } module || set.IsOn(module))
            // The gate is per section as well as per tab.
            && SectionsFor(field).All(section => lookups.ModuleOfRecordSection(section) is not { } sectionModule || set.IsOn(sectionModule));
    }

    /// <summary>How a required field is entered — the label the roster shows.</summary>
    public static string KindWord(RequirementKind kind) => kind switch
    {
        RequirementKind.AtLeastOne => "At least one",
        RequirementKind.Credential => "Credential, in date",
        _ => "Field",
    };

    /// <summary>
    /// What a field is and who it falls on, in one line for the list the office edits
    /// it from. Derived rather than stored, so it cannot disagree with the rule.
    /// </summary>
    public static string Describe(RequiredField field, IReadOnlyList<string> positionsHeld)
    {
        // A Positions scope describes the positions the office chose, passed in, not the row's own
        // Positions list.
        var who = field.Scope switch
        {
            RequirementScope.OnVisa => "staff on a visa",
            RequirementScope.Positions => positionsHeld.Count > 0 ? string.Join(", ", positionsHeld) : "no positions chosen",
            RequirementScope.ActiveServiceLine => "clients with an active service line",
            _ => field.AppliesTo == RequirementAppliesTo.Staff ? "all staff" : "all clients",
        };
        // For example, the licence row with two positions chosen reads "Credential, in date ·
        // Support Worker, Team Leader".
        return $"{KindWord(field.Kind)} · {who}";
    }
}
