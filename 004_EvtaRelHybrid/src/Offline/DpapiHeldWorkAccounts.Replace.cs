namespace EvtaRel.Hybrid.Offline;

public sealed partial class DpapiHeldWorkAccounts
{
    /// <summary>Puts the new list in place of the old in one move, so a reader never meets half a file.</summary>
    private void Replace(byte[] bytes) => DurableFile.WriteAllBytes(ListPath, bytes);
}
