using Raldalio.Application.DTOs.Users;
using Raldalio.Core;
using Raldalio.Core.Modules;
using Raldalio.Core.People;

namespace Raldalio.Application.Help;

/// <summary>
/// Who the reader in front of the Help hall is, and which of its guides they are cleared to open:
/// administrator, client or rostered; the keys they hold; whether they are a general manager;
/// which of the organisation's switches are on; whether they stand on their own record or on a
/// record at all; their rank; and which modules they reach.
/// </summary>
public sealed record HelpReader(
    bool Administrator,
    bool Client,
    bool Rostered,
    Func<string, bool> Holds,
    bool GeneralManager = false,
    Func<string, bool>? SwitchedOn = null)
{
    /// <summary>
    /// The lower-cased form of the appointments module's name, worked out once when the type is
    /// first loaded.
    /// </summary>
    public static readonly string AppointmentsOn = "APPOINTMENTS".ToLowerInvariant();

    /// <summary>
    /// Both words are matched by the switch in SwitchesOf as constants, so they must stay const
    /// rather than readonly.
    /// </summary>
    public const string HousesWord = "houses";
    public const string DemoWord = "demo";

    /// <summary>The words of every module that can be switched on or off.</summary>
    public static readonly IReadOnlyList<string> ModuleWords =
        ModuleCatalog.All.Where(m => m.Switchable).Select(m => m.Word).ToList();

    /// <summary>The switches that belong to the reader rather than to a module.</summary>
    public static readonly IReadOnlyList<string> ReaderSwitches = [HousesWord, DemoWord];

    /// <summary>
    /// Module words come first and the reader's own switches after them; SwitchSet copies this list
    /// for ordinal lookups.
    /// </summary>
    public static readonly IReadOnlyList<string> Switches = [.. ModuleWords, .. ReaderSwitches];
    private static readonly HashSet<string> SwitchSet = new(Switches, StringComparer.Ordinal);

    /// <summary>
    /// Each dashboard word is true only when the reader's computed Dashboard is exactly that
    /// dashboard, so at most one of them holds for any reader.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, PersonalDashboard> Dashboards =
        new Dictionary<string, PersonalDashboard>
        {
            ["dashboard-admin"] = PersonalDashboard.Administrator,
            ["dashboard-gm"] = PersonalDashboard.GeneralManager,
            ["dashboard-manager"] = PersonalDashboard.ServiceManager,
            ["dashboard-assistant"] = PersonalDashboard.AdminAssistant,
        };

    /// <summary>The words that describe the reader themselves.</summary>
    public static readonly IReadOnlyList<string> ReaderWords =
    [
        "staff", "leader", "gm", "client", "admin", "own", "record", "ended",
        .. ReaderSwitches,
        .. Dashboards.Keys
    ];

    /// <summary>Builds the reader from their loaded permissions.</summary>
    public static HelpReader From(UserPermissionsDto p)
    {
        // The modules are built once and passed both to SwitchesOf and to the Modules property, so
        // switch words and key tests read the same set.
        ModuleSet modules = ModuleSet.From(p.Modules, p.ModulesStamp, p.AppointmentsOn, p.MedicationsOn);
        return new HelpReader(
            p.IsAdministrator,
            p.IsClient,
            p.RosteredPosition,
            p.HasPermission,
            ManagerRules.IsGeneralManager(p.IsSuperAdmin, p.RoleRank),
            SwitchesOf(modules, p.ReachesHouse, p.DemoOn))
        {
            Rank = p.RoleRank,
            Modules = modules
        };
    }

    /// <summary>
    /// Whether each of the help hall's switch words is on: the houses and demo switches need
    /// both the reader's own standing and their module, every other word its module.
    /// </summary>
    public static Func<string, bool> SwitchesOf(ModuleSet modules, bool reachesHouse, bool demoOn)
    {
        // Checked here, because otherwise a null set would only fail later, when a switch word is
        // first tested.
        ArgumentNullException.ThrowIfNull(modules);
        // For example, "houses" is on only when the reader reaches a house and the HOUSES module
        // is on; a word that maps to no module is always off.
        return word => word switch
        {
            HousesWord => reachesHouse && modules.IsOn("HOUSES"),
            DemoWord => demoOn && modules.IsOn("DEMO"),
            _ => ModuleMap.ModuleOfHelpWord(word) is { } module && modules.IsOn(module)
        };
    }

    /// <summary>A reader with no modules loaded: every switch is off and the modules are marked unread.</summary>
    public HelpReader WithoutModules() => this with
    {
        Modules = NoModules,
        SwitchedOn = _ => false,
        ModulesUnread = true,
    };

    /// <summary>
    /// No modules and no stamp, so every IsOn test on this set is expected to fail.
    /// </summary>
    private static readonly ModuleSet NoModules = ModuleSet.From([], null);

    /// <summary>Whether the guide's page is the reader's own record.</summary>
    public bool OnOwnRecord { get; init; }

    /// <summary>Whether the guide's page is a record at all.</summary>
    public bool OnARecord { get; init; }

    /// <summary>The reader's role rank.</summary>
    public int Rank { get; init; }

    /// <summary>
    /// The reader's modules — see <see cref="ModuleSet" /> for the stamp. None when nothing
    /// has been loaded, in which case no module test narrows the reader.
    /// </summary>
    public ModuleSet? Modules { get; init; }

    /// <summary>The module catalogue's lookups.</summary>
    public ModuleLookups Owners { get; init; } = ModuleMap.Catalogue;

    /// <summary>Whether the reader's modules were never read.</summary>
    public bool ModulesUnread { get; init; }

    /// <summary>A reader who is known to be nobody in particular: rostered staff holding no key.</summary>
    public static readonly HelpReader Unknown = new(false, false, true, _ => false);

    /// <summary>A reader who passes every test: an administrator holding every key.</summary>
    public static readonly HelpReader Everyone = new(true, false, false, _ => true);

    /// <summary>The words the help frame recognises — <see cref="ReaderWords" /> and <see cref="ModuleWords" />.</summary>
    public static readonly IReadOnlyList<string> Words = [.. ReaderWords, .. ModuleWords];
    /// <summary>
    /// Ordinal, so "Admin" is not the word "admin"; IsUnknownWord relies on this exact match.
    /// </summary>
    private static readonly HashSet<string> WordSet = new(Words, StringComparer.Ordinal);

    /// <summary>Whether the module that owns a key is switched on for the reader.</summary>
    public bool KeyOn(string key) =>
        Modules is not { } modules || ModulePermissions.IsOn(modules, key, Owners);

    /// <summary>
    /// Whether the reader reaches the page a guide is about. A page outside every module
    /// is open to everyone.
    /// </summary>
    public bool CentreOn(string centre)
    {
        // With nothing loaded, no module test narrows the reader, so every page is open.
        if (Modules is null)
        {
            return true;
        }

        // A page with no prefix belongs to no module and is open to everyone.
        string? prefix = HelpGuides.PrefixOf(centre);
        if (prefix is null)
        {
            return true;
        }

        // A prefix that no module owns is also open; only a known module that is switched off
        // closes the page.
        return Owners.ModuleOfHelpCentre(prefix) is not { } module || Modules.IsOn(module);
    }

    /// <summary>
    /// Whether the reader meets one clause of a guide's needs; a clause the vocabulary does not
    /// know reads as false.
    /// </summary>
    public bool Meets(string part)
    {
        // Only a single leading '!' is stripped; "!!x" negates "!x", which then runs through this
        // branch again.
        if (part.StartsWith('!'))
        {
            // For example, "!admin" becomes "admin", so it holds only for non-administrators.
            var word = part[1..];

            // A negated word nobody knows, or a switch or key while the modules are unread,
            // never opens a guide.
            if (IsUnknownWord(word) || ModulesUnread && (SwitchSet.Contains(word) || Owners.ModuleOfKey(word) is not null))
            {
                // Returning false here, rather than negating, keeps a guide closed when its test
                // cannot really be answered.
                return false;
            }

            // A negated key is true for a reader who lacks the key or whose module for it is off.
            return !Meets(word);
        }

        // Order matters: known words, then switches, then dashboards, and only then key-shaped
        // text, so a word that looks like a key never reaches Holds.
        return part switch
        {
            "admin" => Administrator,
            "client" => Client,
            "staff" => Administrator || !Client,
            "leader" => Administrator || (!Client && !Rostered),
            "gm" => Administrator || GeneralManager,
            "own" => OnOwnRecord,
            "record" => OnARecord,
            "ended" => Administrator
                || EndedPeopleRules.SeesEnded(false, Rank, HoldsOn("USERS_VIEW_TERMINATED")),
            // A switch is off while the modules are unread, and on when no switches were given.
            _ when SwitchSet.Contains(part) =>
                !ModulesUnread && (SwitchedOn is null || SwitchedOn(part)),
            _ when Dashboards.TryGetValue(part, out var dashboard) => Dashboard == dashboard,
            _ when !IsKeyShaped(part) => false,  // a word nobody taught — stay closed
            _ => KeyOn(part) && (Administrator || Holds(part))
        };
    }

    /// <summary>Key-shaped — upper case, digits, underscores.</summary>
    private static bool IsKeyShaped(string part) =>
        part.Length > 0 && part.All(static c => c is >= 'A' and <= 'Z' or >= '0' and <= '9' or '_');

    /// <summary>A word the frame does not know and that is not shaped like a key.</summary>
    private static bool IsUnknownWord(string part) => !WordSet.Contains(part) && !IsKeyShaped(part);

    /// <summary>The dashboard the reader would be shown; none for a client.</summary>
    private PersonalDashboard? Dashboard =>
        Administrator ? PersonalDashboard.Administrator :
        GeneralManager ? PersonalDashboard.GeneralManager :
        Client ? null :
        ManagerRules.DashboardFor(false, false, 0, HoldsOn);

    /// <summary>Holds a key whose module is switched on.</summary>
    private bool HoldsOn(string key) => KeyOn(key) && Holds(key);

    /// <summary>This reader clears one guide's tags — its page and every grip among them.</summary>
    public bool MayRead(HelpGuide guide) => CentreOn(guide.Centre) && Passes(guide.Needs);

    /// <summary>One guide's clauses: any way whose '+'-joined parts are all met.</summary>
    public bool Passes(IReadOnlyList<string> ways) => ways.Count == 0 || ways.Any(way =>
        way.Split('+', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).All(Meets));
}
