using Raldalio.Application.DTOs.Access;
using Raldalio.Client;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Signing a session out: the reason is mandatory, the session stays in the
/// list marked as ended, and the person is out at their next call rather than
/// the instant the button is pressed.
///
/// <para>Two steps and no more — which reason, and the honest thing to warn
/// them about before they confirm.</para>
/// </summary>
public sealed class SessionRevokeWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly SessionRow _session;

    public const string OnTitle = "On sign-out";

    public SessionRevokeWorkflow(IRaldalioApiClient api, SessionRow session)
    {
        _api     = api;
        _session = session;
        Subtitle = $"{session.Person} · {session.Device} · last seen {LoginRow.InSentence(session.LastSeen)}";
    }

    public override string Title => _session.IsDesktop
        ? "Sign out a desktop session"
        : "Sign out a session";

    public override IReadOnlyList<string> StepNames => new[]
    {
        "Why you are signing them out", "Confirm",
    };

    public override string FinishLabel => "Sign out";
    public override bool IsDanger      => true;
    /// <summary>
    /// Only the reason step fills the dialog.
    /// </summary>
    public override bool Fill          => Step == 1;

    public override string Rule => Step == 1
        ? "The reason is read by whoever audits this later, so pick the one that is true."
        : "They are signed out at the app's next call to Raldalio. Nothing stops them signing in again — switch their access off for that.";

    public string Person       => _session.Person;
    public string Device       => _session.Device;
    public string DeviceId     => _session.DeviceId;
    public string Platform     => _session.Platform;
    public string LastSeen     => _session.LastSeen;
    public string Channel      => _session.Channel;

    public IReadOnlyList<(int Value, string Word, string Meaning)> Reasons => RevokeReasons.All;

    /// <summary>
    /// No default to fall back on. The administrator chooses, and Next stays
    /// off until they have.
    /// </summary>
    public int? Reason { get; private set; }

    /// <summary>
    /// Not checked against Reasons; the caller supplies one of its values.
    /// </summary>
    public void PickReason(int value) { Reason = value; Notify(); }

    public string Notes { get; private set; } = string.Empty;
    /// <summary>
    /// Longer text is cut to 256 characters instead of refused, matching NotesCount's limit.
    /// </summary>
    public void SetNotes(string v) { Notes = v.Length > 256 ? v[..256] : v; Notify(); }

    public string ReasonWord  => Reason is { } r ? RevokeReasons.Word(r) : "Not chosen";
    public string NotesCount  => $"{Notes.Length} of 256";

    /// <summary>
    /// The consequence lines. They hold whichever reason is picked; the caveat
    /// is about signing in <em>again</em>.
    /// </summary>
    public IReadOnlyList<string> Consequences => new[]
    {
        $"{Person} is signed out of {Device} at its next heartbeat, within five minutes.",
        "The session stays in the list, marked Signed out, and the reason goes to their History.",
        "A sign-out is not a lock. They can sign in again straight away with their password — lock access if they should not.",
    };

    /// <summary>A warning to check before signing out, if there is one.</summary>
    public string? CheckLine
    {
        get
        {
            // A reason-specific warning takes priority over the online warning; only one line is
            // ever shown.
            if (Reason is { } r)
                switch (r)
                {
                    // Reason 1 warns only for phones; a stolen desktop falls through to the online
                    // check.
                    case 1 when !_session.IsDesktop:
                        return "Stolen: a phone signs straight back in with its PIN. Remove the phone under Phones on their access record as well.";

                    case 4:
                        return "Terminated: signing out does not end their access. Their desktop access and phone app are switches of their own — check the login.";
                }

            return _session.IsOnline
                ? (_session.IsDesktop
                    ? "This desktop sent a heartbeat within the last five minutes, so somebody is likely sitting at it right now."
                    : "This device called the server within the last five minutes, so somebody is likely holding it right now.")
                : null;
        }
    }

    public override bool CanNext  => Reason is not null && !IsBusy;
    /// <summary>
    /// Picking a reason counts as dirty even with empty notes, and whitespace-only notes do not.
    /// </summary>
    public override bool IsDirty  => Reason is not null || Notes.Trim().Length > 0;

    public override string DiscardLine => "Nobody has been signed out. The session is still live.";

    protected override async Task FinishAsync()
    {
        // Guards direct calls; CanNext already keeps Finish off without a reason.
        if (Reason is not { } reason) return;

        // A session that has already ended comes back as not written.
        var wrote = false;
        if (!await RunAsync(async () => wrote = await _api.RevokeAccessSessionAsync(_session.Id,
            new RevokeSessionRequest
            {
                Reason = reason,
                Notes  = Notes.Trim().Length == 0 ? null : Notes.Trim(),
            })))
            return;

        // The server answered but wrote nothing, a different case from a failed call, so the
        // dialog stays open with the message.
        if (!wrote)
        {
            Failure = "That session was not ended — it had already finished. The grid refreshes every 30 seconds and will show its real state.";
            Notify();
            return;
        }

        // Done gets the person's id, not the session's, unlike the reference workflows.
        Done(_session.UserId);
    }
}
