using Raldalio.Client.Export;
using Raldalio.Client.ValraNix;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Admin;

/// <summary>
/// The decisions under Admin → Modules, pulled out where they can be tested without Blazor.
/// The switches are ValraNix's to throw, so nothing on this tab changes anything.
///
/// What is left is the list of what the organisation has, and what each part includes, which is not
/// something it can change and is useful to know. The export gives the same rows as the screen.
/// </summary>
public static class AdminModulesRules
{
    public const string Title = "Modules";
    public const string Hint = "To change what your organisation has, contact ValraNix.";
    public const string Sub = "The parts of Raldalio your organisation has, and what each one includes";
    public const string Note = "The parts of Raldalio your organisation has";

    public const string About = "The parts of Raldalio your organisation has. ValraNix switches them on and off for you, so nothing on this tab changes anything. A part that is switched off leaves nothing behind on any screen, and switching it back on brings everything back as it was. A change shows here within two minutes, and History records it, by ValraNix, with the reason.";
    public const string FollowsTypes = "Follows its service types.";

    public static string CountNote(ModuleSet set)
    {
        // The count comes from ModuleOffer, not from the rows on this tab. So it can include parts
        // that are not shown here.
        var (on, total) = ModuleOffer.Counts(set);
        return $"{on:N0} of {total:N0} on";
    }

    /// <summary>
    /// The list of what the organisation has, as the page draws it: the parts that are always on, then,
    /// where Services is on, the parts that follow the service types and the parts that need Services,
    /// then the parts for any organisation.
    /// </summary>
    public static IReadOnlyList<Group> Groups(ModuleSet set)
    {
        var always = new List<Row>();
        var types = new List<Row>();
        var services = new List<Row>();
        var chosen = new List<Row>();

        // Reserved parts are not offered.
        foreach (var m in ModuleCatalog.All.Where(m => !m.Reserved))
        {
            switch (m.Category)
            {
                case ModuleCategory.AlwaysOn:
                    // Parts that are always on get no on/off check, so their state reads "Always
                    // on" whatever the set says.
                    always.Add(RowOf(m, "Always on"));
                    break;
                case ModuleCategory.FollowsServiceTypes:
                    types.Add(OnOff(m, set, FollowsTypes));
                    break;
                case ModuleCategory.RequiresServices:
                    services.Add(OnOff(m, set));
                    break;
                default:
                    (OrganisationRecordRules.NeedsServices(m.Key) ? services : chosen).Add(OnOff(m, set));
                    break;
            }
        }

        var groups = new List<Group>();
        if (always.Count > 0)
        {
            groups.Add(new Group("Always on", null, always));
        }
        // Rows that follow the service types or need Services are built even when Services is off,
        // but their groups are only added when Services is on. With Services off, those parts
        // appear in no group, on screen or in the export.
        if (set.IsOn("SERVICES"))
        {
            if (types.Count > 0)
            {
                groups.Add(new Group("Work type", null, types));
            }
            if (services.Count > 0)
            {
                groups.Add(new Group("Services", "Each needs Services", services));
            }
        }
        if (chosen.Count > 0)
        {
            groups.Add(new Group("For any organisation", null, chosen));
        }
        return groups;
    }

    /// <summary>
    /// Everything the tab shows, in the order it is drawn, flat: one row per part, with the count and
    /// the hint as the sheet's note. Same order and same words as the screen.
    /// </summary>
    public static CsvExport ExportOf(ModuleSet set)
    {
        const string title = Title;
        string note = CountNote(set) + " · " + AdminModulesRules.Hint;

        var header = new[] { "Group", "Part", "State", "What it includes", "Links" };
        var rows = new List<IReadOnlyList<string>>();

        // The export is built from Groups, so it keeps the screen's order and leaves out the same
        // parts. With Services off, the service rows are missing from the sheet too.
        rows.AddRange(Groups(set).SelectMany(g => g.Rows.Select(r => (IReadOnlyList<string>)[
            g.Title,
            r.Name,
            r.State,
            string.Join(" ", new[] { r.Line, r.Caption ?? "" }.Where(s => s.Length > 0)),
            r.Links ?? "",
        ])));
        return new CsvExport(title, note, header, rows);
    }

