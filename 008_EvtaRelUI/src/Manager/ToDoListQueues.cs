using System;
using System.Collections.Generic;
using System.Linq;

using Raldalio.Client.Funding;
using Raldalio.Core.Manager;
using Raldalio.Core.Plan;

using static Raldalio.Client.Funding.FundingText;

namespace EvtaRel.UI.Manager;


public static class ToDoListQueues
{


    public const string CredentialsExpired = "Credentials expired";
    public const string CredentialsExpiring = "Credentials expiring";
    public const string NewPermissions = "New permissions";
    public const string Next = "Open next";
    public const int Shown = 5;


    // The queues that are shown as one line each.
    public static readonly string[] All = [CredentialsExpired, CredentialsExpiring, NewPermissions];


    /// <summary>The queue a row belongs to, if it is one the system owns.</summary>
    public static string? Of(ToDoListRow row) => row.Queue ?? (row.What == "New permission" && row.Key != "permission:sync" ? NewPermissions : null);


    /// <summary>A line standing for a set, rather than a record.</summary>
    public static bool IsLine(ToDoListRow row) => row.Members is not null;


    // ---------------------------------------------------------------- opening

    /// <summary>"Open next: North Clinic, Mia Sands" - the one that would open
    /// first, in words rather than in a count.</summary>
    public static string NextName(ToDoListRow first) => $"{Next}: {first.Client}, {first.Record}";


    /// <summary>
    /// Expects at least one member, and reads only the first one.
    /// </summary>
    public static string NextLine(IReadOnlyList<ToDoListRow> members)
    {
        // A member's first key name is preferred over its client, matching the names the
        // permissions line lists.
        var key = members[0].Keys is [var first, ..] ? first.Name : members[0].Client;

        return "Next: " + key;
    }


    /// <summary>How many members arose since the user last looked. Zero on a
    /// first visit.</summary>
    public static int NewSince(ToDoListRow line, DateTime? lastVisitUtc) => lastVisitUtc is { } visit && line.Members is { } all ? all.Count(r => ToDoListRows.IsNew(r, visit)) : 0;


    /// <summary>One line standing for a whole queue - credentials expired,
    /// expiring, or new permissions.</summary>
    public static ToDoListRow Line(string queue, IReadOnlyList<ToDoListRow> members, DateTime today)
    {
        // The first member stands for the whole line: its client names a single-client line and
        // its route is the one the line opens.
        var worst  = members[0];
        var urgent = members.Count(r => r.Urgent);
        var oldest = members.Max(r => r.AgeDays);

        // Distinct clients are counted once each.
        var clients = members.Select(r => r.ClientId).Distinct().Count();

        // A line is marked by its non-null Members, which IsLine checks; its key is "queue:" plus
        // the queue name.
        var line = new ToDoListRow(
            "queue:" + queue,
            queue,
            0,
            clients == 1 ? worst.Client : $"{clients} staff",
            "Across teams",
            members.SelectMany(r => r.TeamIds).Distinct().ToArray(),
            Kinds(members.Select(r => r.Record)),
            null,
            "From their records",
            members.Min(r => r.Since),
            "",
            "",
            oldest,
            ToDoListRows.AgeLabel(oldest, false),
            urgent > 0,
            worst.Route,
            null,
            null,
            "Staff",
            null,
            true,
            null, null, null, null, null, null, null, null, null, null,
            queue,
            null,
            members,
            null, null, null, null, null, null, null, null, null);

        // The expiring line shows days until its soonest member rather than an age, so AgeDays is
        // zeroed and AgeLabel comes from Soonest.
        return queue switch
        {
            CredentialsExpired => line with
            {
                RecordSub = Span("Expired", members.Select(r => r.Expires ?? r.Since)),
                Why = urgent == 0
                        ? $"None expired in the last 30 days · {members.Count} overdue"
                        : urgent != members.Count
                            ? $"{urgent} expired in the last 30 days · {members.Count - urgent} overdue"
                            : $"{urgent} expired in the last 30 days"
            },
            CredentialsExpiring => line with
            {
                RecordSub = Span("Expires", members.Where(r => r.Expires is not null).Select(r => r.Expires!.Value)),
                Why = urgent == 0
                        ? "None within 7 days"
                        : urgent != members.Count
                            ? $"{urgent} within 7 days · {members.Count - urgent} later"
                            : $"{urgent} within 7 days",
                AgeDays  = 0,
                AgeLabel = Soonest(members.Where(r => r.Expires is not null).Select(r => (r.Expires!.Value.Date - today.Date).Days).DefaultIfEmpty(-1).Min())
            },
            _ => PermissionsLine(line, members)
        };
    }


    /// <summary>The line for new permissions: how many there are, the first few
    /// names, and what has to be done with them.</summary>
    private static ToDoListRow PermissionsLine(ToDoListRow line, IReadOnlyList<ToDoListRow> members)
    {
        // Each member adds all its key names, or its client when it has no keys, so a member with
        // three keys counts as three permissions.
        var names = members.SelectMany(r => r.Keys is { } keys ? keys.Select(k => k.Name) : [ r.Client ]).ToList();

        return line with
        {
            Client   = names.Count == 1 ? "1 new permission" : $"{names.Count} new permissions",
            Record   = string.Join(", ", names.Take(3)) + (names.Count > 3 ? $" and {names.Count - 3} more" : ""),
            Who      = "Raldalio",
            Why      = "Choose which positions hold each one",
            AboutKind = "Permission",
            Urgent   = false
        };
    }


