/*
 * A Blazor component that shows a meeting's current screen and the signed-in user's private notes,
 * and offers Back and Next while MayDriveNext holds. On start it takes the hand holder from the
 * meeting DTO, registers a freshness refresh and an unsaved-note guard, and reads the screen and
 * the notes once. It then starts a three-second timer that calls ReadAsync again. ReadAsync
 * fetches the screen on every call, but fetches the hand holder only when over 6000 ms have passed
 * since _handRead, so setting _handRead to 0 forces that read. Dispose sets _disposed and releases
 * the timer, the freshness registration and the editor tracking handle.
 */
using Raldalio.Client;
using Raldalio.Client.Meetings;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Raldalio.Application.DTOs.Meetings;

namespace EvtaRel.UI.Meetings;

/// <summary>Follows the meeting's screen and keeps the user's own notes. When the host hands Next to the owner
/// of the item on screen, that owner can move the screen back and forward; the host can take it back anytime.</summary>
public class MeetingNowPane : ComponentBase, IDisposable
{
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>The cached state leaving the screen stops being refreshed and says how long ago it was.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>Window lifetime; an unsaved note is also asked about when the window closes.</summary>
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    [Parameter, EditorRequired] public MeetingDetailDto Meeting { get; set; } = null!;
    /// <summary>The signed-in user's id.</summary>
    [Parameter] public int Me { get; set; }
    /// <summary>
    /// Zero is treated as no user: MayDriveNext is false whenever this is 0.
    /// </summary>
    private int _me => Me;

    private List<MeetingNoteDto> _notes = new();
    private string _draft = "";
    /// <summary>
    /// Null until the first successful read. A later failed read leaves the last screen in place.
    /// </summary>
    private MeetingScreenStateDto? _screen;
    /// <summary>
    /// ReadAsync sets this with ??=, so the first error message is kept until a successful read
    /// clears it.
    /// </summary>
    private string? _failure;
    private string? _problem;
    /// <summary>
    /// _busy covers Back and Next; _saving covers saving a note and also silences the unsaved-note
    /// guard.
    /// </summary>
    private bool _busy, _saving;
    private FreshnessSource? _freshnessSource;
    private IDisposable? _tracked;
    /// <summary>Whose hand the screen is in; re-read every few seconds.</summary>
    private int? _handedTo;
    private System.Threading.Timer? _timer;
    /// <summary>
    /// Environment.TickCount64 value at the last hand-holder read. Resetting it to 0 makes the
    /// six-second check in ReadAsync pass on the next call.
    /// </summary>
    private long _handRead;
    /// <summary>
    /// Checked after the first reads in OnInitializedAsync, so a component disposed while they were
    /// awaited never starts a timer.
    /// </summary>
    private bool _disposed;

    /// <summary>May run it: the host handed it to this user and it is their item.</summary>
    private bool MayDriveNext =>
        _me != 0 && _handedTo == _me && _screen?.Item is { } i
            && Meeting.Items.Any(x => x.Id == i.Id && x.OwnerUserId == _me);

    /// <summary>
    /// A loose note (null itemId), or an id not in Meeting.Items, falls back to "The meeting".
    /// </summary>
    private string ItemWords(int? itemId) =>
        Meeting.Items.FirstOrDefault(i => i.Id == itemId)?.Title ?? "The meeting";

