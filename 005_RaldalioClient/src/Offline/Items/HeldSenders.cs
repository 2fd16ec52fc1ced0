namespace Raldalio.Client.Offline.Items;

/// <summary>How sending a held change ended.</summary>
public enum HeldSendEnding
{
    /// <summary>The server answered; the answer's status says what became of it.</summary>
    Answered,

    /// <summary>It never reached the server, so sending it again is plain.</summary>
    NotSent,

    /// <summary>It may have reached the server: the answer was lost on the way.</summary>
    OutcomeUnknown,

    /// <summary>The session it was kept under is not the one signed in now.</summary>
    SessionChanged,
}

/// <summary>Sends a held note add under its own key.</summary>
public interface IHeldNoteSender
{
    Task<HeldSendAnswer> SendHeldNoteAddAsync(HeldNoteSend send, CancellationToken cancellationToken = default);

    /// <summary>Asks whether the server takes held work now, and for which families (the outbox's gate).</summary>
    Task<HeldCapabilitiesRead> ReadHeldWorkCapabilitiesAsync(CancellationToken cancellationToken = default);
}

/// <summary>Sends a held journal entry under its own request id.</summary>
public interface IHeldJournalSender
{
    Task<HeldSendAnswer> SendHeldJournalAddAsync(HeldJournalSend send, CancellationToken cancellationToken = default);
}

/// <summary>Asks the server what became of keys already sent.</summary>
public interface IReceiptVerifier
{
    Task<ReceiptsVerifyRead> VerifyReceiptsAsync(IReadOnlyList<string> keys, Guid sessionId, CancellationToken cancellationToken = default);
}
