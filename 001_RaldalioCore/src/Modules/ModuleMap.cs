using System.Reflection;
using Raldalio.Core.Dashboards;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Modules;

/// <summary>
/// The fixed word map every question about a record is asked through.
/// Each area's names are the ones its backend already answers to, so
/// a switch stops exactly what the area calls that name and a phrase the backend
/// does not say means nothing here. Routes are normalised before looking: they
/// lose their query string and a trailing slash, so the switch matches what is
/// entered rather than the exact text.
/// </summary>
public static class ModuleMap
{
    /// <summary>The settings row (SETTINGS_SECTIONS, 25a).</summary>
    public const string SettingsSections = "settings";

    /// <summary>
    /// The map over a set of modules (the built-in catalogue, or a sample).
    /// Lookups build their inverse indexes once: building them on every call
    /// would cost a pass over the whole catalogue per route guard.
    /// </summary>
    public static ModuleLookups For(IReadOnlyList<ModuleDefinition> entries) => new(entries);

    /// <summary>The catalogue's map: what every runtime and test asks.</summary>
    public static ModuleLookups Catalogue { get; } = new(ModuleCatalog.Entries);

    /// <summary>Key constant to key group name.</summary>
    public static IReadOnlyDictionary<string, string> KeyGroupOfKey => ModuleLookups.KeyGroupOfKey;

    // Thin delegations to Catalogue.

    /// <summary>The module whose controller this is, or null.</summary>
    public static string? ModuleOfController(string controller) => Catalogue.ModuleOfController(controller);

    /// <summary>Every module a controller/action pair belongs to (25g).</summary>
    public static IReadOnlyList<string> ModulesOfAction(string controller, string action)
        => Catalogue.ModulesOfAction(controller, action);

    /// <summary>The module that answers for a permission key, or null.</summary>
    public static string? ModuleOfKey(string key) => Catalogue.ModuleOfKey(key);

    /// <summary>The module that answers for a permission key group, or null.</summary>
    public static string? ModuleOfKeyGroup(string group) => Catalogue.ModuleOfKeyGroup(group);

    /// <summary>The module that answers for a profile section, or null.</summary>
    public static string? ModuleOfRecordSection(string section) => Catalogue.ModuleOfRecordSection(section);

    /// <summary>The module that answers for a reach area, or null.</summary>
    public static string? ModuleOfReachArea(string area) => Catalogue.ModuleOfReachArea(area);

    public static string? ModuleOfCentre(string centre) => Catalogue.ModuleOfCentre(centre);

    /// <summary>Every module a centre's tab sits in (25g).</summary>
    public static IReadOnlyList<string> ModulesOfTab(string centre, string tab) => Catalogue.ModulesOfTab(centre, tab);

    /// <summary>The module that answers for a surface profile tab, or null.</summary>
    public static string? ModuleOfProfileTab(string tab) => Catalogue.ModuleOfProfileTab(tab);

    /// <summary>The module that answers for a phone-area tab, or null.</summary>
    public static string? ModuleOfPhoneTab(string tab) => Catalogue.ModuleOfPhoneTab(tab);

    /// <summary>Every module a request path sits under (25g). Bare routes excluded.</summary>
    public static IReadOnlyList<string> ModulesOfRoute(string path) => Catalogue.ModulesOfRoute(path);

    /// <summary>The module whose switch answers for a record kind, or null.</summary>
    public static string? ModuleOfRecordKind(string kind) => Catalogue.ModuleOfRecordKind(kind);

    /// <summary>The module that answers for a dashboard card, or null.</summary>
    public static string? ModuleOfCard(string cardId) => Catalogue.ModuleOfCard(cardId);

    /// <summary>The module that answers for a to-do-list kind, or null.</summary>
    public static string? ModuleOfToDoListKind(string kind) => Catalogue.ModuleOfToDoListKind(kind);

    /// <summary>The module that answers for a notification kind, or null.</summary>
    public static string? ModuleOfNotificationKind(string kind) => Catalogue.ModuleOfNotificationKind(kind);

    /// <summary>The module that answers for a search section, or null.</summary>
    public static string? ModuleOfSearchSection(string section) => Catalogue.ModuleOfSearchSection(section);

    /// <summary>The module that answers for a help centre, or null.</summary>
    public static string? ModuleOfHelpCentre(string centre) => Catalogue.ModuleOfHelpCentre(centre);

