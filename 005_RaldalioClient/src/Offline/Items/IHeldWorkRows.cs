

namespace Raldalio.Client.Offline.Items;

/// <summary>What its users ask of NoHeldWorkRows and the other implementations.</summary>
public interface IHeldWorkRows
{
    IReadOnlyList<HeldItemRow> Rows { get; }
}
