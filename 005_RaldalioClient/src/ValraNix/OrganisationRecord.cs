using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Client.ValraNix;

/// <summary>
/// The short record of one organisation for ValraNix - what it has in Raldalio and the history of
/// switches.
/// </summary>
public static class OrganisationRecordRules
{
    /// <summary>A group that always reads as on - the platform's core parts of Raldalio.</summary>
    public const string AlwaysOnGroup = "Always on";
    /// <summary>The other groups of the record.</summary>
    public const string WorkTypeGroup = "Work type";
    public const string ServicesGroup = "Services";
    /// <summary>What this group means - a module needs an organisation that performs services.</summary>
    public const string ServicesGroupNote = "Each needs Services";
    public const string AnyOrganisationGroup = "For any organisation";

    /// <summary>One line under a module that cannot be switched off - the platform's own pages, not a programme.</summary>
    public const string AlwaysOn = "Always on";

    public const string On = "On";
    public const string Off = "Off";

    /// <summary>The words of the control that leads back to the list.</summary>
    public const string BackLabel = "All organisations";
    /// <summary>The hint on that control - where it goes.</summary>
    public const string BackTitle = "Back to the organisations list";
    /// <summary>The heading of the group of switches.</summary>
    public const string ModulesTitle = "Modules";
    public const string HistoryTitle = "History";
    /// <summary>The one footnote - how fast a switch reaches what people here see.</summary>
    public const string Foot = "Staff see the change within two minutes.";

    /// <summary>The noun after the day's count of switches.</summary>
    public const string HistoryNounOne = "change";
    public const string HistoryNounMany = "changes";

    /// <summary>The line under the organisation's name - what it is using and when it was set up.</summary>
    public static string HeadLine(OrganisationModulesDto o) =>
        $"{OrganisationListRules.ModulesOn(o.ModulesOn, o.ModulesOffered)} modules on · set up {SetUpLong(o.CreatedAt)}";

    /// <summary>The date the organisation was set up - long form, for a record's head.</summary>
    public static string SetUpLong(DateTime createdAtUtc) =>
        NzClock.ToNz(createdAtUtc).ToString("d MMMM yyyy", NzCulture.Nz);

    /// <summary>The modules line - how many of the programmes are on. The trailing phrase is constant;
    /// only the count changes.</summary>
    public static string ModulesNote(OrganisationModulesDto o) =>
        $"{OrganisationListRules.ModulesOn(o.ModulesOn, o.ModulesOffered)} switched on";

    /// <summary>The hint under Modules, naming the organisation.</summary>
    public static string ModulesHint(string organisation)
        => $"Switching a part off hides it from everyone at {organisation}.";

    /// <summary>The lead above the groups - what the organisation is using and what a switch-off does.</summary>
    public static string ModulesAbout(string organisation) =>
        $"What {organisation} has in Raldalio. A part that is switched off leaves nothing behind on any screen, and switching it back on brings everything back as it was. Each switch asks first and is recorded in History.";

    /// <summary>The History group's hint - what the list holds.</summary>
    public static string HistoryHint(string organisation)
        => $"Every switch at {organisation}, who in ValraNix made it and why.";

    /// <summary>The chips under the organisation's name - the kind of work it performs, then its state.</summary>
    public static IReadOnlyList<(string Text, string Tone)> Chips(OrganisationModulesDto o)
    {
        var chips = new List<(string Text, string Tone)>
        {
            (OrganisationListRules.KindOfWork(o.Services), "neutral"),
            (OrganisationListRules.Status(o.Status), o.Status switch
            {
                TenantStatus.Active => "good",
                TenantStatus.Pending => "bad",
                _ => "muted"
            })
        };
        // The Demo chip always comes after the kind-of-work and status chips.
        if (o.IsDemo) chips.Add(("Demo", "neutral"));
        return chips;
    }

    /// <summary>The record's groups in reading order. "Always on" first; "Work type" and its Services
    /// group only for an organisation that performs services. A group that ends up empty is not returned. Never throws.</summary>
    /// <param name="noClientsYet">True when this organisation has no clients yet. The work-type groups are
    /// shown in that case, though it does not perform services.</param>
    public static IReadOnlyList<Group> Groups(OrganisationModulesDto o, bool noClientsYet = false)
    {
        var alwaysOn = new List<Row>();
        var work = new List<Row>();
        var services = new List<Row>();
        var anyone = new List<Row>();

        foreach (var m in o.Modules)
        {
            // A module with an unrecognised kind is read as work.
            var kind = Enum.TryParse<ModuleCategory>(m.Group, ignoreCase: true, out var parsed) ? parsed : ModuleCategory.Work;
            switch (kind)
            {
                case ModuleCategory.Shared:
                    // The platform's own parts. States the fact rather than naming a thing being switched.
                    alwaysOn.Add(RowOf(m, fixedWords: AlwaysOn));
                    break;
                case ModuleCategory.Facilitator:
                    // The flag reads what was decided, not a sentence.
                    work.Add(RowOf(m, fixedWords: m.IsOn ? On : Off));
                    break;
                case ModuleCategory.Reach:
                    // Reach modules always go to Services, with no check on their declared
                    // dependencies.
                    services.Add(RowOf(m, fixedWords: null));
                    break;
                default:
                    // Work (or a kind this screen does not recognise), placed by whether what it uses
                    // needs an organisation that performs services.
                    (NeedsServices(m.Key) ? services : anyone).Add(RowOf(m, fixedWords: null));
                    break;
            }
        }

        var groups = new List<Group>();
        // Groups are added in reading order and only when non-empty, so a record with no modules
        // returns an empty list.
        if (alwaysOn.Count > 0) groups.Add(new Group(AlwaysOnGroup, null, alwaysOn));
        // Work-type and Services rows are collected either way but dropped together unless the
        // organisation performs services or has no clients yet. Always on and For any organisation
        // are shown regardless.
        if (o.Services || noClientsYet)
        {
            if (work.Count > 0) groups.Add(new Group(WorkTypeGroup, null, work));
            if (services.Count > 0) groups.Add(new Group(ServicesGroup, ServicesGroupNote, services));
        }
        if (anyone.Count > 0) groups.Add(new Group(AnyOrganisationGroup, null, anyone));
        return groups;
    }

