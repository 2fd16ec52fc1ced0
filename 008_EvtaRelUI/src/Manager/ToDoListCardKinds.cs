using Raldalio.Client;

namespace EvtaRel.UI.Manager;

/// <summary>Which kinds the To Do List card shows, its names, and what the gear's count of any set means: the same mapping the worklist page's chips use, so the two cannot drift.</summary>
public static class ToDoListCardKinds
{
    /// <summary>The kind a row is grouped under on the worklist.</summary>
    public static string KindOf(ToDoListRow row) => ToDoListRows.TileOf(row.What);

    /// <summary>The work rows, narrowed to the chosen kinds; an empty or null set is all of it.</summary>
    public static IReadOnlyList<ToDoListRow> Work(IReadOnlyList<ToDoListRow>? rows, IReadOnlyList<string>? kinds)
    {
        // Null rows give an empty list rather than throwing, so the card can render before data
        // arrives.
        if (rows is null)
            return Array.Empty<ToDoListRow>();
        // Chosen kinds go through StoredTile so names saved under older or other spellings match
        // the tiles KindOf gives; null means no narrowing.
        var chosen = kinds is { Count: > 0 } ? kinds.Select(ToDoListRows.StoredTile).ToHashSet(StringComparer.Ordinal) : null;
        // Only work rows are kept, whatever the chosen kinds.
        return rows.Where(ToDoListRows.IsWork).Where(r => chosen is null || chosen.Contains(KindOf(r))).ToList();
    }

    /// <summary>The given rows most-urgent-first; it is the worklist's urgent order, so the gear's preview can use it too.</summary>
    public static IReadOnlyList<ToDoListRow> Ordered(IReadOnlyList<ToDoListRow> rows) => ToDoListRows.InOrder(rows, "urgent").ToList();

    /// <summary>The gear's checkboxes: every kind the worklist offers, then any found in the rows, then any the set names; each with its work count, kinds with work first.</summary>
    public static IReadOnlyList<(string Kind, int Count)> Offered(IReadOnlyList<ToDoListRow> rows, IReadOnlyList<string>? chosen)
    {
        // Only work rows are counted, so a kind with only non-work rows shows 0.
        var counts = (rows ?? Array.Empty<ToDoListRow>()).Where(ToDoListRows.IsWork).GroupBy(KindOf).ToDictionary(g => g.Key, g => g.Count(), StringComparer.Ordinal);
        // Following is never offered as a card kind, though the worklist has it.
        var kinds = ToDoListRows.TileOrder.Where(k => k != "Following").ToList();
        // Kinds met in the rows but not in the tile order come after the known ones, so none is
        // hidden.
        kinds.AddRange(counts.Keys.Where(k => !kinds.Contains(k)));
        // A saved kind with no rows and no tile stays offered so it can still be unticked.
        kinds.AddRange((chosen ?? Array.Empty<string>()).Where(k => !kinds.Contains(k)));
        // Kinds with work sort ahead of empty ones; within each group the order built above holds,
        // since the sort is stable on IndexOf.
        return kinds.Select(k => (Kind: k, Count: counts.GetValueOrDefault(k))).OrderBy(k => k.Count <= 0 ? 1 : 0).ThenBy(k => kinds.IndexOf(k.Kind)).ToList();
    }

    /// <summary>The card's own heading: the kind it shows alone, the shared words for "To do list" when it shows more than one.</summary>
    public static string Title(IReadOnlyList<string>? kinds) => kinds is [var only] ? only : "To do list";

    /// <summary>Which kinds the card shows: "Every kind" for all of them, "A" alone, "A and B", three or more "A, B and n more".</summary>
    public static string Showing(IReadOnlyList<string>? kinds) => kinds is null || kinds.Count == 0 ? "Every kind" : kinds.Count switch
    {
        1 => kinds[0],
        2 => kinds[0] + " and " + kinds[1],
        _ => kinds[0] + ", " + kinds[1] + " and " + (kinds.Count - 2) + " more",
    };

    /// <summary>The card's face: nothing, one thing, or n things waiting for you, naming what it shows when narrowed to chosen kinds.</summary>
    public static string Line(int? count, IReadOnlyList<string>? kinds)
    {
        // A null or empty set reads as every kind, so the line names no kinds then.
        var showing = kinds is { Count: > 0 };
        return count switch
        {
            null => "Not counted yet",
            0 when showing => "None waiting: " + Showing(kinds),
            0 => "Nothing waiting for you",
            1 when showing => "1 thing waiting: " + Showing(kinds),
            1 => "1 thing waiting for you",
            int n when showing => n.ToString("N0") + " waiting: " + Showing(kinds),
            int n => n.ToString("N0") + " things waiting for you",
        };
    }

    /// <summary>Turns one kind on, appending it at the end, or off.</summary>
    public static List<string> Toggle(IReadOnlyList<string>? kinds, string kind, bool on)
    {
        // Removing first means turning on a kind already chosen moves it to the end rather than
        // listing it twice.
        var rest = (kinds ?? Array.Empty<string>()).Where(k => k != kind).ToList();
        // Turning off just returns the set without the kind, so it is a no-op when absent.
        if (on)
            rest.Add(kind);
        return rest;
    }
}
