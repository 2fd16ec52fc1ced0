using Raldalio.Application.DTOs.Offline;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Switches;
using EvtaRel.UI.Services.Offline;
using Microsoft.Extensions.Configuration;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Text shown on the organisation's Offline page, and the holding of what the person on it
/// has chosen since Raldalio last told them what the organisation keeps.
///
/// <para>
/// The page keeps an unsaved set here rather than sending each change as soon as it is
/// turned, so a person who turns something off in error can turn it back on before it is
/// sent. Saved changes are recorded in History.
/// </para>
/// </summary>
public sealed class OfflineSettingsDraft
{
    /// <summary>Shown above the page.</summary>
    public const string Title = "Offline";

    /// <summary>One line under the title, saying what the page decides.</summary>
    public const string Intro =
        "For when Raldalio stops answering, such as during a server restart or an internet drop.";

    /// <summary>The heading over what these three switches do.</summary>
    public const string DoesHeading = "What it does";

    /// <summary>What the organisation decides by turning offline mode on.</summary>
    public const string DoesSays =
        "Every window says when Raldalio cannot be reached, instead of freezing.";

    /// <summary>What happens to a note that cannot be sent. Omitted when <see cref="NotesNotKept"/> is on.</summary>
    public const string DoesNotes =
        "A note that cannot be sent is saved on the computer and sent by itself when Raldalio answers again.";

    /// <summary>What offline sign-in does.</summary>
    public const string DoesSignIn =
        "With offline sign-in on, a person can sign in with their PIN on a computer approved for them, and read their own people's records from a locked copy. Nothing can be changed on a computer offline.";

    /// <summary>What the phone copy does.</summary>
    public const string DoesPhone =
        "With offline sign-in and the phone copy on, a phone set up for it opens with its PIN when Raldalio cannot be reached and shows its holder's roster and the clients on it. Check-ins, notes and journal entries made then are kept on the phone and sent when Raldalio answers.";

    /// <summary>Caption of the offline mode switch.</summary>
    public const string ModeName = "Offline mode";

    /// <summary>
    /// What the settling is, for the switch that moves everything else between the two.
    /// It can reach every computer in the organisation, so it is said where the switch is
    /// and not left for the page-level caption to imply.
    /// </summary>
    public const string ModeCaption =
        "A change reaches each person's computer in two steps: they sign in and wait a minute, then close Raldalio and open it again. On a computer several people share, the last person to sign in decides for everybody. Turning it off waits on any computer that still has notes to send.";

    /// <summary>What the two notes switches are really about.</summary>
    public const string NotesCaption =
        "A note that could not be sent is kept on the computer or phone it was written on, sent later, and added only once however many times it is sent. When this is off, a note that could not be sent is not kept.";

    /// <summary>What the sign-in switch is really about.</summary>
    public const string SignInCaption =
        "People whose position has Sign in offline can register their computer with a PIN. Their computer offers it the next time Raldalio is started on it after they sign in. Each computer is approved in the Computers view, by an administrator who does not use it or by the privacy officer. A phone is set up for it when its holder's position has Phone offline and they next sign in with their PIN.";

    /// <summary>What the copy switch is really about.</summary>
    public const string CopyCaption =
        "Approved computers receive a locked, read-only copy of their user's people each time that person signs in online. When this is off, no copy is sent.";

    /// <summary>What the phone copy switch is really about. Only does anything with sign-in on.</summary>
    public const string PhoneCopyCaption =
        "Phones set up for offline sign-in receive a locked, read-only copy of their holder's roster and the clients on it each time that person signs in with their PIN, and while the app is open. When this is off, no copy is sent to a phone.";

    /// <summary>What the journal replay switch is really about.</summary>
    public const string JournalsCaption =
        "A journal entry written on a phone while Raldalio cannot be reached is kept on the phone, sent when Raldalio answers, and added only once. When this is off, the phone says the entry was not sent.";

    /// <summary>Shown beside the phone copy switch while sign-in is off.</summary>
    public const string PhoneCopyNeedsSignIn =
        "The phone copy does nothing until offline sign-in is on.";

    /// <summary>Shown above the save line when a change would stop offline sign-in.</summary>
    public const string SignInOffWarning =
        "Turning offline sign-in off tells every registered computer at its next check, and its offline copy is removed. Approvals are kept, so turning it back on needs no new approvals.";

    /// <summary>Shown beside the offline copy switch while sign-in is off.</summary>
    public const string CopyNeedsSignIn =
        "The offline copy does nothing until offline sign-in is on.";

    /// <summary>Title of the confirmation opened when <see cref="TurnsSignInOff"/> becomes true.</summary>
    public const string SignInOffTitle = "Turn offline sign-in off?";

    /// <summary>Caption of the destructive confirmation button in that dialog.</summary>
    public const string SignInOffConfirm = "Turn it off";

