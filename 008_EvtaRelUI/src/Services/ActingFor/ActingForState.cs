using System;

namespace EvtaRel.UI.Services.ActingFor;

/// <summary>
/// The client a nominee is acting for, for the whole screen.
/// </summary>
/// <remarks>
/// Held in a scoped service rather than passed down, so no page repeats it and
/// every page on the stack shows it. Cleared with the session, so an old answer
/// is never restored onto a fresh sign-in.
/// </remarks>
public sealed class ActingForState
{
    /// <summary>
    /// Subscribes to the sign-in state clearing, so whoever was being acted for is dropped whenever
    /// the session ends.
    /// </summary>
    public ActingForState(AuthFlow auth) => auth.Cleared += Clear;

    /// <summary>The client being acted for; <see langword="null"/> for a clerk's own work.</summary>
    public int? ClientId { get; private set; }
    public string? ClientName { get; private set; }

    /// <summary>Whether a client is being acted for now.</summary>
    public bool IsOn => ClientId is not null;

    /// <summary>Whose name is on the actions, when a nominee acts rather than the client themselves.</summary>
    public string? SignedInAs { get; private set; }

    public event Action? Changed;

    public void Set(int? clientId, string? clientName, string? signedInAs)
    {
        // A null client id means the clerk's own work, so it clears everything, including the name
        // and the signed-in-as text.
        if (clientId is not { } id)
        {
            Clear();
            return;
        }
        // Setting the same three values again raises no Changed, so listeners do not redraw for
        // nothing.
        if (ClientId == id && ClientName == clientName && SignedInAs == signedInAs) return;
        ClientId    = id;
        ClientName  = clientName;
        SignedInAs  = signedInAs;
        Changed?.Invoke();
    }

    public void Clear()
    {
        // Already cleared state raises no Changed, so calling Clear more than once is quiet.
        if (ClientId is null) return;
        ClientId = null;
        ClientName = null;
        SignedInAs = null;
        Changed?.Invoke();
    }

    /// <summary>The first line: whose work this is.</summary>
    public static string Lead(string? clientName)
        => string.IsNullOrEmpty(clientName) ? "Acting for a client" : $"Acting for {clientName}";

    /// <summary>
    /// The small line under it, which names who is doing it and why what they do is theirs.
    /// </summary>
    public static string Verb(string? signedInAs)
        => string.IsNullOrEmpty(signedInAs)
            ? "What you see is theirs; what you write is recorded as yours."
            : $"Signed in as {signedInAs}. What you see is theirs; what you write is recorded as yours.";
}
