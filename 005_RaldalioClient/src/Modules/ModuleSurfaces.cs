using System.Runtime.CompilerServices;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Modules;

/// <summary>
/// What the organisation's module list switches on, read in the places the
/// program has to decide what to show: which tabs, routes, cards and keywords
/// are offered at all.
///
/// <para>
/// Every answer delegates to <see cref="ModuleSet"/> and <see cref="ModuleMap"/>
/// rather than reckoning for itself, so the surfaces cannot disagree with the set.
/// </para>
///
/// <para>
/// A module switch answers only whether a part of Raldalio may run. Whether a
/// person may use a key is answered by <see cref="May(UserPermissionsDto?, string, ModuleLookups?)"/>,
/// which requires both the switch and the person's own grant.
/// </para>
/// </summary>
public static class ModuleSurfaces
{
    /// <summary>
    /// What is shown where a person reaches a part of Raldalio that is off.
    /// </summary>
    public const string OffNotice = "This part of Raldalio is not switched on for your organisation.";

    /// <summary>The decision for a person who has no reading at all — no answer is not yes.</summary>
    private static readonly ModuleSet NoAnswer = ModuleSet.Legacy(false, false);

    /// <summary>
    /// The set computed for each reading, remembered against the reading it came
    /// from and checked with <see cref="Reading.Of"/> before it is reused, so a
    /// changed reading is recomputed rather than trusted.
    /// </summary>
    private static readonly ConditionalWeakTable<UserPermissionsDto, Reading> Readings = new();

    /// <summary>
    /// What the organisation's module list and the two legacy switches say, as
    /// one set. Every check below leans on this.
    /// </summary>
    public static ModuleSet SetOf(UserPermissionsDto? me)
    {
        // Fail closed. No reading yet is not permission to run anything.
        if (me is null) return NoAnswer;

        // A remembered set is reused only while its reading still matches; a hit whose reading has
        // changed falls through and is recomputed.
        if (Readings.TryGetValue(me, out var hit) && hit.Of(me))
            return hit.Set;

        // The set is built from the same four values the reading records, so the check in Of
        // compares exactly what the set was made from.
        var set = ModuleSet.From(me.Modules, me.ModulesStamp, me.AppointmentsOn, me.MedicationsOn);
        // AddOrUpdate replaces an outdated reading for the same person rather than failing on a
        // duplicate key, and the weak table lets the entry go when the person object is collected.
        Readings.AddOrUpdate(me, new Reading(me.Modules, me.ModulesStamp, me.AppointmentsOn, me.MedicationsOn, set));
        return set;
    }

    /// <summary>
    /// One reading of the organisation's list and the two switches, remembered
    /// with the set it produced; <see cref="Of"/> tells whether it still matches.
    /// </summary>
    private sealed record Reading(string[] Modules, string Stamp,
        bool AppointmentsOn, bool MedicationsOn, ModuleSet Set)
    {
        /// <summary>
        /// The module list is matched by reference, not by contents, so a new array with the same
        /// names is treated as a new reading; the stamp, compared ordinally, and both legacy
        /// switches must also be unchanged.
        /// </summary>
        public bool Of(UserPermissionsDto me) =>
            ReferenceEquals(Modules, me.Modules)
            && string.Equals(Stamp, me.ModulesStamp, StringComparison.Ordinal)
            && AppointmentsOn == me.AppointmentsOn
            && MedicationsOn == me.MedicationsOn;
    }

    /// <summary>Whether a centre — Medication, Appointments, Transport, Invoices, Forms — is on at all.</summary>
    public static bool CentreOn(string centre, ModuleSet set) =>
        On(ModuleMap.ModuleOfCentre(centre), set);

    /// <summary>Whether a tab of a centre should be drawn.</summary>
    public static bool TabOn(string centre, string tab, ModuleSet set) =>
        Every(ModuleMap.ModulesOfTab(centre, tab), set);

    /// <summary>Whether a client-profile "Other" tab should be drawn.</summary>
    public static bool ProfileTabOn(string tab, ModuleSet set,
        ModuleLookups? owners = null) =>
        On((owners ?? ModuleMap.Catalogue).ModuleOfProfileTab(tab), set);

