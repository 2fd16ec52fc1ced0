namespace Raldalio.Client.Forms.Designs;

/// <summary>
/// Edits to a list held in an observable object. The editors return a NEW list every
/// time, because a change to the new list is what tells the page a form has moved on —
/// and C# will not let a lambda assign to an out-parameter, so the change comes back as
/// a return value and the caller assigns it where the Blazor binding can see it.
/// </summary>
internal static class Lists
{
    public static List<T> Replace<T>(List<T> list, int i, T value)
    {
        // The copy is made first so the caller's list is never touched; an index outside the list
        // throws here rather than writing anywhere.
        var next = list.ToList();
        next[i] = value;
        return next;
    }

    /// <summary>
    /// by is an offset, not a target: i = 2, by = -1 swaps items 2 and 1. Both ends must be in
    /// range or the swap throws.
    /// </summary>
    public static List<T> Move<T>(List<T> list, int i, int by)
    {
        var next = list.ToList();
        (next[i], next[i + by]) = (next[i + by], next[i]);
        return next;
    }

    public static List<T> Remove<T>(List<T> list, int i)
    {
        var next = list.ToList();
        next.RemoveAt(i);
        return next;
    }

    public static List<T> Insert<T>(List<T> list, int i, T value)
    {
        var next = list.ToList();
        // The position is clamped, so -3 inserts at the front and 99 appends at the end, never
        // throwing.
        next.Insert(Math.Clamp(i, 0, next.Count), value);
        return next;
    }
}