    /// <summary>Shown on the page when this computer's configuration does not take offline mode.</summary>
    public const string NotTakenHere =
        "This computer is set not to take offline mode, so turning it on changes nothing here. Raldalio support decides which computers take it.";

    /// <summary>Shown under the notes switches when no switch is on that would keep a note.</summary>
    public const string NotesNotKeptLine =
        "Notes cannot be saved for sending later until Notes sent once is on.";

    /// <summary>Shown when this server is not set up for the offline switches.</summary>
    public const string NotReady =
        "This server is not set up for the offline switches yet, so they cannot be changed here.";

    /// <summary>
    /// Where the tasks that say what each position may do are. They are set per position
    /// rather than for the whole organisation, so they are not in this form.
    /// </summary>
    public const string TasksPointer =
        "Which positions have offline mode, offline sign-in and phone offline is set in What works offline.";

    /// <summary>Heading over <see cref="Others"/>.</summary>
    public const string OthersHeading = "Set by Raldalio support";

    /// <summary>What <see cref="Others"/> is shown as, so nobody looks for these here.</summary>
    public const string OthersCaption = "Shown for reference only. Raldalio support changes these.";

    /// <summary>Status line while the draft agrees with what was last loaded.</summary>
    public const string SavedLine = "Saved changes are recorded in History";

    /// <summary>
    /// The unsaved value of each switch, keyed ordinally so that keys differing only in case stay
    /// apart, as they do in SavedOf and Others. The rule is that a key is present only while its
    /// value differs from what Saved holds for it, which Set enforces. A switch the server drops
    /// from Saved can still stay in the draft until Discard or a save.
    /// </summary>
    private readonly Dictionary<string, bool> _changes = new(StringComparer.Ordinal);

    /// <param name="saved">What the server last returned, which the draft starts from.</param>
    /// <exception cref="ArgumentNullException"><paramref name="saved"/> is <see langword="null"/>.</exception>
    public OfflineSettingsDraft(OfflineSwitchesDto saved)
    {
        // Every member reads Saved without a null check, so null is refused here, once, instead of
        // failing later in SavedOf or Others.
        Saved = saved ?? throw new ArgumentNullException(nameof(saved));
    }

    /// <summary>What the server last returned, which <see cref="Discard"/> returns the page to.</summary>
    public OfflineSwitchesDto Saved { get; private set; }

    /// <returns>The switch named <paramref name="key"/>, or <see langword="null"/> when the server returned no such switch.</returns>
    public OfflineSwitchDto? SavedOf(string key) => Saved.Switches.FirstOrDefault(s => string.Equals(s.Key, key, StringComparison.Ordinal));

    /// <summary>
    /// The switches the page shows, in the order of <see cref="Switched"/>, leaving out any
    /// the server did not return.
    /// </summary>
    public IReadOnlyList<OfflineSwitchDto> Rows => [.. Switched.Select(SavedOf).OfType<OfflineSwitchDto>()];

    /// <returns>
    /// What the switch is set to on the page, which is unsaved where there is an unsaved
    /// change and what the server returned where there is not.
    /// </returns>
    public bool On(string key) => _changes.TryGetValue(key, out var draft) ? draft : SavedOf(key)?.On == true;

    /// <returns>True when a device can change it, in the list the server gave with it.</returns>
    public bool Changeable(string key) => SavedOf(key) is { Changeable: true };

    /// <returns>True while the key has an unsaved change on it.</returns>
    public bool Changed(string key) => _changes.ContainsKey(key);

    /// <returns>How many switches have an unsaved change, which is what the save line counts them as.</returns>
    public int Changes => _changes.Count;

    /// <summary>Sets a switch on the page, and keeps or discards the change as it agrees or not with the server.</summary>
    /// <param name="key">The switch.</param>
    /// <param name="on">What to set it.</param>
    public void Set(string key, bool on)
    {
        // A switch the server marks as not changeable, or one the server did not return, is never
        // drafted, so SaveAsync never sends a request for it. Because SavedOf gives null for an
        // unknown key, Changeable is false for it and the set is ignored.
        if (!Changeable(key)) return;

        // Turning a change back to what is saved is no longer a change, so the save needs no request for it.
        var agreed = SavedOf(key)?.On == true;
        // This keeps Changes equal to the number of switches that really differ from Saved. For
        // example, turning a saved-on switch off and then on again leaves Changes at 0 and the
        // status line at SavedLine. Without the removal it would read "1 change not saved" and a
        // save would send a request that changes nothing.
        if (on == agreed) _changes.Remove(key);
        else              _changes[key] = on;
    }

    /// <summary>Takes everything back to what was last loaded, without sending anything.</summary>
    public void Discard() => _changes.Clear();

