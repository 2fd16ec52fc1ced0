using Raldalio.Application.DTOs.Notes;
using Raldalio.Client;
using Raldalio.Client.Offline;
using Raldalio.Client.Offline.Items;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Services.Offline;

/// <summary>
/// The hold that keeps a note no one answered for. One question it answers: may THIS note
/// be held here, and if so, for which account? It is held only while the hold is running, never
/// from a review session, and only under the sign-in the note went out on while that is still the
/// one here.
/// </summary>
public sealed class HeldNoteKeeper : IHeldNoteKeeper
{
    private readonly IHeldWork _work;
    private readonly ISessionStorage _session;
    private readonly IViewingAs _viewingAs;
    private readonly HeldWorkRunning _running;
    private readonly TimeProvider _clock;

    public HeldNoteKeeper(IHeldWork work, ISessionStorage session, IViewingAs viewingAs, HeldWorkRunning running,
        TimeProvider? clock = null)
    {
        _work = work ?? throw new ArgumentNullException(nameof(work));
        _session = session ?? throw new ArgumentNullException(nameof(session));
        _viewingAs = viewingAs ?? throw new ArgumentNullException(nameof(viewingAs));
        _running = running ?? throw new ArgumentNullException(nameof(running));
        // Without a clock the system clock is used.
        _clock = clock ?? TimeProvider.System;
    }

    public bool IsOn => _running.IsRunning;

    /// <summary>
    /// Catches the sign-in THIS session stands for, or nothing: nothing while the hold is off, nothing
    /// for a session with no account behind it, and nothing for a review session, whose second sign-in
    /// must never be the one that carries a note. A sign-in taken this way is still checked at the
    /// keeping, because the session may have moved on in the moment between.
    /// </summary>
    public HeldNoteSignIn? SignedInNow()
    {
        // Both refusals come before the session is read, so a review session never yields a
        // sign-in even when its account would match.
        if (!IsOn || _viewingAs.IsViewingAs) return null;
        Guid? id = _session.SessionId;
        // The session id is read once and compared again after the account lookup; if the session
        // changed in between, no sign-in is returned rather than one pairing an old id with a new
        // account.
        if (id is not { } sessionId || OfflineAccount.Of(_session) is not { } account) return null;
        return _session.SessionId == sessionId ? new HeldNoteSignIn(sessionId, account) : null;
    }

    public Task<HoldResult> KeepAsync(HeldNoteToKeep note, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(note);
        ArgumentNullException.ThrowIfNull(note.Request);

        // Checked per call rather than at construction, because the running switch can change
        // while this keeper lives.
        if (!IsOn) return Task.FromResult(HoldResult.NotKept(Words.NotRunning));
        if (_viewingAs.IsViewingAs) return Task.FromResult(HoldResult.NotKept("Nothing is kept on this computer while you are viewing as someone else."));

        // The final check: the same sign-in the note went out on, or nothing, and the account that
        // sign-in named (never one invented here).
        if (OfflineAccount.Of(_session) is not { } now) return Task.FromResult(HoldResult.NotKept("There is no account to keep it for."));
        HeldNoteSignIn? signedIn = note.SentOn;
        // All three must hold: a sign-in was captured, the session id is unchanged, and the
        // account now equals the one captured. A null SentOn is refused here, not thrown on.
        if (signedIn is null || _session.SessionId != signedIn.SessionId || now != signedIn.Account)
            return Task.FromResult(HoldResult.NotKept(Words.OtherSignIn));

        // The WHOSE line is required; a note with nothing to say whose record it is is not kept.
        if (HeldItemText.Line(note.Whose).Length == 0) return Task.FromResult(HoldResult.NotKept("It does not say whose record it is."));

        // The request is copied as it would have been sent, its idempotency key with it.
        SavePersonNoteRequest request = new()
        {
            Title = note.Request.Title,
            Body = note.Request.Body,
            CategoryId = note.Request.CategoryId,
            NoteTierId = note.Request.NoteTierId,
            IdempotencyKey = note.Request.IdempotencyKey
        };
        // The account comes from the captured sign-in, which the check above made equal to the
        // current one. The time is taken from the injected clock in UTC, so tests can fix it.
        var add = new HeldNoteAdd(
            signedIn.Account, note.AuthorUserId, note.SubjectId, note.SubjectKind,
            HeldItemText.NoteSummary(note.Whose, note.Category, note.Tier), request, _clock.GetUtcNow().UtcDateTime, null);
        return _work.HoldNoteAddAsync(add, cancellationToken);
    }

    public static class Words
    {
        public const string OtherSignIn = "It went out under a sign-in that is no longer the one here, so it is not kept.";
        public const string NotRunning = "Held work is not running on this computer, so it is not kept.";
    }
}

/// <summary>
/// The choice of "off" for the rendering layer: nothing is kept, and nothing is ever still
/// being held.
/// </summary>
public sealed class NoHeldNoteKeeper : IHeldNoteKeeper
{
    public bool IsOn => false;

    public HeldNoteSignIn? SignedInNow() => null;

    /// <summary>
    /// Always refuses, with a fixed message, and never touches the note; a null note is not thrown
    /// on here.
    /// </summary>
    public Task<HoldResult> KeepAsync(HeldNoteToKeep note, CancellationToken cancellationToken = default) =>
        Task.FromResult(HoldResult.NotKept("This computer keeps no held work."));
}