    /// <summary>Does a module need an organisation that performs services? Reads its declared dependencies
    /// for SERVICES. False for a key the catalogue does not know.</summary>
    public static bool NeedsServices(string key)
    {
        var module = ModuleCatalog.ByKey(key);
        // Matching SERVICES ignores case. A module missing from the catalogue reads as not needing
        // services.
        return module is not null && module.Needs.Contains("SERVICES", StringComparer.OrdinalIgnoreCase);
    }

    private static Row RowOf(OrganisationModuleDto m, string? fixedWords)
    {
        // A fixed line (Always on, On or Off) always removes the switch, whatever the module says
        // about being switchable.
        var switchable = m.Switchable && fixedWords is null;
        var uses = new[] { m.Needs, m.NeededBy }
            .Where(s => !string.IsNullOrWhiteSpace(s))
            .Select(s => s.Trim());
        return new Row(
            m.Key,
            m.Name,
            m.Line,
            m.IsOn,
            switchable,
            switchable ? null : fixedWords ?? (m.IsOn ? AlwaysOn : null),
            string.Join(" ", uses) is { Length: > 0 } links ? links : null,
            string.IsNullOrWhiteSpace(m.Refusal) ? null : m.Refusal.Trim());
    }

    /// <summary>A date and time in New Zealand, short month, lower-case am/pm.</summary>
    public static string When(DateTime atUtc) =>
        NzClock.ToNz(atUtc).ToString("d MMM yyyy, h:mmtt", NzCulture.Nz)
            .Replace("AM", "am").Replace("PM", "pm");

    /// <summary>
    /// Null means the history line covers parts that are not all in one state.
    /// </summary>
    public static string OnOrOff(bool? isOn) => isOn switch
    {
        true => On,
        false => Off,
        null => "Some on, some off"
    };
    /// <summary>Green for on, grey for off and for a mixed group where there is no one state.</summary>
    public static string OnOrOffTone(bool? isOn) => isOn == true ? "good" : "muted";

    /// <param name="HasSwitch">False where the part cannot be switched from here.
    /// <paramref name="StateWords"/> then carries the line under the name instead of a switch.</param>
    /// <param name="Links">What the part uses and what counts on it, one line under the name.</param>
    /// <param name="Refusal">Why the part cannot be switched right now. Null when nothing stands in the way.</param>
    public sealed record Row(string Key, string Name, string Line, bool IsOn, bool HasSwitch, string? StateWords, string? Links, string? Refusal)
    {
        /// <summary>Can this row be switched from here? Only where it has a switch and the organisation
        /// can be switched.</summary>
        public bool CanSwitch(bool organisationCanSwitch) => HasSwitch && Refusal is null && organisationCanSwitch;
    }

    /// <param name="Title">The group's title.</param>
    /// <param name="Note">What a title cannot hold. Null when there is nothing to note.</param>
    /// <param name="Rows">Rows in the order the modules arrive.</param>
    public sealed record Group(string Title, string? Note, IReadOnlyList<Row> Rows);
}

/// <summary>
/// One switch of a part on the organisation's own summary - what ValraNix sees.
/// </summary>
public sealed record OrganisationHistoryRow(
    Guid ChangeId,
    DateTime At,
    string When,
    string Part,
    string OnOrOff,
    string Tone,
    string Who,
    string Reason,
    string WhereFrom)
{
    /// <summary>Builds the row from one line of module history.</summary>
    public static OrganisationHistoryRow From(ModuleHistoryLineDto line) => new(
        line.ChangeId,
        line.At,
        OrganisationRecordRules.When(line.At),
        line.Part,
        OrganisationRecordRules.OnOrOff(line.IsOn),
        OrganisationRecordRules.OnOrOffTone(line.IsOn),
        line.Who,
        string.IsNullOrWhiteSpace(line.Reason) ? string.Empty : line.Reason.Trim(),
        line.WhereFrom);
}
