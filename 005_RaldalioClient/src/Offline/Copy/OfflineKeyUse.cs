namespace Raldalio.Client.Offline;

/// <summary>The offline key use values its users name.</summary>
public enum OfflineKeyUse
{
    ReadOnly,
    ReadOrMake,
    OpenCopy,
    Operational,
    Signing,
    ReadOrCreate,
    HoldsItems,
}
