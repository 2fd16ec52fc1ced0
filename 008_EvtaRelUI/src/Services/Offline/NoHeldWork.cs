using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Offline;

namespace EvtaRel.UI.Services.Offline;

/// <summary>Keeps nothing: the default until an outbox add-on holds work.</summary>
public sealed class NoHeldWork : IHeldWork
{
    public Task<HoldResult> HoldNoteAddAsync(HeldNoteAdd note, CancellationToken cancellationToken = default)
        => Task.FromResult(HoldResult.NotKept("Work is not kept on this computer."));

    public IReadOnlyList<HeldItemView> Items => [];

    public event Action Changed { add { } remove { } }

    public Task<bool> DiscardAsync(Guid itemId, CancellationToken cancellationToken = default) => Task.FromResult(false);
}

/// <summary>Counts nothing held: the default until an outbox add-on holds work.</summary>
public sealed class NoHeldWorkCounts : IHeldWorkCounts
{
    public Task<HeldWorkCounts> CountsAsync(OfflineAccount account, CancellationToken cancellationToken = default)
        => Task.FromResult(HeldWorkCounts.None);
}
