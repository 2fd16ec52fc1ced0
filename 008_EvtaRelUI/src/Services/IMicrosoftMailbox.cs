/*
 * Links, refreshes and unlinks a Microsoft mailbox, exposing its Link state and a Changed event,
 * and returns a token string for sending.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace EvtaRel.UI.Services;

public interface IMicrosoftMailbox
{
    bool Available { get; }
    MailboxLink Link { get; }
    event Action Changed;
    Task RefreshAsync();
    Task<string> LinkAsync(CancellationToken cancellationToken = default);
    Task UnlinkAsync();
    Task<string> SendTokenAsync(CancellationToken cancellationToken = default);
}
