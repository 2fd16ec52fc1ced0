namespace EvtaRel.UI.Components;

/// <summary>
/// One row of a checklist. Deliberately not a domain type: the checklist does not care what is
/// behind <see cref="Id"/>, only that it is a number, so one picker serves every roster and
/// every selection dialog in the app.
/// </summary>
/// <param name="Id"> The member's own identity. </param>
/// <param name="Name"> The row's main line. </param>
/// <param name="Sub"> The secondary line. </param>
/// <param name="Locked">
/// The member is visible but cannot be ticked. It is shown because the user needs to know it
/// exists; <see cref="LockedWhy"/> is the reason on screen.
/// </param>
public sealed record TickItem(int Id, string Name, string? Sub = null, bool Locked = false, string? LockedWhy = null);

/// <summary>
/// A named multi-selection and how many members it holds.
/// </summary>
public sealed record TickSaved(string Name, int Count);

/// <summary>
/// The checklist's behaviour with no Blazor in it, so it runs in a headless test host and every
/// screen that ticks things agrees on what a tick means. The pane and the control are markup.
/// </summary>
public static class TickRules
{
    /// <summary>
    /// The members a group ticked can take — the untickable ones excluded, in the group's order.
    /// Shared by the control's three-state gesture and "N of M", so the two can never count a
    /// different set.
    /// </summary>
    public static IEnumerable<int> Tickable(TickGroup group, IReadOnlyDictionary<int, TickItem> items)
        => group.Members.Where(id => items.TryGetValue(id, out TickItem? item) && !item.Locked);

    /// <summary>
    /// Whether none, some or all of a group's tickable members are ticked — what decides the
    /// group's box and therefore what ticking it will do next.
    /// </summary>
    public static TickState State(TickGroup group, IReadOnlyDictionary<int, TickItem> items, IReadOnlySet<int> ticked)
    {
        // Materialised once because the tickable set is both counted and probed; a group with no
        // tickable members reads as None, so its box never shows All.
        List<int> tickable = Tickable(group, items).ToList();
        if (tickable.Count == 0)
        {
            return TickState.None;
        }
        // Ticks outside the group, or on locked members, are ignored here: only the tickable
        // members count. With 4 tickable and 2 of them ticked, the state is Some.
        int hits = tickable.Count(ticked.Contains);
        return hits == 0 ? TickState.None : hits == tickable.Count ? TickState.All : TickState.Some;
    }

    /// <summary>
    /// The gesture: from everything ticked, none of the group's members; otherwise all of its
    /// tickable members. Returns a new set, because the caller owns the selection and the
    /// control only notifies.
    /// </summary>
    public static HashSet<int> Toggle(TickGroup group, IReadOnlyDictionary<int, TickItem> items, IReadOnlySet<int> ticked)
    {
        // A copy, so the caller's set is never changed in place, even when the gesture turns out
        // to change nothing.
        HashSet<int> next = ticked.ToHashSet();
        List<int> tickable = Tickable(group, items).ToList();
        // Only All clears the group; Some and None both fill it, so a half-ticked group goes to
        // full first. Locked members keep whatever tick they already had.
        if (State(group, items, ticked) == TickState.All)
        {
            next.ExceptWith(tickable);
        }
        else
        {
            next.UnionWith(tickable);
        }
        return next;
    }

    /// <summary>
    /// A loose member's own box. A locked member cannot be ticked, so its box is a statement,
    /// not a control.
    /// </summary>
    public static HashSet<int> Toggle(TickItem item, IReadOnlySet<int> ticked)
    {
        HashSet<int> next = ticked.ToHashSet();
        // Returned as an unchanged copy, so the caller can still replace its selection without
        // special-casing locked rows.
        if (item.Locked)
        {
            return next;
        }
        // Remove reports whether the id was present, so one lookup both unticks and decides
        // whether to tick.
        if (!next.Remove(item.Id))
        {
            next.Add(item.Id);
        }
        return next;
    }

    /// <summary>"2 of 4" — a group's ticked members against the tickable members it had to choose from.</summary>
    public static string Count(TickGroup group, IReadOnlyDictionary<int, TickItem> items, IReadOnlySet<int> ticked)
    {
        List<int> tickable = Tickable(group, items).ToList();
        // Counts the same tickable set as State, e.g. 2 ticked of 4 tickable gives "2 of 4"; ticks
        // on locked members do not appear on either side.
        return $"{tickable.Count(ticked.Contains)} of {tickable.Count}";
    }

    /// <summary>
    /// Whether a row is kept by the search — every whitespace-separated word must occur in the
    /// name or the sub-line.
    /// </summary>
    public static bool Matches(string query, string name, string? sub = null)
    {
        // Splits on spaces only, so a tab or newline stays inside a word. An empty or all-space
        // query gives no words, and All over no words keeps every row.
        string[] words = query.Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        // The sub-line joins with a space, so one word can span the end of the name and the start
        // of the sub-line.
        string text = sub == null ? name : name + " " + sub;
        return words.All(w => text.Contains(w, StringComparison.OrdinalIgnoreCase));
    }
}