    // The mode switch by name rather than by its key string, so a
    // rename of the switch in Switches is still a rename of it here.
    /// <returns>The switch named <see cref="OfflineSwitches.Mode"/>, which is what it is called everywhere else.</returns>
    public bool ModeOn => On(OfflineSwitches.Mode.Key);
    /// <returns>True when the server says this switch may be changed, ignoring any unsaved change.</returns>
    public bool ModeChangeable => Changeable(OfflineSwitches.Mode.Key);
    /// <returns>True while the switch has an unsaved change on it.</returns>
    public bool ModeChanged => Changed(OfflineSwitches.Mode.Key);

    /// <summary>Sets the switch named <see cref="OfflineSwitches.Mode"/>.</summary>
    public void SetMode(bool on) => Set(OfflineSwitches.Mode.Key, on);

    /// <summary>True when the change in hand would stop offline sign-in from being possible.</summary>
    /// <remarks>
    /// This is what the page warns about before it is saved, because turning sign-in off
    /// tells every registered computer to remove its copy at the next check, and that can
    /// be a great many computers at once.
    /// </remarks>
    /// <returns>True when sign-in is turning off.</returns>
    public bool TurnsSignInOff =>
        Changed(OfflineSwitches.Enabled.Key) &&
        !On(OfflineSwitches.Enabled.Key)     &&
        SavedOf(OfflineSwitches.Enabled.Key) is { On: true };

    /// <summary>True when the copy would be sent but sign-in is off.</summary>
    /// <returns>True when the copy is on while sign-in is off.</returns>
    public bool CopyWithoutSignIn =>
        On(OfflineCopySwitches.Copy.Key) && !On(OfflineSwitches.Enabled.Key);

    /// <summary>True when the phone copy would be sent but sign-in is off.</summary>
    /// <returns>True when the phone copy is on while sign-in is off.</returns>
    public bool PhoneCopyWithoutSignIn => On(OfflineCopySwitches.Phone.Key) && !On(OfflineSwitches.Enabled.Key);

    /// <summary>True when the server says notes are not kept, in which case what offline mode says is the rest of <see cref="Does"/>.</summary>
    public bool NotesNotKept => Saved.NotesKept is false;

    /// <summary>
    /// The line shown when the rollout switch is off, which is the server's answer rather
    /// than a switch of this organisation's, and is shown rather than changed.
    /// </summary>
    /// <param name="configuration">This server's configuration, as <see cref="OfflineModeRolloutSettings.IsOn(IConfiguration)"/> reads it.</param>
    /// <returns>The one line under the page when that is so, and <see langword="null"/> when it is not.</returns>
    public static string? ThisComputerLine(IConfiguration configuration) =>
        !OfflineModeRolloutSettings.IsOn(configuration) ? NotTakenHere : null;

    /// <summary>The bullets under What it does, with the notes bullet left out while nothing keeps a note.</summary>
    public IReadOnlyList<string> Does => NotesNotKept ? [DoesSays, DoesSignIn, DoesPhone] : [DoesSays, DoesNotes, DoesSignIn, DoesPhone];

    /// <summary>The switches the server returned which this page does not show as switches.</summary>
    public IEnumerable<OfflineSwitchDto> Others =>
        Saved.Switches.Where(s => !Switched.Contains(s.Key, StringComparer.Ordinal));

    /// <summary>Sends every change on the page, one at a time, waiting for each answer before sending the next.</summary>
    /// <param name="api">The connection's API.</param>
    /// <returns>A task that completes once every change has gone and its answer has come back.</returns>
    /// <exception cref="ArgumentNullException"><paramref name="api"/> is <see langword="null"/>.</exception>
    public async Task SaveAsync(IRaldalioApiClient api)
    {
        ArgumentNullException.ThrowIfNull(api);

        // In the order of Switched.
        foreach (var key in Switched.Where(_changes.ContainsKey).ToList())
        {
            // Saved is replaced by each answer, not merged, so later calls to On, Changeable and
            // SavedOf see the state the server reports after this change. If a call throws, the
            // loop stops there: switches already sent are out of the draft, and the failed switch
            // and every later one keep their unsaved values, so the page can try them again.
            Saved = await api.ChangeOfflineSwitchAsync(key, _changes[key]);
            // The change is removed only after its answer has come back. Removing it first would
            // lose a change whose request failed, and On would then show the stale saved value as
            // if the change had gone through.
            _changes.Remove(key);
        }
    }

    /// <returns>The name a key is shown under, where it has one; the key itself otherwise.</returns>
    public static string NameOf(string key) => key switch
    {
        _ when key == OfflineSwitches.Mode.Key           => ModeName,
        _ when key == ReplaySwitches.NoteReceipts.Key    => "Notes sent once",
        _ when key == OfflineSwitches.Enabled.Key        => "Offline sign-in",
        _ when key == OfflineCopySwitches.Copy.Key       => "Offline copy",
        _ when key == OfflineCopySwitches.CopyRecent.Key     => "People opened recently",
        _ when key == OfflineCopySwitches.CopyPicks.Key      => "People chosen to keep",
        _ when key == OfflineCopySwitches.CopyBackground.Key => "Copy updated while the app is closed",
        _ when key == OfflineCopySwitches.Phone.Key      => "Phone copy",
        _ when key == ReplaySwitches.JournalReplay.Key   => "Journal entries kept on a phone",
        _                                  => key,
    };

