namespace EvtaRel.UI.Services;

/// <summary>
/// Opens a draft in the program a staff member sends mail from. A host that
/// cannot do so reports false, and the caller falls back.
/// </summary>
public interface IMailDrafter
{
    Task<bool> OpenDraftAsync(string to, string subject, string body, string? cc = null);

    /// <summary>
    /// The same, carrying one file. A host that cannot hand a file to the mail
    /// program returns false.
    /// </summary>
    Task<bool> OpenDraftWithFileAsync(string to, string subject, string body, string? cc, string attachmentPath);
}

/// <summary>
/// The stand-in for a host that cannot open a draft: it always reports false.
/// </summary>
public sealed class NoMailDrafter : IMailDrafter
{
    /// <summary>
    /// A false result is the caller's signal to fall back, so this must never throw or return true.
    /// </summary>
    public Task<bool> OpenDraftAsync(string to, string subject, string body, string? cc = null) => Task.FromResult(false);

    /// <summary>
    /// The attachment path is never read here, and a missing file makes no difference to the false
    /// result.
    /// </summary>
    public Task<bool> OpenDraftWithFileAsync(
        string to,
        string subject,
        string body,
        string? cc,
        string attachmentPath) => Task.FromResult(false);
}
