using System.Diagnostics;
using EvtaRel.UI.Services;
using Raldalio.Core.Services;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid;
/// <summary>
/// Hands a message to the user's own mail client. This never sends: the user reviews and sends
/// the draft themselves.
///
/// A plain draft travels through <c>mailto:</c>, which leads to whatever handler the machine
/// already has for the scheme. A draft with a file goes through Simple MAPI. No mail protocol is
/// implemented here.
/// </summary>
public sealed class ShellMailDrafter : IMailDrafter
{
    ILogger<ShellMailDrafter> _logger;

    public ShellMailDrafter(ILogger<ShellMailDrafter> logger) => _logger = logger;

    public Task<bool> OpenDraftAsync(string to, string subject, string body, string? cc = null)
        => Task.FromResult(Launch(DraftUri(to, subject, body, cc)));

    public async Task<bool> OpenDraftWithFileAsync(string to, string subject, string body, string? cc, string attachmentPath)
    {
        var recipients = MailRecipients.Parse(to);
        var copies = MailRecipients.Parse(cc);
        // Checked before MAPI runs, with the same rules as DraftUri, so an address list mailto:
        // would refuse is refused here too.
        if (recipients.Unreadable != null || recipients.Addresses.Count == 0 || copies.Unreadable != null)
        {
            return false;
        }

        try
        {
            var opened = await SimpleMapi.OpenAsync(
                recipients.Addresses,
                copies.Addresses,
                subject,
                body,
                attachmentPath,
                code => _logger.LogWarning("The mail program failed the MAPI draft after its window opened (MAPI {Code})", code));

            if (!opened)
            {
                // Nothing took the MAPI draft, so the caller's mailto: path answers this one,
                // without the file.
                _logger.LogInformation("No MAPI mail program took the draft; the mailto: fallback opens without the file");
            }

            // False covers both no MAPI handler and a failure; the caller then falls back to
            // mailto: without the file.
            return opened;
        }
        catch (Exception ex)
        {
            _logger.LogWarning(ex, "The MAPI draft could not be opened");
            return false;
        }
    }

    /// <summary>
    /// The URI this handoff launches, assembled and escaped in one place so the whole happy path
    /// is a unit test rather than something only exercisable through <see cref="Launch"/>. Null
    /// is the same answer an unreadable address list already is: there is no message to assemble.
    /// </summary>
    internal static string? DraftUri(string to, string subject, string body, string? cc = null)
    {
        var recipients = MailRecipients.Parse(to);
        if (recipients.Unreadable != null || recipients.Addresses.Count == 0)
        {
            return null;
        }

        // A copy list that will not read is refused whole rather than handed over with the bad
        // half silently dropped.
        var copies = MailRecipients.Parse(cc);
        if (copies.Unreadable != null)
        {
            return null;
        }

        // The copy list is escaped as one value, so the commas become %2C inside cc.
        var copyList = copies.Addresses.Count > 0
            ? "&cc=" + Uri.EscapeDataString(string.Join(",", copies.Addresses))
            : string.Empty;

        // Recipients are joined with commas as parsed.
        return "mailto:" + string.Join(",", recipients.Addresses)
             + "?subject=" + Uri.EscapeDataString(subject) + copyList
             + "&body=" + Uri.EscapeDataString(body);
    }

    private static bool Launch(string? uri)
    {
        if (uri == null)
        {
            return false;
        }

        try
        {
            Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            return true;
        }
        catch
        {
            // No registered handler for the scheme, or the shell refused to start it. The page
            // turns this bool into a message, so a failure with no visible response is avoided.
            return false;
        }
    }
}
