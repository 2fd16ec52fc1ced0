using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Client.Profile;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Comms;

/// <summary>
/// One assistant, two ways of working: <b>Draft</b> writes a letter from a note
/// about it; <b>Adjust</b> changes the letter already being written. Raldalio
/// replies in the channel being used and suggests a version; changing what is
/// asked and trying again reads the version that was just seen, so ′two sentences′
/// becomes plainer instead of more different; nothing is used until ′Use it′.
///
/// Which way of working is taken is owned by the caller; this part announces a
/// choice (`ModeChanged`).
/// </summary>
public partial class CommsLetterAssist : ComponentBase, IDisposable
{
    /// <summary>The two segments; each value is the mode's name, so it parses back.</summary>
    private static readonly IReadOnlyList<DsSegment.Option> ModeOptions =
    [
        new(CommsAssistMode.Draft.ToString(), "Draft"),
        new(CommsAssistMode.Adjust.ToString(), "Adjust"),
    ];

    /// <summary>
    /// The mode actually shown. It can differ from `Mode` until the caller has been told.
    /// </summary>
    private CommsAssistMode _mode;
    /// <summary>
    /// This is null until the first parameter pass, which marks the one-time copy-in.
    /// </summary>
    private CommsAssistMode? _modeSeen;

    /// <summary>The version being adjusted, when it is Raldalio's rather than the message's.</summary>
    private CommsLetterAssistResultDto? _base;

    /// <summary>The version in hand, and the one before it after ′Try again′.</summary>
    private CommsLetterAssistResultDto? _proposal, _earlier;

    private string? _problem;
    private bool _busy;
    private IDisposable? _tracked;

    /// <summary>What a draft is written about, or what a change is made to.</summary>
    private string _brief = "", _change = "";

    /// <summary>The two instructions as they were handed over at the open.</summary>
    private (string Brief, string Change) _openedWith = ("", "");

    /// <summary>Ties the room line to the field it describes.</summary>
    private readonly string _roomId = "clt-ai-room-" + Guid.NewGuid().ToString("N")[..8];

    [Inject] private Services.Editors.EditorRegistry Editors { get; set; } = default!;

    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// This may be null when the panel is not inside a window that supplies a lifetime.
    /// </summary>
    [CascadingParameter] public Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The way of working the panel opens in. The caller decides and is told
    /// of a choice made here (`ModeChanged`).
    /// </summary>
    [Parameter] public CommsAssistMode Mode { get; set; } = CommsAssistMode.Draft;

    /// <summary>Told when the way of working is changed from inside the panel.</summary>
    [Parameter] public EventCallback<CommsAssistMode> ModeChanged { get; set; }

    /// <summary>The channel the letter goes out on.</summary>
    [Parameter] public CommsChannel Channel { get; set; } = CommsChannel.Email;

    /// <summary>The sender the merge fields are filled with, the same on either way of working.</summary>
    [Parameter] public string Sender { get; set; } = "";

    /// <summary>
    /// The brief and the change typed before. Empty on a first opening; the
    /// caller keeps them afterwards, so the exchange can be put back.
    /// </summary>
    [Parameter] public (string Brief, string Change) Instruction { get; set; } = ("", "");

    /// <summary>The letter as it stands. For a draft from nothing it is written and the subject still relevant.</summary>
    [Parameter] public string? Subject { get; set; }
    /// <summary>The letter as it stands. For a draft from nothing it is written and the subject still relevant.</summary>
    [Parameter] public string? Body { get; set; }

    /// <summary>Whether the member's own signature is added at the foot.</summary>
    [Parameter] public bool Signature { get; set; }

    /// <summary>The sample person the merge fields are answered from, as on the screen being written on.</summary>
    [Parameter] public MergePerson? Sample { get; set; }

    /// <summary>Same pictures as the body being shown; without them only their words are counted.</summary>
    [Parameter] public IReadOnlyDictionary<int, string>? Images { get; set; }

    /// <summary>Them taken over; the caller puts them where its fields are.</summary>
    [Parameter] public EventCallback<CommsLetterAssistResultDto> OnUse { get; set; }

    /// <summary>
    /// Closed without using a version. The tuple is the same pair the
    /// request takes, so what was typed can be kept.
    /// </summary>
    [Parameter] public EventCallback<(string Brief, string Change)> OnClose { get; set; }

    /// <summary>The text of the way of working that is being worked on; the other one belongs to it and is kept.</summary>
    private string Asked
    {
        // Reads and writes go to the instruction of the current mode only. The other mode's text
        // is kept for when it is shown again.
        get { return _mode == CommsAssistMode.Draft ? _brief : _change; }
        set { if (_mode == CommsAssistMode.Draft) _brief = value; else _change = value; }
    }

    /// <summary>
    /// What has been said in the half, for writing on into the place that
    /// remembers it; each word as it was spelt, where the request trims.
    /// </summary>
    public (string Brief, string Change) Typed => (_brief, _change);

