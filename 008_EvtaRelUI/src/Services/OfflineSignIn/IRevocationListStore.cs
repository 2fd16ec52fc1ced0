namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Where the last signed revocation list is kept on this computer, as its bytes.</summary>
public interface IRevocationListStore
{
    /// <summary>The kept list, or null when none is kept.</summary>
    Task<byte[]?> ReadAsync(CancellationToken cancellationToken = default);

    /// <summary>False when the list could not be written.</summary>
    Task<bool> WriteAsync(byte[] file, CancellationToken cancellationToken = default);
}
