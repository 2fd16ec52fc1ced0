namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>The wrong-PIN count of each account, kept where a restart does not reset it.</summary>
public interface IPinTryStore
{
    /// <summary>An account never written reads as the default record.</summary>
    PinTryRecord Read(VaultAccount account);

    /// <summary>False when the record could not be kept.</summary>
    bool Write(VaultAccount account, PinTryRecord record);
}