    /// <summary>
    /// The tone follows the state: "good" when the part is on and "muted" when it is off. The
    /// caption is passed through unchanged.
    /// </summary>
    private static Row OnOff(ModuleDefinition m, ModuleSet set, string? caption = null)
        => set.IsOn(m.Key) ? RowOf(m, "On", "good", caption) : RowOf(m, "Off", "muted", caption);

    /// <summary>
    /// The words a person sees do not have to be the words the product team writes them in. Where a part
    /// is listed here, its name and line are shown instead of the definition's.
    /// </summary>
    public static readonly IReadOnlyDictionary<string, (string Name, string Line)> StaffWords = new Dictionary<string, (string Name, string Line)>(StringComparer.OrdinalIgnoreCase)
    {
        ["CORE_USERS"] = ("People", "People and their records, profiles, training and certificates"),
        ["CORE_ROSTER"] = ("Shifts and availability", "Staff shifts, cover and when staff are available"),
        ["CORE_AUTH"] = ("Signing in", "Signing in and your organisation's settings"),
        ["CORE_TEAMS"] = ("Teams", "Teams, who is in each one, and who sees whom"),
        ["CORE_ROLES"] = ("Positions", "Positions and what each one lets a person do"),
        ["CORE_LEAVE"] = ("Leave", "Staff leave requests, approvals and expenses"),
        ["PAYROLL"] = ("Payroll", "Timesheets and pay worked out from the roster"),
        ["GOOGLE_PLACES"] = ("Address lookup", "Suggests addresses as you type them"),
        ["DEMO"] = ("Demo", "Sample data for showing Raldalio to others"),
    };

    private static Row RowOf(ModuleDefinition m, string state, string tone = "neutral", string? caption = null)
    {
        // The staff words replace both the name and the line together. The lookup ignores case, so
        // a key written in a different case still matches.
        var name = StaffWords.TryGetValue(m.Key, out var words) ? words.Name : m.Name;
        var line = StaffWords.TryGetValue(m.Key, out words) ? words.Line : m.Line;
        return new Row(m.Key, name, line, Links(m), caption, state, tone);
    }

    /// <summary>
    /// The links under a part, in terms a person can act on. The definition talks in keys; a person
    /// reads the names of the parts.
    /// </summary>
    public static string? Links(ModuleDefinition m)
    {
        var lines = new List<string>();
        if (m.Needs.Count > 0)
        {
            // A needed key is resolved by key or alias to its definition's name, not to the staff
            // words. A key that resolves to nothing is shown as the key itself.
            lines.Add("Needs " + And(m.Needs.Select(k => ModuleCatalog.ByKeyOrAlias(k)?.Name ?? k).ToList()) + ".");
        }
        // The reverse links read every part in the catalogue, including reserved ones, and they
        // match keys ignoring case. So "Needed by" can name a part that is never shown as a row.
        var needed = ModuleCatalog.All.Where(o => o.Needs.Contains(m.Key, StringComparer.OrdinalIgnoreCase)).Select(o => o.Name).ToList();
        if (needed.Count > 0)
        {
            lines.Add("Needed by " + And(needed) + ".");
        }
        // Null rather than an empty string, so the row carries no links at all. The export turns
        // that null into "".
        return lines.Count == 0 ? null : string.Join(" ", lines);
    }

    /// <summary>
    /// Names are joined with commas, with "and" before the last. ["A","B","C"] gives "A, B and C",
    /// and ["A","B"] gives "A and B".
    /// </summary>
    private static string And(IReadOnlyList<string> names) => names.Count switch
    {
        0 => "",
        1 => names[0],
        _ => string.Join(", ", names.Take(names.Count - 1)) + " and " + names[^1],
    };

    /// <summary>One part's row, as the staff's words give it and as the page draws it.</summary>
    public sealed record Row(string Key, string Name, string Line, string? Links, string? Caption, string State, string Tone);

    /// <summary>One heading's group of rows, with the heading's own note where the heading does not say all of it.</summary>
    public sealed record Group(string Title, string? Note, IReadOnlyList<Row> Rows);
}