    /// <summary>The module a dotted help word answers to, or null.</summary>
    public static string? ModuleOfHelpWord(string word) => Catalogue.ModuleOfHelpWord(word);

    /// <summary>The module that answers for a claude area, or null.</summary>
    public static string? ModuleOfClaudeArea(string area) => Catalogue.ModuleOfClaudeArea(area);

    /// <summary>The module that answers for a replay family, or null.</summary>
    public static string? ModuleOfReplayFamily(string family) => Catalogue.ModuleOfReplayFamily(family);

    /// <summary>The module that answers for a job, of any kind, or null.</summary>
    public static string? ModuleOfJob(string job) => Catalogue.ModuleOfJob(job);

    /// <summary>Which of the ways a job is declared, or null.</summary>
    public static ModuleJobKind? KindOfJob(string job) => Catalogue.KindOfJob(job);

    /// <summary>The module that answers for a client application, or null.</summary>
    public static string? ModuleOfApp(string app) => Catalogue.ModuleOfApp(app);

    /// <summary>The module that answers for a reference list, or null.</summary>
    public static string? ModuleOfReferenceList(string list) => Catalogue.ModuleOfReferenceList(list);

    /// <summary>The module that answers for a system form, or null.</summary>
    public static string? ModuleOfSystemForm(string form) => Catalogue.ModuleOfSystemForm(form);

    /// <summary>The module that owns a settings switch, or null.</summary>
    public static string? ModuleOfSwitch(string key) => Catalogue.ModuleOfSwitch(key);

    /// <summary>The absolute, trailing-slash-free form a declared route is held in.</summary>
    public static string NormalisePath(string path)
    {
        // Surrounding spaces go first so " /a?x " cuts and trims like "/a?x".
        var p = path.Trim();
        // Query and fragment are cut before the slash trim, so "/a/?x=1" becomes "/a" rather than
        // keeping the slash.
        var cut = p.IndexOfAny(['?', '#']);
        if (cut >= 0)
        {
            p = p[..cut];
        }

        // A relative route gains a leading slash, so "api/x" and "/api/x" are held as the same
        // key.
        if (!p.StartsWith('/'))
        {
            p = "/" + p;
        }

        // The root "/" is kept as is; any longer path loses trailing slashes, so "/api/x//"
        // becomes "/api/x". An empty input becomes "/".
        return p.Length <= 1 ? p : p.TrimEnd('/');
    }
}

/// <summary>
/// One map over a set of modules, the inverse indexes built once
/// (25f): the built-in catalogue, or a sample for a test's lookup fakes.
/// </summary>
public sealed class ModuleLookups
{
    /// <summary>The module that owns a controller, or null.</summary>
    public string? ModuleOfController(string controller) => Owner("Controllers", controller);

    /// <summary>
    /// Every module a controller/action pair belongs to (25g): the controller's
    /// module first, then the action's own.
    /// </summary>
    public IReadOnlyList<string> ModulesOfAction(string controller, string action)
        => Chain(ModuleOfController(controller), Owner("Actions", controller + "." + action));

    /// <summary>The module that answers for a permission key, or null.</summary>
    public string? ModuleOfKey(string key)
    {
        // A key named directly wins over the group it sits in.
        if (Declared("Keys", key, out var module))
        {
            return module;
        }

        // Otherwise the key answers through its group in Permissions, so declaring a group covers
        // every key in it.
        return key is not null && KeyGroupOfKey.TryGetValue(key, out var group)
            ? ModuleOfKeyGroup(group)
            : null;
    }

    /// <summary>The module that answers for a permission key group, or null.</summary>
    public string? ModuleOfKeyGroup(string group) => Owner("KeyGroups", group);

    /// <summary>The module that answers for a profile section, or null.</summary>
    public string? ModuleOfRecordSection(string section) => Owner("RecordSections", section);

    /// <summary>The module that answers for a reach area, or null.</summary>
    public string? ModuleOfReachArea(string area) => Owner("ReachAreas", area);

    /// <summary>
    /// The centre's own module, or null when the centre is undeclared or its module is not
    /// switchable.
    /// </summary>
    public string? ModuleOfCentre(string centre) => Owner("Centres", centre);

