/*
 * Converts between ModuleKey enum values and the database's string keys, and classifies enum
 * values by their catalogue category. ToDbKeyMap is the single hand-written table. The static
 * constructor inverts it into a case-insensitive FromDbKeyMap and adds SERVICES and BILLING, which
 * the table lacks. Each category test turns a value into its string key, looks that key up with
 * ModuleCatalog.ByKey and compares the entry's category.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// Transitional bridge between the legacy <see cref="ModuleKey"/> enum and the
/// database’s string keys (e.g. ModuleKey.SIL ↔ "SIL"). Keeps DB queries and seeding
/// readable without introducing casts at every call site.
/// </summary>
public static class ModuleKeyExtensions
{
    /// <summary>
    /// Services has no row here; ToDbKey and CatalogCategory supply "SERVICES" for it separately.
    /// </summary>
    private static readonly Dictionary<ModuleKey, string> ToDbKeyMap = new()
    {
        [ModuleKey.Projects] = "PROJECTS",
        [ModuleKey.Payroll] = "PAYROLL",
        [ModuleKey.Messaging] = "MESSAGING",
        [ModuleKey.Reporting] = "REPORTING",
        [ModuleKey.Mobile] = "MOBILE",
        [ModuleKey.Demo] = "DEMO",
        [ModuleKey.Goals] = "GOALS",
        [ModuleKey.Compliance] = "COMPLIANCE",
        [ModuleKey.Property] = "PROPERTY",
        [ModuleKey.Invoicing] = "INVOICING",
        [ModuleKey.Forms] = "FORMS",
        [ModuleKey.SIL] = "SIL",
        [ModuleKey.QUAVAVAN] = "QUAVAVAN",
        [ModuleKey.Residential] = "RESIDENTIAL",
        [ModuleKey.AttendanceVerification] = "attendance_verification",
        [ModuleKey.GooglePlaces] = "GOOGLE_PLACES",
        [ModuleKey.Documents] = "DOCUMENTS",
        [ModuleKey.StaffAppraisals] = "STAFF_APPRAISALS",
        [ModuleKey.MyPlan] = "MY_PLAN",
        [ModuleKey.ServiceAgreements] = "SERVICE_AGREEMENTS",
        [ModuleKey.Notes] = "NOTES",
        [ModuleKey.Houses] = "HOUSES",
        [ModuleKey.Medications] = "MEDICATIONS",
        [ModuleKey.Appointments] = "APPOINTMENTS",
        [ModuleKey.CoreUsers] = "CORE_USERS",
        [ModuleKey.CoreRoster] = "CORE_ROSTER",
        [ModuleKey.CoreAuth] = "CORE_AUTH",
        [ModuleKey.CoreTeams] = "CORE_TEAMS",
        [ModuleKey.CoreRoles] = "CORE_ROLES",
        [ModuleKey.CoreLeave] = "CORE_LEAVE",
    };

    /// <summary>
    /// Filled in the static constructor. Field initialisers run before the constructor body, so
    /// ToDbKeyMap is complete when it is inverted.
    /// </summary>
    private static readonly Dictionary<string, ModuleKey> FromDbKeyMap;

    static ModuleKeyExtensions()
    {
        FromDbKeyMap = new Dictionary<string, ModuleKey>(StringComparer.OrdinalIgnoreCase);

        foreach (var pair in ToDbKeyMap)
        {
            // Uses indexer assignment rather than Add, so if two enum values shared a string the
            // later one would win instead of throwing.
            FromDbKeyMap[pair.Value] = pair.Key;
        }

        FromDbKeyMap["SERVICES"] = ModuleKey.Services;
        // "BILLING" parses to Invoicing, while ToDbKey(Invoicing) returns "INVOICING", so a round
        // trip turns the old key into the current one.
        FromDbKeyMap["BILLING"] = ModuleKey.Invoicing;
    }

    public static string ToDbKey(this ModuleKey module)
    {
        if (ToDbKeyMap.TryGetValue(module, out var key))
        {
            return key;
        }

        // Services is answered here because the map lacks it; any other unmapped value throws.
        if (module == ModuleKey.Services)
        {
            return "SERVICES";
        }

        throw new ArgumentOutOfRangeException(nameof(module), module, "Unknown ModuleKey");
    }

    public static ModuleKey? ParseDbKey(string? dbKey)
    {
        // Null and empty strings both give null, as does any unknown key. Matching ignores case,
        // so "sil" gives SIL.
        if (string.IsNullOrEmpty(dbKey))
        {
            return null;
        }

        return FromDbKeyMap.TryGetValue(dbKey, out var module) ? module : null;
    }

    /// <summary>
    /// Skips keys that do not parse, and the set merges duplicates. For example, ["SIL", "sil",
    /// "BILLING", "xyz"] gives {SIL, Invoicing}.
    /// </summary>
    public static HashSet<ModuleKey> ParseDbKeys(IEnumerable<string>? dbKeys)
    {
        if (dbKeys == null)
        {
            return new HashSet<ModuleKey>();
        }

        var result = new HashSet<ModuleKey>();

        foreach (var key in dbKeys)
        {
            var module = ParseDbKey(key);

            if (module.HasValue)
            {
                result.Add(module.Value);
            }
        }

        return result;
    }

    /// <summary>The module catalogue's category for this key, or null where it has none.</summary>
    private static ModuleCategory? CatalogCategory(ModuleKey module) =>
        ModuleCatalog.ByKey(ToDbKeyMap.TryGetValue(module, out var key)
            ? key
            : module == ModuleKey.Services ? "SERVICES" : null)?.Category;

    /// <summary>
    /// Services is excluded even though the catalogue's SERVICES entry is a WorkType, so of the
    /// mapped values only Projects ("PROJECTS") returns true.
    /// </summary>
    public static bool IsWorkType(this ModuleKey module) =>
        module != ModuleKey.Services && CatalogCategory(module) == ModuleCategory.WorkType;

    public static bool IsServiceType(this ModuleKey module) => CatalogCategory(module) == ModuleCategory.ServiceType;

    /// <summary>
    /// A value whose key has no catalogue entry, such as Reporting, counts as a feature here,
    /// because every other test returns false for it.
    /// </summary>
    public static bool IsFeature(this ModuleKey module) =>
        !module.IsWorkType() && !module.IsServiceType() && !module.IsCore() && module != ModuleKey.Services;

    public static bool IsCore(this ModuleKey module) => CatalogCategory(module) == ModuleCategory.Core;

    /// <summary>
    /// Returns the values of ToDbKeyMap, so "SERVICES" and "BILLING" are not among them.
    /// </summary>
    public static IReadOnlyCollection<string> AllDbKeys => ToDbKeyMap.Values;
}