    /// <summary>
    /// The sequence numbers are fixed constants so the renderer can match elements across renders,
    /// including the ones inside conditional branches and the note loop.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-follow");

        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "mt-prog-card");
        builder.AddAttribute(4, "aria-label", "The screen");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mt-prog-head");
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "mt-prog-head-t");
        builder.OpenElement(9, "b");
        builder.AddContent(10, _screen?.Item?.Title ?? "The screen");
        builder.CloseElement();
        builder.AddMarkupContent(11, "\n");
        builder.OpenElement(12, "span");
        var progress = _screen;
        // An ItemIndex of 0 or less shows the waiting text. For example, ItemIndex 2 with
        // ItemCount 5 reads "Item 2 of 5".
        builder.AddContent(13, progress is not null && progress.ItemIndex > 0
            ? $"Item {progress.ItemIndex} of {progress.ItemCount}"
            : "Waiting for the host to start");
        builder.CloseElement();
        builder.CloseElement();
        // MayDriveNext is evaluated here and again for the status line below, so both always agree
        // within one render.
        if (MayDriveNext)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "mt-agenda-acts");
            builder.OpenComponent<DsButtonControl>(16);
            builder.AddComponentParameter(17, "Label", "Back");
            builder.AddComponentParameter(18, "OnClick", EventCallback.Factory.Create(this, () => MoveAsync(true)));
            builder.CloseComponent();
            builder.AddMarkupContent(19, "\n");
            builder.OpenComponent<DsButtonPrimary>(20);
            builder.AddComponentParameter(21, "Label", "Next");
            builder.AddComponentParameter(22, "Busy", _busy);
            builder.AddComponentParameter(23, "Disabled", _busy);
            builder.AddComponentParameter(24, "OnClick", EventCallback.Factory.Create(this, () => MoveAsync(false)));
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(25, "\n");
        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "mt-prog-body");
        if (MayDriveNext)
        {
            builder.AddMarkupContent(28, "<p class=\"mt-action\" role=\"status\">The host has handed Next to you for your item.</p>");
        }
        // The screen takes precedence over an error, and the error takes precedence over loading.
        // An error therefore shows only while no screen has ever loaded.
        if (_screen is { } screen)
        {
            builder.OpenElement(29, "div");
            builder.AddAttribute(30, "class", "mt-prevbox");
            builder.OpenComponent<MeetingStage>(31);
            builder.AddComponentParameter(32, "State", screen);
            builder.AddComponentParameter(33, "Compact", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(34);
            builder.AddComponentParameter(35, "Title", "The screen did not load");
            builder.AddComponentParameter(36, "Message", failure);
            builder.CloseComponent();
        }
        else
        {
            builder.OpenComponent<DsStateLoading>(37);
            builder.AddComponentParameter(38, "Label", "Loading the screen");
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(39, "\n");
        builder.OpenElement(40, "section");
        builder.AddAttribute(41, "class", "mt-prog-card");
        builder.AddAttribute(42, "aria-label", "Your notes");
        builder.AddMarkupContent(43, "<div class=\"mt-prog-head\"><span class=\"mt-prog-head-t\"><b>Your notes</b><span>Only you see them. Each is kept on the item showing.</span></span></div>\n");
        builder.OpenElement(44, "div");
        builder.AddAttribute(45, "class", "mt-prog-body");
        builder.OpenElement(46, "label");
        builder.AddAttribute(47, "class", "dfield");
        builder.OpenElement(48, "span");
        builder.AddAttribute(49, "class", "dlab");
        builder.OpenElement(50, "span");
        var onScreen = _screen?.Item;
        builder.AddContent(51, onScreen is not null ? "A note on " + onScreen.Title : "A note on the meeting");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(52, "\n");
        builder.OpenElement(53, "textarea");
        builder.AddAttribute(54, "rows", "4");
        builder.AddAttribute(55, "maxlength", 2000);
        builder.AddAttribute(56, "value", _draft);
        // Each keystroke updates _draft, and the event callback re-renders, so the Save button's
        // disabled state follows the text.
        builder.AddAttribute(57, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            _draft = e.Value?.ToString() ?? "";
        }));
        builder.CloseElement();
        builder.AddMarkupContent(58, "\n");
        builder.OpenComponent<DsGrammar>(59);
        builder.AddComponentParameter(60, "Value", _draft);
        builder.AddComponentParameter(61, "Label", "Your note");
        builder.CloseComponent();
        builder.CloseElement();
        if (_problem is { } problem)
        {
            builder.OpenComponent<DsStateInlineError>(62);
            builder.AddComponentParameter(63, "Title", "Not saved");
            builder.AddComponentParameter(64, "Message", problem);
            builder.CloseComponent();
        }
        builder.OpenElement(65, "span");
        builder.AddAttribute(66, "class", "mt-agenda-acts");
        builder.OpenComponent<DsButtonPrimary>(67);
        builder.AddComponentParameter(68, "Label", "Save the note");
        // A draft holding only whitespace keeps the button disabled, matching the guard in
        // AddAsync.
        builder.AddComponentParameter(69, "Disabled", _saving || string.IsNullOrWhiteSpace(_draft));
        builder.AddComponentParameter(70, "Busy", _saving);
        builder.AddComponentParameter(71, "OnClick", EventCallback.Factory.Create(this, AddAsync));
        builder.CloseComponent();
        builder.CloseElement();
        // Sorted newest first at render time, so notes appended by AddAsync land at the top
        // without re-sorting the list.
        foreach (var note in _notes.OrderByDescending(n => n.CreatedAt))
        {
            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "mt-mynote");
            builder.OpenElement(74, "p");
            builder.AddContent(75, note.Text);
            builder.CloseElement();
            builder.AddMarkupContent(76, "\n");
            builder.OpenElement(77, "span");
            builder.AddAttribute(78, "class", "mt-row-acts");
            builder.OpenElement(79, "span");
            builder.AddAttribute(80, "class", "mt-cap");
            builder.AddContent(81, ItemWords(note.ItemId));
            builder.AddMarkupContent(82, " · ");
            // A 12-hour time such as 2:05 PM. The AM/PM designator follows the current culture.
            builder.AddContent(83, note.CreatedAt.ToString("h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // What the page already carries, so the hand reads right in the moment before the first read answers.
        _handedTo = Meeting.NextHandedTo;
        // ??= registers at most once. The refresh resets _handRead so the hand holder is re-read
        // too, then reads the notes and re-renders through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () => { _handRead = 0; await ReadAsync(); await ReadNotesAsync(); await InvokeAsync(StateHasChanged); });
        // The guard returns null when there is nothing to lose (a save is running or the draft is
        // blank), and a description otherwise. Without a cascaded lifetime, a default value is
        // passed.
        _tracked = Editors.Track(
            () => _saving || string.IsNullOrWhiteSpace(_draft) ? null : "A note in a meeting", Lifetime?.Closed ?? default);
        await ReadAsync();
        await ReadNotesAsync();
        if (_disposed) return;
        // Timer callbacks run off the renderer's context; InvokeAsync brings the read and
        // StateHasChanged back onto it. Only the screen and the hand holder are polled, not the
        // notes.
        _timer = new System.Threading.Timer(_ => InvokeAsync(async () => { await ReadAsync(); StateHasChanged(); }), null,
            TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(3));
    }

    private async Task ReadAsync()
    {
        // On success the error is cleared and the freshness source is told the data is current.
        try { _screen = await MeetingsProperApi.GetMyMeetingScreenAsync(Api, Meeting.Id); _failure = null; _freshnessSource?.Loaded(); }
        catch (Exception e) { _failure ??= e.ToUserMessage(); }
        // Who holds the hand is re-read at most every six seconds once the screen has loaded.
        // A read that fails keeps what it had and tries again.
        if (_screen is not null && (Environment.TickCount64 - _handRead) > 6000)
        {
            // The stamp is set before the request, so a failing read also waits another six
            // seconds before it is tried again.
            _handRead = Environment.TickCount64;
            try { _handedTo = (await MeetingsProperApi.GetMyMeetingAsync(Api, Meeting.Id)).NextHandedTo; }
            catch { }
        }
    }

    /// <summary>Reads the signed-in user's own notes and narrows them to this meeting.</summary>
    private async Task ReadNotesAsync()
    {
        try
        {
            var all = await MeetingsProperApi.GetMyMeetingNotesAsync(Api);
            // Keeps only this meeting's entries and flattens the notes of every item together with
            // its loose notes into one list. A failed read leaves an empty list.
            _notes = all.Where(m => m.MeetingId == Meeting.Id)
                .SelectMany(m => m.Items.SelectMany(i => i.Notes).Concat(m.Loose)).ToList();
        }
        catch { _notes = new(); }
    }

    /// <summary>Adds the typed note against the item on screen; a loose one when none is on.</summary>
    private async Task AddAsync()
    {
        // Mirrors the disabled Save button, in case the handler is reached with a blank draft.
        if (string.IsNullOrWhiteSpace(_draft)) return;
        _saving = true;
        _problem = null;
        try
        {
            var added = await MeetingsProperApi.AddMeetingNoteAsync(Api, Meeting.Id,
                _screen?.Item?.Id is { } id && id > 0 ? id : null, _draft.Trim());
            // The returned note is added locally rather than re-reading all notes. The draft is
            // cleared only after a successful save.
            _notes.Add(added);
            _draft = "";
        }
        catch (Exception e) { _problem = e.ToUserMessage(); }
        finally { _saving = false; }
    }

    /// <summary>
    /// back true moves the screen backward, false moves it forward.
    /// </summary>
    private async Task MoveAsync(bool back)
    {
        _busy = true;
        try
        {
            await MeetingsProperApi.OwnerMeetingNextAsync(Api, Meeting.Id, back);
            // Forcing the hand-holder read means the buttons disappear promptly if the hand has
            // since moved.
            _handRead = 0; await ReadAsync();
        }
        catch (Exception e) { _failure = e.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>
    /// Setting _disposed first lets an OnInitializedAsync still awaiting its reads see it and skip
    /// creating the timer.
    /// </summary>
    public void Dispose()
    {
        _disposed = true;
        _timer?.Dispose();
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }
}
