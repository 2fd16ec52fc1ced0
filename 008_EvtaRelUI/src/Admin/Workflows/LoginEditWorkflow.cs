/*
 * Edits one access login as a two-step workflow. The constructor copies an AccessUserDto into
 * settable properties; the toggles and SetDeviceLimit change those properties and call Notify.
 * Moved flags, consequence texts and the Changes list are all derived by comparing them with the
 * kept source. Changes decides IsDirty and whether the review step can proceed. FinishAsync sends
 * phone, web, terminal and simple-PIN values only when they moved, and sends null for them
 * otherwise. The username, desktop, limit and test values are always sent.
 */
using Raldalio.Application.DTOs.Access;
using Raldalio.Client;
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Admin.Workflows;

/// <summary>
/// Base for admin workflows; it only fixes the eyebrow text to "Admin".
/// </summary>
public abstract class AdminWorkflow : WfWorkflow
{
    public override string Eyebrow => "Admin";
}

/// <summary>
/// Changing what the logins register says about somebody's access: the fields, then a review
/// of what is about to be saved against what was there before.
/// </summary>
public sealed class LoginEditWorkflow : AdminWorkflow
{
    private readonly IRaldalioApiClient _api;
    private readonly AccessUserDto _source;

    /// <summary>
    /// The limit is clamped on load, so a source limit of 0 starts at 1 and 12 starts at 10. With
    /// phone access on, such a record therefore already shows a phone-limit line in Changes.
    /// </summary>
    public LoginEditWorkflow(IRaldalioApiClient api, AccessUserDto source)
    {
        _api = api;
        _source = source;
        Subtitle = source.FullName;
        Username = source.Username;
        PcActive = source.PCActive;
        PhoneAccess = source.PhoneAccess;
        WebAccess = source.WebAccess;
        TerminalAccess = source.TerminalAccess;
        DeviceLimit = Math.Clamp(source.MobileLimit, 1, 10);
        SimplePin = source.SimplePin;
        IsTestRecord = source.IsTestUser;
    }

    public override string Title => "Edit this login";
    /// <summary>
    /// A new list is built on every read.
    /// </summary>
    public override IReadOnlyList<string> StepNames => new List<string> { "The fields", "Review and save" };
    public override string FinishLabel => "Save the login";

    /// <summary>
    /// Step 1 is the fields step; every other step shows the saving rule.
    /// </summary>
    public override string Rule => Step == 1
        ? "These are the whole of what an access record can be edited to. The rest comes from the person's own record or from a recovery action."
        : "Saving is written to the access log against your name, with the person's name and what changed.";

    public string PersonName => _source.FullName;

    // The fields, held apart from the record the workflow was opened with, so that Cancel has
    // changed nothing. IsDirty notices the difference; what is saved is decided by Changes and
    // by FinishAsync.

    public string? Username { get; private set; }

    public bool PcActive { get; private set; }

    public bool PhoneAccess { get; private set; }

    public bool WebAccess { get; private set; }

    public bool TerminalAccess { get; private set; }

    public int DeviceLimit { get; private set; }

    public bool SimplePin { get; private set; }

    public bool IsTestRecord { get; private set; }

    public string UsernameNote => "their own, kept with their Raldalio sign-in. Your organisation does not change it.";

    public void TogglePcActive() { PcActive = !PcActive; Notify(); }
    public void TogglePhoneAccess() { PhoneAccess = !PhoneAccess; Notify(); }
    public void ToggleWebAccess() { WebAccess = !WebAccess; Notify(); }
    public void ToggleTerminalAccess() { TerminalAccess = !TerminalAccess; Notify(); }

    /// <summary>
    /// Both flags compare against the source record, so switching web on and back off leaves
    /// WebAccessMoved false, and nothing is listed or sent for it.
    /// </summary>
    public bool WebAccessMoved => WebAccess != _source.WebAccess;
    public bool TerminalAccessMoved => TerminalAccess != _source.TerminalAccess;

    public string WebAccessConsequence => WebAccess
        ? "They can sign in to Raldalio in a web browser."
        : "They cannot sign in to Raldalio in a web browser. The desktop app and the phone app have switches of their own.";

