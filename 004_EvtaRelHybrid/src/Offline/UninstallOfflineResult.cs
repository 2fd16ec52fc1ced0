namespace EvtaRel.Hybrid.Offline;

/// <summary>What <see cref="UninstallOfflineErase.RunAsync"/> did.</summary>
internal sealed class UninstallOfflineResult
{
    public bool IndexUnread { get; set; }
    public int PinKeysDeleted { get; set; }
    public int PinKeysLeft { get; set; }
    public int CopiesErased { get; set; }
    public int CopiesLeft { get; set; }
    public int FoldersSwept { get; set; }
    public int ItemsErased { get; set; }
    public bool CutShort { get; set; }

    /// <summary>Ran to the end, rather than being cut short by the limit.</summary>
    public bool Complete => !CutShort;
}
