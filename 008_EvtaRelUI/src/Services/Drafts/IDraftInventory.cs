namespace EvtaRel.UI.Services.Drafts;

/// <summary>The read side of drafts the shared shell sees: that there are some,
/// and telling them apart.</summary>
public interface IDraftInventory
{
    /// <summary>The drafts that are currently kept. Empty when there are none.</summary>
    IReadOnlyList<DraftEntry> Current { get; }

    /// <summary>Raised after anything that may have changed the set.</summary>
    event Action Changed;

    /// <summary>Completes once pending saves have been handled.</summary>
    Task FlushAsync(CancellationToken cancellationToken = default);

    /// <summary>Why a draft could not be kept. Null when it can.</summary>
    DraftNotKept? WhyNotKept => null;
}