    /// <summary>Every module a centre's tab sits in (25g).</summary>
    public IReadOnlyList<string> ModulesOfTab(string centre, string tab)
    {
        // The settings centre sits under the admin centre's settings tab.
        var above = string.Equals(centre, ModuleMap.SettingsSections, StringComparison.OrdinalIgnoreCase)
            ? ModulesOfTab(AdminCentre, ModuleMap.SettingsSections)
            : Chain(ModuleOfCentre(centre));
        // One slot beyond the chain above holds the tab's own module, so the order runs outer
        // centre first, tab last.
        var args = new string?[above.Count + 1];
        var i = 0;
        foreach (var module in above) args[i++] = module;
        // Tabs are declared as "centre:tab", so the same tab name in two centres can belong to two
        // modules.
        args[i] = Owner("Tabs", centre + ":" + tab);
        return Chain(args);
    }

    /// <summary>The module that answers for a surface profile tab, or null.</summary>
    public string? ModuleOfProfileTab(string tab) => Owner("ProfileTabs", tab);

    /// <summary>The module that answers for a phone-area tab, or null.</summary>
    public string? ModuleOfPhoneTab(string tab) => Owner("PhoneTabs", tab);

    /// <summary>Every module a request path sits under (25g). Bare routes excluded.</summary>
    public IReadOnlyList<string> ModulesOfRoute(string path)
    {
        // A blank path sits under no module, not under a declared root.
        if (string.IsNullOrWhiteSpace(path))
        {
            return [];
        }

        // The request path is normalised the same way the declared routes were, so both sides
        // compare alike.
        var p = ModuleMap.NormalisePath(path);
        // A declared "/" covers every path; otherwise a route covers itself and what sits below a
        // slash, so "/api/x" covers "/api/x/y" but not "/api/xy". Shorter routes come first,
        // giving the outermost module first.
        return Chain([.. _declared["Routes"]
            .Where(r => r.Key == "/"
                || string.Equals(p, r.Key, StringComparison.OrdinalIgnoreCase)
                || p.StartsWith(r.Key + "/", StringComparison.OrdinalIgnoreCase))
            .OrderBy(r => r.Key.Length)
            .Select(r => r.Value)]);
    }

    /// <summary>The module whose switch answers for a record kind, or null (25b).</summary>
    public string? ModuleOfRecordKind(string kind) => Owner("RecordKinds", kind);

    /// <summary>
    /// The module that answers for a dashboard card, or null (25h). A card no
    /// module declares is answered for by its area.
    /// </summary>
    public string? ModuleOfCard(string cardId)
    {
        // A card's own declaration wins over its area.
        if (Declared("Cards", cardId, out var module))
        {
            return module;
        }

        // Undeclared cards fall back to an "area:" entry, so one declaration covers every card in
        // that area.
        DashboardCardDef? card;
        return cardId is not null && (card = DashboardCards.Find(cardId)) is not null
            ? Owner("Cards", "area:" + card.Area)
            : null;
    }

    /// <summary>The module that answers for a to-do-list kind, or null (25j).</summary>
    public string? ModuleOfToDoListKind(string kind)
    {
        // A kind declared directly wins over its alert key.
        if (Declared("ToDoListKinds", kind, out var module))
        {
            return module;
        }

        // Otherwise the to-do row answers through its alert's key, declared under the same field.
        AlertKind? alert;
        return kind is not null && (alert = AlertSwitches.ForToDoListRow(kind)) is not null
            ? Owner("ToDoListKinds", alert.Key)
            : null;
    }

    /// <summary>The module that answers for a notification kind, or null (25j).</summary>
    public string? ModuleOfNotificationKind(string kind)
        => Owner("NotificationKinds", kind);

    /// <summary>
    /// The notification kinds a set switches off (25j). A kind no module
    /// declares is never among them: a kind added later delivers until it is
    /// declared.
    /// </summary>
    public IReadOnlyList<string> NotificationKindsOff(ModuleSet set)
        => _declared["NotificationKinds"]
            .Where(n => n.Value is not null && !set.IsOn(n.Value))
            .Select(n => n.Key).ToList();

    /// <summary>The module that answers for a search section, or null (25h).</summary>
    public string? ModuleOfSearchSection(string section) => Owner("SearchSections", section);

    /// <summary>The module that answers for a help centre, or null (25k).</summary>
    public string? ModuleOfHelpCentre(string centre) => Owner("HelpCentres", centre);

    /// <summary>The module a dotted help word answers to, or null (25k).</summary>
    public string? ModuleOfHelpWord(string word)
        => word is not null && _helpWords.TryGetValue(word, out var module)
            ? module
            : null;

