using Raldalio.Application.DTOs.Roles;
using Raldalio.Core;
using Raldalio.Client.Modules;
using Raldalio.Core.Enums;
using Raldalio.Core.Modules;

namespace Raldalio.Client.Shell;

/// <summary>
/// Which notification kinds an adult may be told, by what they hold. A kind may be
/// switched off, but it is not offered to someone who could never be sent it.
/// Pure: the screen and the dispatcher read the same set.
/// </summary>
public static class NotificationChoiceRules
{
    // A case leader is told of the lives of the people on their team: every live
    // relationship is a lead, and a lead hears about the person they lead.
    public static IReadOnlyList<string> LeaderKinds { get; } = new[]
    {
        "staffAdded",
        "formFiled",
        "birthday",
        "detailsChanged",
        "serviceChanged",
        "exitCompleted",
        "planSentToNasc",
        "journalStraightOn",
        "coverAsked",
        "earlyFinish",
        "missedCheckIn",
        "cannotCome",
        "runningLate",
        "medicineNotGiven"
    };

    // The roster kinds that concern a worker's own shifts.
    public static IReadOnlyList<string> OwnRosterKinds { get; } = new[] { "shiftChanged", "coverOffered", "coverDecided" };
    // The roster kinds plus the kinds that concern the worker's own sessions; offered only
    // while appointments are on.
    public static IReadOnlyList<string> AppointmentKinds { get; } = OwnRosterKinds
        .Concat(new[] { "coverAsked", "earlyFinish", "missedCheckIn", "cannotCome", "runningLate" }).ToList();

    // A kind is offered only when every key listed for it is held. Kinds not here are
    // gated by no key.
    public static IReadOnlyDictionary<string, string[]> KeyKinds { get; } = new Dictionary<string, string[]>
    {
        ["pharmacyRequest"] = ["RESIDENTIAL_PHARMACIES_VIEW", "RESIDENTIAL_PHARMACIES_DECIDE"],
        ["mailMessage"] = ["MAIL_USE"],
        ["medicineNotGiven"] = ["MEDICATIONS_VIEW"],
    };

    /// <summary>
    /// May this adult be told of this kind?
    /// </summary>
    public static bool Reaches(
        string kind, bool leadsATeam, bool appointmentsOn,
        Func<string, bool>? holds = null, ModuleSet? modules = null)
    {
        // A kind on LeaderKinds is never offered to someone who leads no team, even when
        // appointments are on and it is also an appointment kind.
        if (!leadsATeam && LeaderKinds.Contains(kind)) return false;
        // Kinds in both lists, such as coverAsked, need a team lead and appointments on at once.
        if (!appointmentsOn && AppointmentKinds.Contains(kind)) return false;
        // A key-gated kind needs every one of its keys; without `holds` it is not offered.
        if (KeyKinds.TryGetValue(kind, out var keys) && (holds is null || !keys.All(holds)))
            return false;
        // With no module set given, every module counts as on, so only the role and key rules
        // above can remove a kind.
        return ModuleSurfaces.NotificationKindOn(kind, modules ?? ModuleSet.Everything);
    }

    /// <summary>
    /// The rows an adult can be told of but cannot switch off: empty when the user holds
    /// the switches - there the rows are in the right list.
    /// </summary>
    public static IReadOnlyList<string> OwnSwitchKinds { get; } = new[] { "mailMessage" };

    /// <summary>
    /// A choice that holds the switches yields an empty list; otherwise every kind but the
    /// own-switch ones is told-only, so mailMessage is never listed here.
    /// </summary>
    public static IReadOnlyList<string> ToldOnly(NotificationChoice choice)
        => choice.Switches ? [] : choice.Kinds.Where(k => !OwnSwitchKinds.Contains(k)).ToList();

    /// <summary>
    /// The rows a choice without the switches still lets the adult switch for themselves: the
    /// own-switch kinds it offers, which ToldOnly leaves out. Empty when it holds the switches.
    /// </summary>
    public static IReadOnlyList<string> OwnSwitches(NotificationChoice choice)
        => choice.Switches ? [] : choice.Kinds.Where(k => OwnSwitchKinds.Contains(k)).ToList();

    /// <summary>
    /// What an account can be told, and whether it holds the switches. A client is offered
    /// only when the card carries the switches, with mail when they hold the client mailbox.
    /// </summary>
    public static NotificationChoice? For(
        bool client, int ledTeams, bool appointmentsOn, bool cardSwitches,
        MyAlertSwitchesDto? organisation = null, Func<string, bool>? holds = null, ModuleSet? modules = null)
    {
        // A missing organisation leaves nothing off and nothing locked.
        var set = modules ?? ModuleSet.Everything;
        var off = organisation?.Off ?? new List<string>();
        var locked = organisation?.Locked ?? new List<string>();
        if (client)
        {
            // A client without switches on the card gets no choice at all, not an empty one.
            if (!cardSwitches) return null;
            // A null holds counts as not holding the client mailbox, so mail is left out.
            IEnumerable<string> mail = (holds?.Invoke("MAIL_CLIENT_USE") ?? false)
                ? new[] { "mailMessage" }
                : Array.Empty<string>();
            // Client kinds skip Reaches: leader, appointment and key gates do not apply to them,
            // only the organisation's off list and the modules.
            var clientKinds = NotificationKinds.GroupFor(true).Concat(mail)
                .Where(k => !off.Contains(k) && ModuleSurfaces.NotificationKindOn(k, set))
                .ToList();
            return new NotificationChoice(true, clientKinds, locked);
        }
        // Zero or a negative count means no team is led.
        var leads = ledTeams > 0;
        var wholeTeam = organisation?.WholeTeam ?? new List<string>();
        // A kind the organisation sends to the whole team passes the leader gate for this kind
        // even for someone who leads no team.
        var staffKinds = NotificationKinds.GroupFor(false)
            .Where(k => Reaches(k, leads || wholeTeam.Contains(k), appointmentsOn, holds, set) && !off.Contains(k))
            .ToList();
        // An adult holds the switches only when the card carries them and they lead at least one
        // team; the kinds list is the same either way.
        return new NotificationChoice(cardSwitches && leads, staffKinds, locked);
    }

    // The told-only rows that are neither locked on nor switched on.
    public static IReadOnlyList<string> StillOff(NotificationChoice choice, IEnumerable<string> muted)
        => ToldOnly(choice).Where(k => !choice.IsLocked(k) && !NotificationKinds.IsOn(k, muted)).ToList();

    // A locked kind is always on; otherwise it is on unless muted.
    public static bool IsOn(NotificationChoice? choice, string kind, IEnumerable<string> muted)
        => choice?.IsLocked(kind) == true || NotificationKinds.IsOn(kind, muted);
}
