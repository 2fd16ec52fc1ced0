namespace Raldalio.Client.Offline.Items;

/// <summary>
/// <see cref="IHeldWorkRows"/> for an account we do not hold held work for: no rows, nothing unlisted.
/// </summary>
public sealed class NoHeldWorkRows : IHeldWorkRows
{
    /// <summary>
    /// Each read returns a fresh empty list, so no caller shares or changes another's rows.
    /// </summary>
    public IReadOnlyList<HeldItemRow> Rows => [];
    public int NotListed => 0;
}
