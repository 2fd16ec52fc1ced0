namespace EvtaRel.UI.Services.Offline;

using Raldalio.Client.Offline;

/// <summary>
/// An offline note sign-in held while its connection test runs: the sign-in waits for the test
/// instead of being refused.
/// </summary>
/// <param name="SessionId">The held sign-in's own id.</param>
/// <param name="Account">The account the note was signed in for.</param>
public sealed record HeldNoteSignIn(Guid SessionId, OfflineAccount Account);