    /// <summary>What a line stands for: the one kind if there is only one,
    /// otherwise up to three kinds with their counts, most numerous first,
    /// and how many more there are.</summary>
    public static string Kinds(IEnumerable<string> records)
    {
        // Records differing only in case are grouped together, and the group keeps the spelling of
        // the first one seen. Ties in count are ordered by name.
        var where = records.GroupBy(r => r, StringComparer.OrdinalIgnoreCase)
                           .Select(g => (Kind: g.Key, Count: g.Count()))
                           .OrderByDescending(k => k.Count).ThenBy(k => k.Kind, StringComparer.OrdinalIgnoreCase)
                           .ToList();

        // An empty input gives an empty list, which falls through to an empty join.
        return where.Count == 1 ?
                   where[0].Kind
               :
                   string.Join(" · ", where.Take(3).Select(k => $"{k.Kind} {k.Count}"))
                     + (where.Count > 3 ? $" and {where.Count - 3} more" : "");
    }


    /// <summary>The days a line covers: "Expired 12 Oct" for one, "Expired
    /// 12 Oct to 9 Nov" for several. Null where there are no days.</summary>
    private static string? Span(string verb, IEnumerable<DateTime> days)
    {
        var when = days.Select(d => d.Date).ToList();

        if (when.Count == 0) return null;

        // Only the date part is compared, so times on the same day give the single-day form.
        return when.Min() == when.Max() ? $"{verb} {Day(when.Min())}" : $"{verb} {Day(when.Min())} to {Day(when.Max())}";
    }


    /// <summary>A queue's age read as a deadline: the days until its soonest
    /// member.</summary>
    private static string Soonest(int days) => days <= 0 ? (days is 0 ? "Today" : "Expiring") : (days == 1 ? "In 1 day" : $"In {days} days");


    /// <summary>Expired is when it passed; Expiring is when it will.</summary>
    public static string AgeWord(ToDoListRow line) => line.Queue == CredentialsExpiring ? "Soonest" : "Oldest";


    // ---------------------------------------------------------- priorities

    public static bool OneLine(string kind) => All.Contains(kind) || kind == ToDoListRows.TileOf("Missing records");
}


/// <summary>A kind of row and the priority the user has set on it, for the
/// settings screen.</summary>
public static class ToDoListPriorities
{

    /// <summary>The kind a row files under - and how a priority is looked up,
    /// since the priorities are stored by kind.</summary>
    public static string KindOf(ToDoListRow row) => ToDoListQueues.Of(row) ?? ToDoListRows.TileOf(row.What);


    /// <summary>The band a row's priority puts it in.</summary>
    public static int Rank(ToDoListRow row, IReadOnlyDictionary<string, string>? priorities) => ToDoListSettingsRules.PriorityRank(SetOn(priorities, KindOf(row)));


    /// <summary>What a band is called - the name the settings screen offers.</summary>
    public static string BandLabel(int rank) => "Your priority: " + ToDoListSettingsRules.PriorityLabel(rank switch { 0 => "high", 2 => "low", _ => "normal" });


    public static IReadOnlyList<ToDoListPriorityKind> Kinds(IReadOnlyList<ToDoListRow> rows, IReadOnlyDictionary<string, string>? priorities)
    {
        // Every kind on the rows just loaded, so the list shows what the user
        // can act on - plus every kind in settings, so a priority that has no
        // rows left by them (or none yet) is still there to be changed back
        // rather than stranded where the user cannot remove it.
        var kinds = rows.Where(r => !ToDoListRows.AtTheTop(r) && r.What != "Followed form").GroupBy(KindOf)
                               .ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);

        // Stored keys are mapped through StoredTile before adding, so a key saved under another
        // name shows as the tile it now maps to; TryAdd keeps the live row count where that tile
        // already has rows, and adds zero otherwise.
        foreach (var key in priorities?.Keys ?? [])
            kinds.TryAdd(ToDoListRows.StoredTile(key), 0);

        return kinds.OrderBy(kv => Order(kv.Key)).ThenBy(kv => kv.Key, StringComparer.OrdinalIgnoreCase)
                    .Select(kv => new ToDoListPriorityKind(kv.Key, ToDoListQueues.OneLine(kv.Key), kv.Value, ToDoListSettingsRules.PriorityOf(SetOn(priorities, kv.Key)))).ToList();
    }


    /// <summary>The priority recorded against a name - its own if it has one,
    /// otherwise the one stored under a key that maps to it
    /// (ToDoListRows.StoredTile).</summary>
    private static string? SetOn(IReadOnlyDictionary<string, string>? priorities, string kind)
    {
        if (priorities is null) return null;

        // An exact match wins over a mapped key. Without one, the first stored key that maps to
        // this kind is used, so when several keys map to the same kind, which one applies follows
        // the dictionary's enumeration order.
        if (!priorities.TryGetValue(kind, out var own))
            return priorities.FirstOrDefault(p => p.Key != kind && ToDoListRows.StoredTile(p.Key) == kind).Value;

        return own;
    }


    // Tiles in their own order, unknown tiles after them, then the queues in
    // their order, then the other kinds shown as one line.
    internal static int Order(string kind) => Array.IndexOf(ToDoListQueues.All, kind) is var queue and >= 0 ? 1000 + queue
                                        : !ToDoListQueues.OneLine(kind) ? (Array.IndexOf(ToDoListRows.TileOrder, kind) is var tile and >= 0 ? tile : 500)
                                        : 1000 + ToDoListQueues.All.Length;
}


public sealed record ToDoListPriorityKind(string Kind, bool Queue, int Rows, string Priority);
