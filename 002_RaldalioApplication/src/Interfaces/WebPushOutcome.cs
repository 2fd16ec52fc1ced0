namespace Raldalio.Application.Interfaces;

/// <summary>
/// What a browser push address was answered with, out of the service that decides it. The
/// controller owns the words that tell the phone what to do with this — the service
/// only decides.
///
/// Carried twice, deliberately: once to the browser that answered the question, and once
/// to every other browser the same sign in is open in — something that state but not the
/// way into it would be gone again the moment the second one read it.
/// </summary>
public enum WebPushOutcome
{
    /// <summary>The service took the address, or already held it.</summary>
    Kept = 1,

    /// <summary>The sign in no longer exists — the session ended mid-exchange.</summary>
    NotSignedIn = 2,

    /// <summary>The platform did not hand over a real push subscription.</summary>
    NotASubscription = 3,

    /// <summary>
    /// The service refused or was unreachable. Retry delivery later — for the phone's
    /// emergency signal this IS the fix, even though that signal reached the person, who
    /// by definition is allowed to be sent to.
    /// </summary>
    NotReady = 4,
}