    /// <summary>Whether a phone-dial tab should be drawn.</summary>
    public static bool PhoneTabOn(string tab, ModuleSet set) =>
        On(ModuleMap.ModuleOfPhoneTab(tab), set);

    /// <summary>Whether a route may be <i>offered</i> — a link, a tile, an anchor.</summary>
    public static bool RouteOn(string path, ModuleSet set) =>
        Every(ModuleMap.ModulesOfRoute(path), set);

    /// <summary>Whether something may be said to a subject of this kind ("send a message").</summary>
    public static bool RecordKindOn(string kind, ModuleSet set) =>
        On(ModuleMap.ModuleOfRecordKind(kind), set);

    /// <summary>Whether a dashboard card may be offered to the person choosing their dashboard.</summary>
    public static bool CardOn(string cardId, ModuleSet set) =>
        On(ModuleMap.ModuleOfCard(cardId), set);

    /// <summary>Whether a to-do may be offered to be added, or renders at all.</summary>
    public static bool ToDoListKindOn(string kind, ModuleSet set) =>
        On(ModuleMap.ModuleOfToDoListKind(kind), set);

    /// <summary>Whether a notification may be offered to be switched on, or arrives.</summary>
    public static bool NotificationKindOn(string kind, ModuleSet set) =>
        On(ModuleMap.ModuleOfNotificationKind(kind), set);

    /// <summary>
    /// Whether a centre's help is offered — see <see cref="ModuleMap.ModuleOfHelpCentre"/>.
    /// </summary>
    public static bool HelpCentreOn(string centre, ModuleSet set) =>
        On(ModuleMap.ModuleOfHelpCentre(centre), set);

    /// <summary>
    /// Whether a permission key is on under the organisation's modules, for a
    /// surface that asks about one key directly rather than about a tab or card.
    /// </summary>
    public static bool KeyOn(string key, ModuleSet set,
        ModuleLookups? owners = null)
    {
        // A missing set is refused outright rather than read as "all off" or "all on", so a caller
        // that forgot to compute it fails loudly.
        ArgumentNullException.ThrowIfNull(set);

        // Without a given lookup, the catalogue decides which module owns the key.
        return ModulePermissions.IsOn(set, key, owners ?? ModuleMap.Catalogue);
    }

    /// <summary>
    /// Whether this person may use a key: its module must be on, and the person
    /// must be an administrator or hold the permission themselves.
    /// </summary>
    public static bool May(UserPermissionsDto? me, string key,
        ModuleLookups? owners = null)
    {
        // No reading, or the key's module is off: nobody may.
        if (me is null || !KeyOn(key, SetOf(me), owners)) return false;

        // The Administrator holds every capability.
        if (me.IsAdministrator) return true;

        // Otherwise the person's own grant decides.
        return me.HasPermission(key);
    }

    /// <summary>The same question, for a consumer that holds the set and the
    /// person's permissions as two things — the button services do.</summary>
    public static bool May(bool allAccess, Func<string, bool> holds,
        ModuleSet set, string key, ModuleLookups? owners = null)
    {
        // Checked before the module switch so a missing grant check is reported even when the
        // key's module is off.
        if (holds is null) throw new ArgumentNullException(nameof(holds));

        // The module switch comes first: an administrator is refused too when the key's module is
        // off.
        if (!KeyOn(key, set, owners)) return false;

        return allAccess || holds(key);
    }

    /// <summary>Whether one module is on; something that belongs to no module
    /// is always on.</summary>
    private static bool On(string? module, ModuleSet set)
    {
        // Checked before the null-module case so a missing set is reported even for something that
        // belongs to no module.
        if (set is null) throw new ArgumentNullException(nameof(set));
        // Null means the thing belongs to no module, which is always on; an unknown owner is
        // therefore not a reason to hide it.
        if (module is null) return true;

        return set.IsOn(module);
    }

    /// <summary>A chain of several switches, all of which must be on.</summary>
    private static bool Every(IReadOnlyList<string> chain, ModuleSet set)
    {
        if (set is null) throw new ArgumentNullException(nameof(set));

        // Every link in the chain must be on; what an empty chain yields is decided by AreOn.
        return set.AreOn(chain);
    }
}