    public string TerminalAccessConsequence => TerminalAccess
        ? "They can sign in on the site terminal at the houses they work in."
        : "They cannot sign in on the site terminal. The other apps have switches of their own.";

    public void ToggleTestRecord() { IsTestRecord = !IsTestRecord; Notify(); }
    public void ToggleSimplePin() { SimplePin = !SimplePin; Notify(); }

    /// <summary>The phone app is the only sign-in with a five-digit PIN, so the question is asked
    /// of it and of nothing else.</summary>
    public bool ShowsSimplePin => PhoneAccess;

    /// <summary>
    /// A changed simple-PIN choice counts only while phone access is on; with phone switched off,
    /// it is neither listed nor sent.
    /// </summary>
    public bool SimplePinMoved => PhoneAccess && SimplePin != _source.SimplePin;

    public string SimplePinConsequence => SimplePin
        ? "They may choose any five digits as their phone PIN, such as 00000. For someone who cannot use a varied PIN. A PIN like that is easier for someone else to guess, so their phone needs looking after."
        : "Their phone PIN may not be one digit five times, count up or down, or be one of the commonest PINs.";

    public bool PhoneAccessMoved => PhoneAccess != _source.PhoneAccess;

    /// <summary>
    /// A held sign-in is restored when the desktop switch is on, or when the phone app is
    /// switched on, and <see cref="PcActiveConsequence"/> must say that before it is saved.
    /// </summary>
    public bool ReleasesHold =>
        _source.SignInHeldSince != null && (PcActive || (PhoneAccess && PhoneAccessMoved));

    /// <summary>
    /// Values outside 1 to 10 are pulled to the nearest end: 0 becomes 1 and 15 becomes 10.
    /// </summary>
    public void SetDeviceLimit(int v) { DeviceLimit = Math.Clamp(v, 1, 10); Notify(); }

    public bool ShowsLimit => PhoneAccess;

    public bool LimitMoved => PhoneAccess && DeviceLimit != _source.MobileLimit;

    public string? LimitWarning
    {
        get
        {
            // Shown only while phone access is on and the new limit is below the number of phones
            // already set up: 3 phones with a limit of 2 gives the warning, and a limit of 3 gives
            // null.
            if (!ShowsLimit || DeviceLimit >= _source.PhoneCount) return null;
            return $"{_source.FullName} has {_source.PhoneCount} phones set up. Lowering the limit to {DeviceLimit} takes none of them off now. The next phone they set up takes the place of the oldest, enough to bring them down to {DeviceLimit}.";
        }
    }

    public string PcActiveConsequence
    {
        get
        {
            // There are three cases: no hold, where only the desktop switch matters; a hold with
            // desktop off, which depends on ReleasesHold; and a hold with desktop on, which always
            // restores.
            if (_source.SignInHeldSince is not { } held)
                return PcActive
                    ? "They can sign in to the desktop app."
                    : "They cannot sign in to the desktop app at all, and if they are signed in now they are signed out. The phone app has a switch of its own.";

            if (!PcActive)
                return ReleasesHold
                    ? $"They cannot sign in to the desktop app. Switching the phone app on restores their sign-in, held since they were rehired on {LoginRow.HeldOn(held)}, for the phone app only."
                    : $"Their sign-in stays held. They were rehired on {LoginRow.HeldOn(held)} and nobody has restored it.";
            return $"They can sign in to the desktop app again. Their sign-in, held since they were rehired on {LoginRow.HeldOn(held)}, is restored.";
        }
    }

    /// <summary>
    /// The text is chosen by new and old phone values together. Switching phone off picks its
    /// wording by the source's phone count: 0, 1, or more.
    /// </summary>
    public string PhoneAccessConsequence => PhoneAccess
        ? _source.PhoneAccess
            ? "They can use the phone app. Their PIN opens it on each phone they have set up."
            : "They can use the phone app. The first time, they set it up with a set-up code made in their Access record, or with their sign-in name and password, as your organisation allows, then choose a five-digit PIN, which opens it from then on."
        : _source.PhoneAccess
            ? "They cannot use the phone app at all. " + (_source.PhoneCount switch
            {
                0 => "Any phone they are signed in on is signed out now.",
                1 => "Their phone is signed out now and taken off Raldalio, so it needs setting up again with their password if this is switched back on.",
                _ => $"Their {_source.PhoneCount} phones are signed out now and taken off Raldalio, so each needs setting up again with their password if this is switched back on."
            }) + " The desktop app is a separate switch and is unaffected."
            : "They cannot use the phone app until an administrator switches it on for them here.";

