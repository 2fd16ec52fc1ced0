// Sending from a staff member's own Microsoft mailbox through Outlook on the
// PC. The email is carried across as copied bytes and plain text.

namespace EvtaRel.UI.Services;

/// <summary>One file carried into an email.
///
/// <para><c>ContentId</c> is the id a picture's <c>cid:</c> reference names in
/// the HTML.</para></summary>
public sealed record OutlookFile(string FileName, byte[] Content, string? ContentId);

/// <summary>The email, carried across to Outlook as copied values. Inline
/// pictures are sent with the message so the HTML's cid: references resolve;
/// ordinary attachments are listed after them. Account is the SMTP address of
/// the mailbox to send it from.</summary>
public sealed record OutlookEmail(
    string To,
    string Subject,
    string Html,
    IReadOnlyList<OutlookFile> Inline,
    IReadOnlyList<OutlookFile> Attachments,
    string? Account);

/// <summary>What the PC says about its own Outlook: the accounts it can
/// send through, or the one sentence that says why not.</summary>
public sealed record OutlookReady(IReadOnlyList<string> Accounts, string? Problem, string? Own = null)
{
    /// <summary>
    /// Ok depends only on Problem being null; an empty Accounts list with no problem still counts
    /// as ok.
    /// </summary>
    public bool Ok => Problem is null;
}

/// <summary>What sending asked of Outlook said: whether it sent, the account it
/// sent from, or the one sentence that says why not.</summary>
public sealed record OutlookSendResult(bool Sent, string? From, string? Problem);

/// <summary>Sends a staff member's email through Outlook on the PC.</summary>
public interface IOutlookMail
{
    /// <summary>False on a host with no Outlook to ask.</summary>
    bool Present => true;

    /// <summary>Asks the PC for its Outlook accounts.</summary>
    Task<OutlookReady> CheckAsync();

    /// <summary>Send the email through Outlook on the PC.</summary>
    Task<OutlookSendResult> SendAsync(OutlookEmail email);
}

/// <summary>The inert default: a host with no Outlook to ask.</summary>
public sealed class NoOutlookMail : IOutlookMail
{
    /// <summary>Why there is no Outlook on this kind of host.</summary>
    public const string Absent = "Sending through Outlook needs the Raldalio desktop app.";

    /// <inheritdoc />
    public bool Present => false;

    /// <inheritdoc />
    public Task<OutlookReady> CheckAsync()
    {
        // No accounts and a reason come together, so Ok is false and the caller shows Absent.
        return Task.FromResult(new OutlookReady([], Absent));
    }

    /// <inheritdoc />
    public Task<OutlookSendResult> SendAsync(OutlookEmail email)
    {
        // Not sent, with no sending account and the same reason as the check, so a send that
        // skipped the check still explains itself.
        return Task.FromResult(new OutlookSendResult(false, null, Absent));
    }
}