    /// <summary>The module that answers for a claude area, or null.</summary>
    public string? ModuleOfClaudeArea(string area) => Owner("ClaudeAreas", area);

    /// <summary>The module that answers for a replay family, or null.</summary>
    public string? ModuleOfReplayFamily(string family) => Owner("ReplayFamilies", family);

    /// <summary>The module that answers for a job, of any kind, or null (25i).</summary>
    public string? ModuleOfJob(string job)
        => Owner("SurfaceJobs", job) ?? Owner("StateJobs", job)
            ?? Owner("UpkeepJobs", job) ?? Owner("HostJobs", job);

    /// <summary>Which of the ways a job is declared, or null (25i).</summary>
    public ModuleJobKind? KindOfJob(string job)
        => Declared("SurfaceJobs", job, out _) ? ModuleJobKind.Surface
            : Declared("StateJobs", job, out _) ? ModuleJobKind.State
            : Declared("UpkeepJobs", job, out _) ? ModuleJobKind.Upkeep
            : Declared("HostJobs", job, out _) ? ModuleJobKind.Host
            : null;

    /// <summary>The module that answers for a client application, or null.</summary>
    public string? ModuleOfApp(string app) => Owner("Apps", app);

    /// <summary>The module that answers for a reference list, or null.</summary>
    public string? ModuleOfReferenceList(string list) => Owner("ReferenceLists", list);

    /// <summary>The module that answers for a system form, or null.</summary>
    public string? ModuleOfSystemForm(string form) => Owner("SystemForms", form);

    /// <summary>The module that owns a settings switch, or null.</summary>
    public string? ModuleOfSwitch(string key) => Owner("Switches", key);

    // ------------------------------------------------------------------ machinery

    private const string AdminCentre = "admin";

    /// <summary>
    /// One case-insensitive table per field of ModuleOwns; a value of null marks a name owned by a
    /// module that is not switchable.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _declared;
    /// <summary>
    /// Help words map only to switchable modules; the first module with a word keeps it.
    /// </summary>
    private readonly Dictionary<string, string> _helpWords;

    /// <summary>Key constant to key group name.</summary>
    internal static IReadOnlyDictionary<string, string> KeyGroupOfKey { get; } =
        typeof(Permissions).GetNestedTypes(BindingFlags.Public)
            .SelectMany(group => group.GetFields(BindingFlags.Public | BindingFlags.Static)
                .Where(f => f.IsLiteral && f.FieldType == typeof(string))
                .Select(f => ((string?)f.GetRawConstantValue()!, group.Name)))
            .GroupBy(x => x.Item1, StringComparer.Ordinal)
            .ToDictionary(g => g.Key, g => g.First().Item2, StringComparer.Ordinal);

    /// <summary>
    /// Entries are read in order, so earlier entries win every clash of names.
    /// </summary>
    internal ModuleLookups(IReadOnlyList<ModuleDefinition> entries)
    {
        // Each field gets its own table, so the same name may sit under different modules in
        // different fields.
        _declared = ModuleOwns.FieldNames.ToDictionary(
            field => field,
            field =>
            {
                var map = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                foreach (var entry in entries)
                {
                    foreach (var name in entry.Owns.Field(field))
                    {
                        // The first declaration wins; a module that is not
                        // switchable answers with no module.
                        map.TryAdd(
                            field == "Routes" ? ModuleMap.NormalisePath(name) : name,
                            entry.Switchable ? entry.Key : null);
                    }
                }

                // Routes are stored normalised, so lookups must normalise too.
                return map;
            });

        // Modules that are not switchable own no help word, so such a word answers null.
        _helpWords = entries
            .Where(m => m.Switchable)
            .GroupBy(m => m.Word, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First().Key, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>The module a name declares, or null; a null name declares none.</summary>
    private bool Declared(string field, string? name, out string? module)
    {
        // Module is cleared first so a failed or null lookup never leaves a value behind.
        module = null;
        return name is not null && _declared[field].TryGetValue(name, out module);
    }

    /// <summary>
    /// An undeclared name and a name owned by a module that is not switchable both give null.
    /// </summary>
    private string? Owner(string field, string? name)
        => Declared(field, name, out var module) ? module : null;

    /// <summary>Distinct modules in the order the arguments give them.</summary>
    private static IReadOnlyList<string> Chain(params string?[] owners)
        => [.. owners.OfType<string>().Distinct(StringComparer.OrdinalIgnoreCase)];
}