    /// <returns>The page's words for what a switch does, where it has any; what the switch itself says otherwise.</returns>
    /// <param name="row">The switch.</param>
    public static string CaptionOf(OfflineSwitchDto row) => row.Key switch
    {
        _ when row.Key == OfflineSwitches.Mode.Key        => ModeCaption,
        _ when row.Key == ReplaySwitches.NoteReceipts.Key => NotesCaption,
        _ when row.Key == OfflineSwitches.Enabled.Key     => SignInCaption,
        _ when row.Key == OfflineCopySwitches.Copy.Key    => CopyCaption,
        _ when row.Key == OfflineCopySwitches.Phone.Key   => PhoneCopyCaption,
        _ when row.Key == ReplaySwitches.JournalReplay.Key => JournalsCaption,
        _                               => row.Says,
    };

    /// <summary>What the status line says of the unsaved changes.</summary>
    public string DraftLine => Changes switch
    {
        0 => SavedLine,
        1 => "1 change not saved",
        _ => $"{Changes} changes not saved",
    };

    /// <summary>What a switch is shown as in a block.</summary>
    public static string StateWord(bool on) => on ? "On" : "Off";

    /// <summary>Every switch this page shows, in the order the form gives them.</summary>
    public static IReadOnlyList<string> Switched { get; } =
    [
        OfflineSwitches.Mode.Key,
        ReplaySwitches.NoteReceipts.Key,
        OfflineSwitches.Enabled.Key,
        OfflineCopySwitches.Copy.Key,
        OfflineCopySwitches.Phone.Key,
        ReplaySwitches.JournalReplay.Key,
    ];
}

/// <summary>
/// What one position is allowed to do when Raldalio cannot be reached, with the name and
/// caption the page shows for it.
/// </summary>
public sealed record OfflineTask(string Key, string Name, string Caption);

/// <summary>The three tasks a position can be given.</summary>
public static class OfflineTasks
{
    /// <returns>"Offline mode for Nurse", which is how a tick is named where the two differ only by position.</returns>
    public static string TickLabel(OfflineTask task, string position) => $"{task.Name} for {position}";

    /// <summary>OFFLINE_MODE.</summary>
    public static OfflineTask Mode { get; } = new(
        Key:     "OFFLINE_MODE",
        Name:    "Offline mode",
        Caption: "Every window says when Raldalio cannot be reached, and a note that could not be sent is kept on the computer and sent later.");

    /// <summary>OFFLINE_ACCESS.</summary>
    public static OfflineTask SignIn { get; } = new(
        Key:     "OFFLINE_ACCESS",
        Name:    "Sign in offline",
        Caption: "Register their computer with a PIN, then sign in with the PIN when Raldalio cannot be reached and read their own people's records from a locked copy.");

    /// <summary>OFFLINE_PHONE.</summary>
    public static OfflineTask Phone { get; } = new(
        Key:     "OFFLINE_PHONE",
        Name:    "Phone offline",
        Caption: "Open their own phone with the PIN when Raldalio cannot be reached, read their roster, its shifts and the clients on them from a locked copy, check in and out of those shifts, and write notes and journal entries the phone keeps and sends at their next sign-in with Raldalio.");

    /// <summary>OFFLINE_MODE, OFFLINE_ACCESS and OFFLINE_PHONE, in that order.</summary>
    public static IReadOnlyList<OfflineTask> All { get; } = [Mode, SignIn, Phone];
}

/// <summary>A position on the Offline page's form, and how many people it is on.</summary>
public sealed class OfflineTickRow
{
    /// <summary>The position's authority tree.</summary>
    public required int RoleId { get; init; }

    /// <summary>What the position is called.</summary>
    public required string Name { get; init; }

    /// <summary>The band the position is gathered under.</summary>
    public required string Band { get; init; }

    /// <summary>The authority level of the band.</summary>
    public required AuthorityLevel Level { get; init; }

    /// <summary>The band's place in the order, 0 being the top.</summary>
    public required int Rank { get; init; }

    /// <summary>How many people are on the position.</summary>
    public required int People { get; init; }

    /// <summary>False where the position cannot be edited from here.</summary>
    public required bool CanEdit { get; init; }
    /// <summary>The unsaved tasks on the position, which are kept against the row.</summary>
    public HashSet<string> Keys { get; set; } = new(StringComparer.Ordinal);
}