    /// <summary>Something is waiting to be used or put back, and closing the half now is asked before letting go.</summary>
    public bool Waiting => _proposal is not null;

    /// <summary>Putting the letter in hand sets what is waiting in its place; the editing screen checks <c>Waiting</c> first when it is asked to reach this.</summary>
    public Task UseWaitingAsync() => UseAsync();

    /// <summary>
    /// Registers with the editor registry, so closing the window asks first
    /// while either instruction holds typing that was not handed over.
    /// </summary>
    protected override void OnInitialized()
    {
        // The callback returns null when nothing needs confirming. Without a cascading lifetime,
        // the default token is passed instead.
        _tracked = Editors.Track(
            () => HoldsTyping ? "Letter (instruction for Raldalio)" : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>Either instruction holds what is not there any more: closing would throw it away, which the close confirms first.</summary>
    private bool HoldsTyping => Holds(_brief, _openedWith.Brief) || Holds(_change, _openedWith.Change);

    /// <summary>
    /// One instruction holds letters that are there and were not given; a
    /// member worked through what is just there is giving nothing away.
    /// </summary>
    private static bool Holds(string typed, string openedWith)
        => typed.Trim().Length > 0 && typed != openedWith;

    /// <summary>
    /// The registration is released with the component, so a closed panel no longer asks before the
    /// window closes.
    /// </summary>
    public void Dispose() => _tracked?.Dispose();

    /// <summary>
    /// The message as things stand: the one being adjusted, on the way of
    /// working that adjusts it; otherwise the one being written in. A draft from
    /// nothing has none.
    /// </summary>
    private string WorkingBody
        => _mode == CommsAssistMode.Adjust && _base is { } b ? b.Body : Body ?? "";

    /// <summary>
    /// The subject as things stand: the one being adjusted, where there is one;
    /// otherwise the one being written in. A draft has none.
    /// </summary>
    private string? WorkingSubject
        => _mode == CommsAssistMode.Adjust && _base is { Subject: { Length: > 0 } s } ? s : Subject;

    /// <summary>Something is written into the field; the way of working that adjusts also needs a message.</summary>
    private bool CanAsk => !_busy && !string.IsNullOrWhiteSpace(Asked)
                           && (_mode == CommsAssistMode.Draft || !string.IsNullOrWhiteSpace(WorkingBody));

    /// <summary>
    /// Takes the mode and the two instructions at the first opening; after
    /// that, a mode handed over by the caller is shown, and one already seen is
    /// not shown a second time.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (_modeSeen is null)
        {
            // The first parameter pass is the only time the caller's mode and instructions are
            // copied in. The pair is also kept as `_openedWith`, so text that was merely handed
            // back is not counted as unsaved typing.
            _modeSeen = _mode = Mode;
            (_brief, _change) = _openedWith = Instruction;
        }
        else if (_modeSeen != Mode)
        {
            // `_modeSeen` is updated before `Show`, so a parameter pass that repeats the same
            // `Mode` does not reset the half again. Only a real change from the caller does.
            _modeSeen = Mode;
            Show(Mode);
        }
    }

    /// <summary>
    /// The way of working is taken over on the press: the half shown changes
    /// at once, and who owns the decision is told afterwards. The caller's turn
    /// is left alone when it decided itself.
    /// </summary>
    private async Task SwitchAsync(CommsAssistMode mode)
    {
        // Pressing the segment already selected does nothing and raises no callback.
        if (_mode == mode) return;
        Show(mode);
        // This is recorded before the caller is told. When the caller echoes the new `Mode` back,
        // `OnParametersSet` then finds it already seen and leaves the panel alone.
        _modeSeen = mode;
        await ModeChanged.InvokeAsync(mode);
    }

    /// <summary>
    /// The half written on is taken to be about the mode shown, not the one
    /// before: moving to Adjust makes the version in hand the base going on,
    /// and whatever was in hand or wrong is let go. Nothing in hand yet leaves
    /// the base as it is.
    /// </summary>
    private void Show(CommsAssistMode mode)
    {
        // Showing the current mode again keeps the version in hand and any problem.
        if (_mode == mode) return;
        // Moving to Adjust with a version in hand makes that version the base. Without one, any
        // earlier base stays, so returning to Adjust still shows it.
        if (mode == CommsAssistMode.Adjust && _proposal is { } p) _base = p;
        _mode = mode;
        // A version and its earlier one belong to the mode they were asked in. They are dropped so
        // the new half never offers one from the other mode.
        _proposal = _earlier = null;
        _problem = null;
    }

    /// <summary>
    /// The letter in hand becomes what is adjusted; the way of working becomes visible, and who owns it is told after being shown: the other way of working, left to decide, simply follows.
    /// </summary>
    private async Task ChangeThisVersionAsync()
    {
        if (_proposal is not { } p) return;
        // The caller is notified only when the mode really changes. From Adjust to Adjust only the
        // base moves.
        bool fresh = _mode != CommsAssistMode.Adjust;
        _base = p;
        _change = ""; // the capture is on its own way of working
        _mode = CommsAssistMode.Adjust;
        _modeSeen = CommsAssistMode.Adjust; // said here, not mirrored again above
        _proposal = _earlier = null;
        _problem = null;
        if (fresh) await ModeChanged.InvokeAsync(CommsAssistMode.Adjust);
    }

    /// <summary>A version being asked about is let go and the version before shown in its place.</summary>
    private void BackToEarlier()
    {
        // Going back is only possible after a retry. The earlier version is consumed, so pressing
        // twice does not alternate between the two.
        if (_earlier is not { } e) return;
        _proposal = e;
        _earlier = null;
        _problem = null;
    }

    /// <summary>
    /// A first ask sends no previous version, so Raldalio writes from the instruction alone.
    /// </summary>
    private Task AskAsync() => SendAsync(again: false);
    /// <summary>
    /// A retry sends the version in hand as the previous one.
    /// </summary>
    private Task TryAgainAsync() => SendAsync(again: true);

    /// <summary>
    /// One request with the instruction and the letter as it stands; on a
    /// retry, the version being asked about goes along too.
    /// </summary>
    private async Task SendAsync(bool again)
    {
        // `CanAsk` also covers `_busy`, so a second press during a request is ignored rather than
        // sending twice.
        if (!CanAsk) return;
        // The version being asked about is read out, so the next version differs
        // from it in the directions asked for instead of differing altogether.
        var shown = again ? _proposal : null;
        _busy = true;
        // An earlier problem is cleared at the start, so a stale alert is not shown beside the
        // busy line.
        _problem = null;
        try
        {
            var r = await Api.AssistCommsLetterAsync(new CommsLetterAssistRequest
            {
                Mode = _mode,
                Channel = Channel,
                Subject = WorkingSubject,
                Body = WorkingBody,
                Instruction = Asked.Trim(),
                Signature = Signature,
                Previous = shown?.Body,
                PreviousSubject = shown?.Subject,
            });
            // A problem reported in the answer leaves the version in hand and the earlier one
            // untouched, so the user can retry or use what was shown.
            if (r.Problem is not null) { _problem = r.Problem; return; }
            // House style for the text itself rather than for everything already there.
            r.Body = PlanGrammar.HouseStyle(r.Body);
            // A null subject is left null. Only a non-empty or empty string is restyled.
            if (r.Subject is not null) r.Subject = PlanGrammar.HouseStyle(r.Subject);
            // An answer without a subject keeps the one being adjusted, so it is
            // not lost at the next turn.
            if (r.Subject is not { Length: > 0 } && _mode == CommsAssistMode.Adjust && _base is { Subject: { Length: > 0 } s }) r.Subject = s;
            // The version asked about stays recoverable as the earlier one.
            _earlier = shown;
            // On a first ask `_earlier` becomes null, so "Previous version" appears only after a
            // retry. On a retry it holds the version that was just replaced.
            _proposal = r;
        }
        catch (Exception ex)
        {
            // A thrown failure also keeps the current version. Only the message changes, which is
            // why it says nothing was changed.
            _problem = "Raldalio could not help just now, so nothing was changed. " + ex.ToUserMessage();
        }
        finally
        {
            // This runs on success, problem and exception alike. Otherwise the buttons and
            // textarea would stay disabled.
            _busy = false;
        }
    }

    /// <summary>The version put in hand goes to the caller, which puts it where its fields are.</summary>
    private async Task UseAsync()
    {
        if (_proposal is not { } p) return;
        // This is cleared before the caller runs, so `Waiting` is already false while the caller
        // places the version. A second press finds nothing and returns.
        _proposal = null;
        await OnUse.InvokeAsync(p);
    }

    /// <summary>Hands back what was typed when closed without being used; the caller sees <c>Waiting</c> the same.</summary>
    private Task CloseAsync() => OnClose.InvokeAsync(Typed);

    /// <summary>
    /// Whether a version would replace the subject, where the channel has one:
    /// compared with the one in the field.
    /// </summary>
    private bool SubjectChanges(CommsLetterAssistResultDto version) =>
        // A version that answers with none keeps the current one, so nothing is replaced.
        Channel == CommsChannel.Email && version.Subject is { Length: > 0 } s && s != Subject;

    /// <summary>
    /// Whether a version uses any merge fields: in the subject where the
    /// channel has one, and in the body.
    /// </summary>
    private bool HasFields(CommsLetterAssistResultDto version) =>
        MergeFields.UsedFields(
            Channel == CommsChannel.Email ? version.Subject : null,
            version.Body).Count > 0;
}
