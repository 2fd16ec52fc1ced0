namespace Raldalio.Core.Roster;

// The rules on two shifts double-booked: clashes, handovers between overlapping
// support shifts, coordination running during support, and the shifts a link
// ties together on the same day.
public static class OverlapRules
{
    // One shift as the rules see it: the worker on it, the clients it is with,
    // its category, when it runs, whether it is paid, whether it is cancelled
    // (Gone), and the link it belongs to - null for a lone shift.
    public sealed record Slot(
        string Key,
        int? WorkerId,
        IReadOnlyCollection<int> Clients,
        WorkCategory? Category,
        DateTime Start,
        DateTime End,
        bool Paid,
        bool Gone,
        int? LinkId);

    /// <summary>
    /// Shifts that only touch do not overlap: 09:00–12:00 and 12:00–15:00 neither clash nor hand
    /// over.
    /// </summary>
    private static bool Over(Slot a, Slot b)
        => a.Start < b.End && b.Start < a.End;

    private static bool SupportLike(WorkCategory? c)
        => c is WorkCategory.Support or WorkCategory.Review;

    // Every answer the asked-about shifts need, in one pass over the rota: a clash
    // (the same worker on two paid shifts at once), a coordination shift running
    // while a client's support runs, a support shift taking over from another, and
    // the other shifts of the same link on the same day. Keys in, answers out -
    // and only for the keys asked about that found something.
    public static Dictionary<string, Found> Of(IEnumerable<string> of, IReadOnlyList<Slot> all)
    {
        var wanted = of.ToHashSet();
        var result = new Dictionary<string, Found>();
        Found F(string key) => result.TryGetValue(key, out var f) ? f : result[key] = new();

        // a shift with no worker or a cancelled one is not on the rota
        var onRota = all.Where(s => s.WorkerId != null && !s.Gone)
                        .GroupBy(s => s.Key).Select(g => g.First()).ToList();
        // Only paid shifts can clash, and each clash pair is compared within one worker's shifts.
        foreach (var row in onRota.Where(s => s.Paid).GroupBy(s => s.WorkerId!.Value))
        {
            // Sorted by start, so the inner loop can stop at the first later shift starting at or
            // after shifts[i].End; no shift after it can overlap shifts[i].
            var shifts = row.OrderBy(s => s.Start).ToList();
            for (var i = 0; i < shifts.Count; i++)
                for (var j = i + 1; j < shifts.Count && shifts[j].Start < shifts[i].End; j++)
                    if (Over(shifts[i], shifts[j]))
                    {
                        if (wanted.Contains(shifts[i].Key)) F(shifts[i].Key).Clash = true;
                        if (wanted.Contains(shifts[j].Key)) F(shifts[j].Key).Clash = true;
                    }
        }
        var byClient = onRota
            .SelectMany(s => s.Clients.Select(c => (Client: c, Slot: s))).ToLookup(x => x.Client, x => x.Slot);
        foreach (var slot in onRota.Where(s => wanted.Contains(s.Key)))
            foreach (var other in slot.Clients.SelectMany(c => byClient[c]).Distinct())
            {
                if (other.Key == slot.Key) continue;
                // another worker with the same client at the same time - unless
                // both shifts belong to the same link
                if (slot.WorkerId == other.WorkerId || !Over(slot, other)) continue;
                if (slot.LinkId is { } la && other.LinkId is { } lb && la == lb) continue;
                if (slot.Category == WorkCategory.Coordination && other.Category == WorkCategory.Support)
                {
                    // Set only on the coordination shift, never on the support shift it runs
                    // during.
                    F(slot.Key).DuringSupport = true;
                    continue;
                }
                // Only the later-starting shift gets the handover, so equal starts give none.
                if (SupportLike(slot.Category) && SupportLike(other.Category)
                    && slot.Start > other.Start)
                {
                    var f = F(slot.Key);
                    // Once a handover is recorded, another shift replaces it only if it starts
                    // after the recorded handover end.
                    if (f.HandoverFrom is { } && other.Start <= (f.HandoverUntil ?? DateTime.MinValue)) continue;
                    f.HandoverFrom = other.WorkerId;
                    // The handover lasts until the earlier end: other 08:00–11:00, this
                    // 09:00–14:00 gives 11:00.
                    f.HandoverUntil = other.End < slot.End ? other.End : slot.End;
                }
            }

        // the other shifts of the same link on the same day
        foreach (var link in all.Where(s => s.LinkId != null)
                     .GroupBy(s => (s.LinkId!.Value, s.Start.Date)))
        {
            // This uses every shift, cancelled or unassigned included, grouped by the calendar
            // date each starts on.
            var keys = link.Select(s => s.Key).Distinct().ToList();
            foreach (var k in keys.Where(wanted.Contains))
                F(k).Linked.AddRange(keys.Where(x => x != k));
        }
        // A link with only one shift on a day leaves an empty entry, dropped here.
        return result.Where(kv => kv.Value.Any).ToDictionary(kv => kv.Key, kv => kv.Value);
    }

    // What kind of link the shifts on it make: a buddy on it makes it a buddy
    // shift, a review or supervision on it makes it supervision, otherwise 2:1.
    public static string LinkKind(IEnumerable<(BookingRole? Role, WorkCategory? Category)> onLink)
    {
        var carried = onLink.ToList();
        // A buddy wins over a review or supervision on the same link.
        if (carried.Any(x => x.Role is BookingRole.Buddy)) return "Buddy shift";
        if (carried.Any(x => x.Category is WorkCategory.Review or WorkCategory.Supervision)) return "Supervision";
        return "2:1";
    }

    // The word for one shift's place on a link.
    public static string LinkWord(string kind, BookingRole? role)
        => kind == "Supervision" ? "supervision" : RoleWord(role);

    public static string RoleWord(BookingRole? role) => role switch
    {
        BookingRole.Second => "second",
        BookingRole.Buddy => "buddy",
        _ => "lead"
    };

    // What the rules found for one shift.
    public sealed class Found
    {
        public bool Clash { get; set; }

        public int? HandoverFrom { get; set; }

        public DateTime? HandoverUntil { get; set; }

        public bool DuringSupport { get; set; }

        public bool Any => Clash || HandoverFrom.HasValue || DuringSupport || Linked.Count > 0;

        public List<string> Linked { get; } = new();
    }
}
