namespace Raldalio.Application.Interfaces;

/// <summary>
/// SIGN LIVE — a nine-minute ticket carrying, at most, who's signing in.
///
/// Memory, not a Credential row: a ticket outlives nobody and resolves nothing but a name, and nine minutes of
/// signing in is not worth a public SQLite query per request — the login ceremony's own finding. One store, one
/// process, the answer forever (Accessible Services has one API host).
/// </summary>
public interface ILoginTicketStore
{
    /// <summary>Mint a ticket for this person. The string is opaque and unguessable; the time starts now.</summary>
    string Issue(Guid userAccountId);

    /// <summary>Who this ticket names, or null when it's unknown, has expired, or has been opened.</summary>
    /// <remarks>Under NINE (not GetNameScreen's ten) because the address bar can end up in the share chain — a
    /// forwarded message, a screenshot's OCR — and the token must die before it does anything.
    /// Reads check the same clock as the sweep, so a token past it never resolves even if the sweep is late.</remarks>
    Guid? Resolve(string ticket);

    /// <summary>
    /// THE spend — atomic claim-and-filter: under the store's lock the resolve-time checks run AGAIN (expiry,
    /// reservation), then the ticket is REMOVED from the memory map BEFORE anything async runs — a concurrent
    /// claim reads /signin/open rather than /signin/2fa, the ordering the ledger demands. A person
    /// not in this tenant's state store leaves the ticket placed and reads NotFound (set edge; file-comment
    /// above). <paramref name="cancellationToken"/> bounds an outer-request spend — a disconnect can stop the
    /// wait, never the forward: the reservation keeps holding against /sweep until the finish step releases it.
    /// </summary>
    Task<TicketClaim> ClaimAsync(string ticket, Guid tenantId,
        CancellationToken cancellationToken = default);

    /// <summary>The remembrance, step 2 of 3: OpenSession verified the code and taken the ticket, and now knows
    /// which session it's for. A later ticket can become THIS session's first other-tab seed. Unconditional —
    /// the removal happened under the store's lock at claim time; nothing for a concurrent request to read back
    /// (the ledger's failure-trail tombstone is gone).</summary>
    void OpenedSession(string ticket, Guid sessionId);
}