    /// <summary>
    /// Non-null only when phone access was on in the source and is switched off in this edit.
    /// </summary>
    public string? PhoneOffCheck => PhoneAccessMoved && !PhoneAccess
        ? $"Saving signs {_source.FullName} out of the phone app now, on every phone they have set up."
        : null;

    public string TestConsequence => IsTestRecord
        ? "Excluded from reports and statistics."
        : "Counted everywhere a real person is counted.";

    /// <summary>
    /// Rebuilt on every read in a fixed order. The sign-in line is added only when the source is
    /// held and ReleasesHold is true.
    /// </summary>
    public IReadOnlyList<ChangeLine> Changes
    {
        get
        {
            var a = new List<ChangeLine>();
            if (PcActive != _source.PCActive) a.Add(new("Desktop access", _source.PCActive ? "Enabled" : "Disabled", PcActive ? "Enabled" : "Disabled"));
            if (PhoneAccessMoved) a.Add(new("Phone app", _source.PhoneAccess ? "Enabled" : "Disabled", PhoneAccess ? "Enabled" : "Disabled"));
            if (WebAccessMoved) a.Add(new("Web", _source.WebAccess ? "Enabled" : "Disabled", WebAccess ? "Enabled" : "Disabled"));
            if (TerminalAccessMoved) a.Add(new("Site terminal", _source.TerminalAccess ? "Enabled" : "Disabled", TerminalAccess ? "Enabled" : "Disabled"));
            if (_source.SignInHeldSince is { } held && ReleasesHold)
                a.Add(new("Sign-in", $"Held since {LoginRow.HeldOn(held)}", "Restored"));
            if (LimitMoved) a.Add(new("Phone limit", _source.MobileLimit.ToString(), DeviceLimit.ToString()));
            if (SimplePinMoved) a.Add(new("Simple PIN", _source.SimplePin ? "Allowed" : "Not allowed", SimplePin ? "Allowed" : "Not allowed"));
            if (IsTestRecord != _source.IsTestUser) a.Add(new("Test record", _source.IsTestUser ? "Yes" : "No", IsTestRecord ? "Yes" : "No"));
            return a;
        }
    }

    /// <summary>
    /// The fields step can always move on; the review step can finish only when something differs
    /// from the source.
    /// </summary>
    public override bool CanNext => Step == 1 || Changes.Count > 0;

    public override bool IsDirty => Changes.Count > 0;
    public override string DiscardLine => "Nothing has been saved. The login is as it was.";

    /// <summary>
    /// If RunAsync reports failure, nothing more happens here. Otherwise, wrote holds the update
    /// call's result.
    /// </summary>
    protected override async Task FinishAsync()
    {
        var wrote = false;
        if (!await RunAsync(async () => wrote = await _api.UpdateAccessLoginAsync(_source.UserId, new UpdateAccessLoginRequest
        {
            Username = Username!.Trim(),
            PCActive = PcActive,
            PhoneAccess = PhoneAccessMoved ? PhoneAccess : null,
            WebAccess = WebAccessMoved ? WebAccess : null,
            TerminalAccess = TerminalAccessMoved ? TerminalAccess : null,
            MobileDeviceLimit = DeviceLimit,
            SimplePin = SimplePinMoved ? SimplePin : null,
            IsTestUser = IsTestRecord
        }))) return;

        // A false result from the update is reported as a failure line, and the workflow is not
        // finished.
        if (!wrote)
        {
            // The user has gone, or is another organisation's.
            Failure = $"The login was not saved. {PersonName} could not be found in this organisation's logins.";
            Notify();
            return;
        }
        // Finishes the workflow with the edited user's id.
        Done(_source.UserId);
    }
}

/// <summary>
/// One row of the review: the field label with its old and new values as display text.
/// </summary>
public sealed record ChangeLine(string Field, string Was, string Now);
