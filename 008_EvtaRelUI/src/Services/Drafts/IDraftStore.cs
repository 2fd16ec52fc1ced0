namespace EvtaRel.UI.Services.Drafts;

/// <summary>Unsent form work kept per scope until the operator discards it.</summary>
public interface IDraftStore : IDraftInventory
{
    /// <summary>
    /// Save, Load and Clear each act on the draft under exactly this scope.
    /// </summary>
    void Save<T>(DraftScope scope, T data, string summary);
    T? Load<T>(DraftScope scope);
    void Clear(DraftScope scope);

    /// <summary>Discards every draft.</summary>
    void ClearAll();

    /// <summary>Discards the drafts whose scope matches.</summary>
    /// <returns>How many were discarded.</returns>
    int ClearWhere(Func<DraftScope, bool> drop);

    /// <summary>Is there a kept draft under this exact scope?</summary>
    bool Has(DraftScope scope);

    /// <summary>Every kept draft's scope of this type.</summary>
    IReadOnlyList<DraftScope> ScopesOf(string scopeType) => [];

    /// <summary>The state of the kept draft under this scope, if there is one.</summary>
    DraftSaveState? StateOf(DraftScope scope) => null;

    /// <summary>
    /// Null unless an implementation says otherwise.
    /// </summary>
    string? WritesFor => null;
}

/// <summary>Helpers over a draft inventory.</summary>
public static class DraftInventoryExtensions
{
    /// <summary>Whether there are kept drafts and none of them has failed to save.</summary>
    public static bool KeepsWork(this IDraftInventory drafts) =>
        drafts.Current is { Count: > 0 } current && current.All(d => d.State != DraftSaveState.Failed);
}
