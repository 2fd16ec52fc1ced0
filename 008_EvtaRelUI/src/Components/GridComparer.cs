namespace EvtaRel.UI.Components;

/// <summary>
/// How a grid orders the values of a column: blanks first, values of one kind by their own order,
/// text without regard to case, and values of different kinds by their text.
/// </summary>
public sealed class GridComparer : IComparer<IComparable>
{
    public static readonly GridComparer Instance = new();

    public int Compare(IComparable? x, IComparable? y)
    {
        if (x is null || x is string { Length: 0 }) return y is null || y is string { Length: 0 } ? 0 : -1;
        if (y is null || y is string { Length: 0 }) return 1;
        if (x is string a && y is string b) return string.Compare(a, b, StringComparison.CurrentCultureIgnoreCase);
        return x.GetType() == y.GetType() ? x.CompareTo(y)
            : string.Compare(x.ToString(), y.ToString(), StringComparison.CurrentCultureIgnoreCase);
    }
}
