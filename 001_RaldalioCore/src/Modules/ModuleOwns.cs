/*
 * Holds one module's holdings as arrays of natural keys, one array per field, readable by property
 * or by field name. FieldNames lists the 27 names, and Field maps each name one-to-one to its
 * property. All walks FieldNames in order and flattens each array into (field, name) pairs, and
 * IsEmpty is true exactly when All yields nothing. A new field needs a property, an entry in
 * FieldNames and a case in Field: without the list entry All skips it, and without the case Field
 * throws ArgumentOutOfRangeException for that name.
 */
namespace Raldalio.Core.Modules;

/// <summary>One module's holdings, each group an array of natural keys.
/// The field name is the pluralised form of the kind, so
/// <c>owns.Field("Controllers")</c> reads the same as the field it stands for.</summary>
public sealed class ModuleOwns
{
    /// <summary>
    /// One shared instance whose arrays are all empty, so its IsEmpty is true; callers holding None
    /// all see the same object.
    /// </summary>
    public static readonly ModuleOwns None = new();

    /// <summary>Whether the module owns nothing at all.</summary>
    public bool IsEmpty => All().Any() is false;

    /// <summary>
    /// Every field is init-only and starts as an empty array, so one left out of an object
    /// initializer yields no pairs from All. Order inside an array is kept and duplicates are not
    /// removed. For example, Controllers = ["a", "b"] with Keys = ["k"] makes All yield
    /// (Controllers, a), (Controllers, b), (Keys, k), because Controllers comes before Keys in
    /// FieldNames.
    /// </summary>
    public string[] Controllers { get; init; } = [];
    public string[] Actions { get; init; } = [];
    public string[] KeyGroups { get; init; } = [];
    public string[] Keys { get; init; } = [];
    public string[] RecordSections { get; init; } = [];
    public string[] ReachAreas { get; init; } = [];
    public string[] Centres { get; init; } = [];
    public string[] Tabs { get; init; } = [];
    public string[] ProfileTabs { get; init; } = [];
    public string[] PhoneTabs { get; init; } = [];
    public string[] Routes { get; init; } = [];
    public string[] RecordKinds { get; init; } = [];
    public string[] Cards { get; init; } = [];
    public string[] ToDoListKinds { get; init; } = [];
    public string[] NotificationKinds { get; init; } = [];
    public string[] SearchSections { get; init; } = [];
    public string[] HelpCentres { get; init; } = [];
    public string[] ClaudeAreas { get; init; } = [];
    public string[] ReplayFamilies { get; init; } = [];
    public string[] SurfaceJobs { get; init; } = [];
    public string[] StateJobs { get; init; } = [];
    public string[] UpkeepJobs { get; init; } = [];
    public string[] HostJobs { get; init; } = [];
    /// <summary>
    /// An ordinary field like the others; nothing in this class checks its entries against
    /// KnownApps.
    /// </summary>
    public string[] Apps { get; init; } = [];
    public string[] ReferenceLists { get; init; } = [];
    public string[] SystemForms { get; init; } = [];
    public string[] Switches { get; init; } = [];

    /// <summary>The field names, in declaration order.</summary>
    public static readonly IReadOnlyList<string> FieldNames =
    [
        "Controllers", "Actions", "KeyGroups", "Keys", "RecordSections", "ReachAreas", "Centres",
        "Tabs", "ProfileTabs", "PhoneTabs", "Routes", "RecordKinds", "Cards", "ToDoListKinds",
        "NotificationKinds", "SearchSections", "HelpCentres", "ClaudeAreas", "ReplayFamilies",
        "SurfaceJobs", "StateJobs", "UpkeepJobs", "HostJobs", "Apps", "ReferenceLists",
        "SystemForms", "Switches"
    ];

    /// <summary>The apps a module may speak through.</summary>
    public static readonly IReadOnlyList<string> KnownApps = ["phone", "terminal", "visitor-log", "pharmacy", "forms-site", "meeting-room"];

    /// <summary>The holdings a module declares, by field name.</summary>
    public string[] Field(string name) => name switch
    {
        "Controllers"      => Controllers,
        "Actions"          => Actions,
        "KeyGroups"        => KeyGroups,
        "Keys"             => Keys,
        "RecordSections"   => RecordSections,
        "ReachAreas"       => ReachAreas,
        "Centres"          => Centres,
        "Tabs"             => Tabs,
        "ProfileTabs"      => ProfileTabs,
        "PhoneTabs"        => PhoneTabs,
        "Routes"           => Routes,
        "RecordKinds"      => RecordKinds,
        "Cards"            => Cards,
        "ToDoListKinds"    => ToDoListKinds,
        "NotificationKinds" => NotificationKinds,
        "SearchSections"   => SearchSections,
        "HelpCentres"      => HelpCentres,
        "ClaudeAreas"      => ClaudeAreas,
        "ReplayFamilies"   => ReplayFamilies,
        "SurfaceJobs"      => SurfaceJobs,
        "StateJobs"        => StateJobs,
        "UpkeepJobs"       => UpkeepJobs,
        "HostJobs"         => HostJobs,
        "Apps"             => Apps,
        "ReferenceLists"   => ReferenceLists,
        "SystemForms"      => SystemForms,
        "Switches"         => Switches,
        _ => throw new ArgumentOutOfRangeException(nameof(name), name, "Not a field of ModuleOwns.")
    };

    /// <summary>Every holding, in field order — field name, then natural key.</summary>
    public IEnumerable<(string Field, string Name)> All() =>
        FieldNames.SelectMany(field => Field(field).Select(name => (field, name)));
}
