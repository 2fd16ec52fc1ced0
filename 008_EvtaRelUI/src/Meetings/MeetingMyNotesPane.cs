/*
 * Renders a personal notes page as a Blazor component whose markup is built by hand: a list of
 * meetings on the left and, for the selected meeting, its items with their notes, actions and add
 * boxes on the right. All state lives in private fields. LoadAsync fills _meetings and _open, and
 * a single _draft string is shared by whichever note is being changed (_editing) or added
 * (_adding). Opening one of those boxes clears the other, so only one is open at a time.
 * SaveAsync, AddAsync and DeleteAsync each call the API and then reload the whole list through
 * LoadAsync instead of patching the local copy. A confirm dialog driven by _deleting guards
 * deletion, and an editor registry is given a check for unsaved drafts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// "My notes" on the meetings page: everyone's own view of the meetings they wrote notes in. The meetings are
/// listed on the left, and the open one on the right lets the writer read, change and delete each note by the
/// item it was made on, and add more. The actions of the meeting show beside the notes, and the meeting is
/// opened at its minutes once they were sent and at its set-up before that.
/// </summary>
public class MeetingMyNotesPane
    : ComponentBase, IDisposable
{
    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    [Inject]
    private NavigationManager Nav { get; set; } = default!;

    [Inject]
    private Services.Editors.EditorRegistry Editors { get; set; } = default!;

    [CascadingParameter]
    public Services.FreshnessTracker? Freshness { get; set; }

    [CascadingParameter]
    public Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Null means the first load has not finished and the loading state shows. An empty list shows
    /// the empty state. LoadAsync keeps the list sorted newest first by StartsAt.
    /// </summary>
    private List<MyNotesMeetingDto>? _meetings;
    /// <summary>
    /// The selected meeting, which is always an object taken from _meetings. After a reload it is
    /// replaced by the fresh object with the same MeetingId.
    /// </summary>
    private MyNotesMeetingDto? _open;
    /// <summary>
    /// Message from a failed load. While it is set, the whole page shows the error with a retry
    /// button in place of the list.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Message from a failed save, add or delete, shown inside the open meeting. It is cleared at
    /// the start of each new attempt.
    /// </summary>
    private string? _problem;
    /// <summary>
    /// Id of the note whose text is in the edit box, or null when no note is being changed.
    /// </summary>
    private int? _editing;
    /// <summary>
    /// Meeting id and item id (null for the meeting as a whole) of the open add box. AddRow matches
    /// both parts, so at most one add box shows.
    /// </summary>
    private (int Meeting, int? Item)? _adding;
    /// <summary>
    /// Note waiting for delete confirmation. While it is non-null, the DsConfirm dialog is open.
    /// </summary>
    private MeetingNoteDto? _deleting;
    /// <summary>
    /// Set while SaveAsync or AddAsync waits on the API. It disables their Save buttons and makes
    /// the unsaved-draft check report nothing.
    /// </summary>
    private bool _busy;
    private Services.FreshnessSource? _freshnessSource;
    /// <summary>
    /// Handle returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;
    /// <summary>
    /// One text buffer shared by the edit box and the add box. It is seeded with the note's text or
    /// emptied whenever a box opens.
    /// </summary>
    private string _draft = "";

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The failure branch comes first, so a failed reload hides a list that was already loaded.
        // LoadAsync clears _failure before awaiting, so a retry first shows the old list or the
        // loading state.
        if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Your notes did not load");
            builder.AddComponentParameter(2, "Message", failure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "class", "pctl");
                content.AddAttribute(6, "type", "button");
                // Try again calls LoadAsync directly; the event callback re-renders once it
                // completes.
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_meetings is null)
        {
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Label", "Loading your notes");
            builder.CloseComponent();
        }
        else if (_meetings.Count == 0)
        {
            builder.OpenComponent<DsStateEmpty>(11);
            builder.AddComponentParameter(12, "Text", "No notes yet. Notes you write in a meeting, on the Now tab or on your phone, are kept here, and only you see them.");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(13, "div");
            builder.AddAttribute(14, "class", "mt-notespage");

            builder.OpenElement(15, "nav");
            builder.AddAttribute(16, "class", "mt-notes-list");
            builder.AddAttribute(17, "aria-label", "Meetings with your notes");
            builder.OpenElement(18, "div");
            builder.AddAttribute(19, "class", "mt-prog-list-h");
            builder.AddMarkupContent(20, "<b>Meetings</b>");
            builder.OpenElement(21, "span");
            // Singular for exactly one, e.g. 1 gives "1 meeting" and 3 gives "3 meetings".
            builder.AddContent(22, _meetings.Count == 1 ? "1 meeting" : $"{_meetings.Count} meetings");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n");
            builder.OpenElement(24, "ol");
            foreach (var mm in _meetings)
            {
                // Selection is compared by MeetingId, not by reference, so it survives a reload
                // that replaces the objects.
                var on = Selected(mm);
                builder.OpenElement(25, "li");
                // Blazor leaves out an attribute whose value is null, so only the selected row
                // carries data-on and aria-current.
                builder.AddAttribute(26, "data-on", on ? "1" : null);
                builder.OpenElement(27, "button");
                builder.AddAttribute(28, "type", "button");
                builder.AddAttribute(29, "class", "mt-prog-li");
                builder.AddAttribute(30, "aria-current", on ? "true" : null);
                // Switching only swaps _open, because each meeting object already carries its
                // items, notes and actions. Editing and adding state are left alone, so a box
                // opened in another meeting reappears with its draft when that meeting is
                // reopened.
                builder.AddAttribute(31, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = mm; }));
                builder.OpenElement(32, "span");
                builder.AddAttribute(33, "class", "mt-dd-t");
                builder.OpenElement(34, "b");
                builder.AddContent(35, mm.Title);
                builder.CloseElement();
                builder.OpenElement(36, "i");
                builder.AddContent(37, MeetingsCentreRules.When(mm.StartsAt, null));
                builder.AddMarkupContent(38, " · ");
                builder.AddContent(39, Count(mm));
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();

            if (_open is { } open)
            {
                // An action counts as on the whole meeting when it has no item, or when its item
                // is not among this meeting's items. For example, an action with ItemId 7 in a
                // meeting whose items are 3 and 5 is shown there.
                bool Loose(MeetingActionDto a)
                    => a.ItemId is null || open.Items.All(i => i.ItemId != a.ItemId);

                builder.OpenElement(40, "section");
                builder.AddAttribute(41, "class", "mt-prog-card");
                builder.AddAttribute(42, "aria-label", open.Title);
                builder.OpenElement(43, "div");
                builder.AddAttribute(44, "class", "mt-prog-head");
                builder.OpenElement(45, "span");
                builder.AddAttribute(46, "class", "mt-prog-head-t");
                builder.OpenElement(47, "b");
                builder.AddContent(48, open.Title);
                builder.CloseElement();
                builder.AddMarkupContent(49, "\n");
                builder.OpenElement(50, "span");
                builder.AddContent(51, MeetingsCentreRules.When(open.StartsAt, null));
                builder.AddMarkupContent(52, " · only you see these notes");
                builder.AddContent(53, open.MinutesSent ? " · the minutes were sent" : "");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(54, "\n");
                builder.OpenElement(55, "button");
                builder.AddAttribute(56, "type", "button");
                builder.AddAttribute(57, "class", "ds-lnk");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
                    Nav.NavigateTo(MeetingsCentreRules.MeetingRoute(open.MeetingId, open.MinutesSent ? "minutes" : "setup"))));
                builder.AddContent(59, "Open the meeting");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(60, "\n");

                builder.OpenElement(61, "div");
                builder.AddAttribute(62, "class", "mt-prog-body");
                // A failed save, add or delete shows above the items of whichever meeting is open
                // now.
                if (_problem is { } problem)
                {
                    builder.OpenComponent<DsStateInlineError>(63);
                    builder.AddComponentParameter(64, "Title", "Not saved");
                    builder.AddComponentParameter(65, "Message", problem);
                    builder.CloseComponent();
                }
                // Items are sorted by Ordinal but numbered by position, so ordinals 10, 20 and 40
                // show as 1., 2. and 3.
                foreach (var (it, n) in open.Items.OrderBy(i => i.Ordinal).Select((it, i) => (it, i)))
                {
                    builder.OpenElement(66, "div");
                    builder.AddAttribute(67, "class", "mt-mynote-item");
                    builder.OpenElement(68, "p");
                    builder.AddAttribute(69, "class", "mt-adds-k");
                    builder.AddContent(70, n + 1);
                    builder.AddContent(71, ". ");
                    builder.AddContent(72, it.Title);
                    builder.AddContent(73, " ");
                    builder.OpenElement(74, "span");
                    builder.AddAttribute(75, "class", "mt-cap");
                    builder.AddContent(76, MeetingsCentreRules.ItemKindWord(it.Kind));
                    builder.CloseElement();
                    builder.CloseElement();
                    foreach (var note in it.Notes)
                    {
                        builder.AddContent(77, NoteRow(note));
                    }
                    // Actions whose ItemId matches this item show here. Loose picks up every other
                    // action, so none is left out.
                    foreach (var action in open.Actions.Where(a => a.ItemId == it.ItemId))
                    {
                        builder.AddContent(78, ActionRow(action));
                    }
                    builder.AddContent(79, AddRow(open.MeetingId, it.ItemId));
                    builder.CloseElement();
                }
                // The whole-meeting section is drawn only when it has loose notes or loose
                // actions. The whole-meeting add row below is drawn either way.
                if (open.Loose.Count > 0 || open.Actions.Any(Loose))
                {
                    builder.OpenElement(80, "div");
                    builder.AddAttribute(81, "class", "mt-mynote-item");
                    builder.AddMarkupContent(82, "<p class=\"mt-adds-k\">On the meeting as a whole</p>");
                    foreach (var note in open.Loose)
                    {
                        builder.AddContent(83, NoteRow(note));
                    }
                    foreach (var action in open.Actions.Where(Loose))
                    {
                        builder.AddContent(84, ActionRow(action));
                    }
                    builder.CloseElement();
                }
                builder.AddContent(85, AddRow(open.MeetingId, null));
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The dialog is part of every branch, including loading and failure; only its Open
        // parameter changes.
        builder.OpenComponent<DsConfirm>(86);
        builder.AddComponentParameter(87, "Open", _deleting is not null);
        builder.AddComponentParameter(88, "Title", "Delete this note?");
        builder.AddComponentParameter(89, "ConfirmLabel", "Delete");
        builder.AddComponentParameter(90, "Danger", true);
        builder.AddComponentParameter(91, "Body", "It is gone for good. Nobody else had it.");
        // DeleteAsync takes the note from _deleting, so the dialog needs no argument.
        builder.AddComponentParameter(92, "OnConfirm", EventCallback.Factory.Create(this, DeleteAsync));
        // Cancelling only clears the pending note, which closes the dialog.
        builder.AddComponentParameter(93, "OnCancel", EventCallback.Factory.Create(this, () => { _deleting = null; }));
        builder.CloseComponent();
    }

    /// <summary>
    /// One of the notes: the text with when it was written, or the box to change it in.
    /// </summary>
    private RenderFragment NoteRow(MeetingNoteDto n) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "mt-mynote");
        // Only the note whose Id equals _editing gets the edit box; all others render as text.
        if (_editing == n.Id)
        {
            b.OpenElement(2, "textarea");
            b.AddAttribute(3, "rows", "3");
            b.AddAttribute(4, "maxlength", 2000);
            b.AddAttribute(5, "aria-label", "Your note");
            b.AddAttribute(6, "value", _draft);
            // Each keystroke copies the box's value into _draft, and the next render writes _draft
            // back as the value attribute. A null value becomes an empty string.
            b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _draft = e.Value?.ToString() ?? string.Empty; }));
            b.CloseElement();
            b.AddMarkupContent(8, "\n");
            b.OpenComponent<DsGrammar>(9);
            b.AddComponentParameter(10, "Value", _draft);
            b.AddComponentParameter(11, "Label", "Your note");
            b.CloseComponent();
            b.AddMarkupContent(12, "\n");
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "mt-row-acts");
            b.OpenElement(15, "button");
            b.AddAttribute(16, "type", "button");
            b.AddAttribute(17, "class", "ds-lnk");
            b.AddAttribute(18, "disabled", _busy);
            // Clicking Save calls SaveAsync with this row's note.
            b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SaveAsync(n)));
            b.AddContent(20, "Save");
            b.CloseElement();
            b.AddMarkupContent(21, "\n");
            b.OpenElement(22, "button");
            b.AddAttribute(23, "type", "button");
            b.AddAttribute(24, "class", "ds-lnk");
            // Cancel closes the box but leaves _draft as it was. The next box that opens
            // overwrites it, and with no box open the unsaved check reports nothing.
            b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _editing = null; }));
            b.AddContent(26, "Cancel");
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            b.OpenElement(27, "p");
            b.AddContent(28, n.Text);
            b.CloseElement();
            b.AddMarkupContent(29, "\n");
            b.OpenElement(30, "span");
            b.AddAttribute(31, "class", "mt-row-acts");
            b.OpenElement(32, "span");
            b.AddAttribute(33, "class", "mt-cap");
            // Written with the current culture, e.g. "3 Mar, 9:05 AM" in an English culture.
            b.AddContent(34, n.CreatedAt.ToString("d MMM, h:mm tt"));
            // Only the fact that the note was changed is shown, not when.
            b.AddContent(35, n.ModifiedAt.HasValue ? " · changed" : "");
            b.CloseElement();
            b.AddMarkupContent(36, "\n");
            b.OpenElement(37, "button");
            b.AddAttribute(38, "type", "button");
            b.AddAttribute(39, "class", "ds-lnk");
            b.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Seeds the draft with the note's current text and closes any add box, because
                // both boxes share _draft.
                _editing = n.Id;
                _draft = n.Text;
                _adding = null;
            }));
            b.AddContent(41, "Change");
            b.CloseElement();
            b.AddMarkupContent(42, "\n");
            b.OpenElement(43, "button");
            b.AddAttribute(44, "type", "button");
            b.AddAttribute(45, "class", "ds-lnk");
            // Delete only marks the note; the confirm dialog does the work through DeleteAsync.
            b.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _deleting = n; }));
            b.AddContent(47, "Delete");
            b.CloseElement();
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>
    /// An action of the meeting, with when it is due.
    /// </summary>
    private RenderFragment ActionRow(MeetingActionDto a) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "mt-mynote");
        b.AddAttribute(2, "data-action", "1");
        b.OpenElement(3, "p");
        b.OpenElement(4, "b");
        b.AddAttribute(5, "class", "mt-mono");
        b.AddContent(6, a.Ref);
        b.CloseElement();
        b.AddContent(7, " ");
        b.AddContent(8, a.What);
        b.CloseElement();
        b.AddMarkupContent(9, "\n");
        b.OpenElement(10, "span");
        b.AddAttribute(11, "class", "mt-row-acts");
        b.OpenComponent<DsChip>(12);
        // The current local day is read at render time for both the due label and the chip's tone.
        b.AddComponentParameter(13, "Label", MeetingsCentreRules.ActionDue(a, DateTime.Today));
        b.AddComponentParameter(14, "Tone", MeetingsCentreRules.ActionTone(a, DateTime.Today));
        b.CloseComponent();
        b.CloseElement();
        b.CloseElement();
    };

    /// <summary>
    /// The button to add a note on an item, or on the meeting as a whole, and the box to write it in.
    /// </summary>
    private RenderFragment AddRow(int meetingId, int? itemId) => b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "mt-mynote-add");
        // Both parts must match. _adding = (12, null) opens only meeting 12's whole-meeting box,
        // not its item boxes, because an item id never equals null.
        if (_adding is { } adding && adding.Meeting == meetingId && adding.Item == itemId)
        {
            b.OpenElement(2, "textarea");
            b.AddAttribute(3, "rows", "3");
            b.AddAttribute(4, "maxlength", 2000);
            b.AddAttribute(5, "aria-label", "A new note");
            b.AddAttribute(6, "value", _draft);
            b.AddAttribute(7, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _draft = e.Value?.ToString() ?? string.Empty; }));
            b.CloseElement();
            b.AddMarkupContent(8, "\n");
            b.OpenComponent<DsGrammar>(9);
            b.AddComponentParameter(10, "Value", _draft);
            b.AddComponentParameter(11, "Label", "Your new note");
            b.CloseComponent();
            b.AddMarkupContent(12, "\n");
            b.OpenElement(13, "span");
            b.AddAttribute(14, "class", "mt-row-acts");
            b.OpenElement(15, "button");
            b.AddAttribute(16, "type", "button");
            b.AddAttribute(17, "class", "ds-lnk");
            b.AddAttribute(18, "disabled", _busy);
            b.AddAttribute(19, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddAsync(meetingId, itemId)));
            b.AddContent(20, "Save the note");
            b.CloseElement();
            b.AddMarkupContent(21, "\n");
            b.OpenElement(22, "button");
            b.AddAttribute(23, "type", "button");
            b.AddAttribute(24, "class", "ds-lnk");
            b.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _adding = null; }));
            b.AddContent(26, "Cancel");
            b.CloseElement();
            b.CloseElement();
        }
        else
        {
            b.OpenElement(27, "button");
            b.AddAttribute(28, "type", "button");
            b.AddAttribute(29, "class", "ds-lnk");
            b.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () =>
            {
                // Starts from an empty draft and closes any edit box, so text from a note being
                // changed cannot leak into a new note.
                _adding = (meetingId, itemId);
                _draft = string.Empty;
                _editing = null;
            }));
            // The wording tells the whole-meeting button apart from the per-item ones.
            b.AddContent(31, itemId is null ? "Add a note on the meeting" : "Add a note");
            b.CloseElement();
        }
        b.CloseElement();
    };

    /// <summary>
    /// A note left being typed is kept against navigating away.
    /// </summary>
    protected override Task OnInitializedAsync()
    {
        // ??= registers only once. Without a cascaded tracker no source exists, and LoadAsync's
        // Loaded call is skipped. The callback runs outside an event handler, so it asks for a
        // render itself through InvokeAsync.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadAsync();
            await InvokeAsync(StateHasChanged);
        });
        // The check returns null (nothing to keep) while a save runs, when no box is open, or when
        // the draft is blank. Otherwise it returns a label, e.g. a change box holding "x". Without
        // a Lifetime, a default cancellation token is passed.
        _tracked = Editors.Track(
            () => _busy || ((_editing is null && _adding is null) || string.IsNullOrWhiteSpace(_draft))
                ? null
                : "A note of yours from a meeting",
            Lifetime?.Closed ?? default);

        // The first render shows the loading state until this load completes.
        return LoadAsync();
    }

    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // Newest meetings come first.
            _meetings = (await Api.GetMyMeetingNotesAsync())
                .OrderByDescending(m => m.StartsAt)
                .ToList();
            // Keeps the same meeting open by id after a reload. If none matches, or nothing was
            // open yet, the newest is chosen, and an empty list leaves _open null.
            _open = _meetings.FirstOrDefault(m => m.MeetingId == _open?.MeetingId)
                    ?? _meetings.FirstOrDefault();
            // The freshness source is told only after a successful load.
            _freshnessSource?.Loaded();
        }
        catch (Exception ex)
        {
            // The old _meetings stays in memory but is hidden, because the failure branch renders
            // first.
            _failure = ex.ToUserMessage();
        }
    }

    private bool Selected(MyNotesMeetingDto m)
        => m.MeetingId == _open?.MeetingId;

    /// <summary>
    /// How many notes and actions a meeting has, spoken once.
    /// </summary>
    private static string Count(MyNotesMeetingDto m)
        => (m.NoteCount == 1 ? "1 note" : $"{m.NoteCount} notes")
           + (m.Actions.Count > 0 ? $" · {m.Actions.Count} {(m.Actions.Count == 1 ? "action" : "actions")}" : "");

    private async Task SaveAsync(MeetingNoteDto n)
    {
        // Saving a blank note asks to delete it instead of storing empty text. The edit box stays
        // open behind the dialog.
        if (string.IsNullOrWhiteSpace(_draft)) { _deleting = n; return; }
        _busy = true; _problem = null;
        try
        {
            // The text is trimmed before it is sent.
            await Api.UpdateMeetingNoteAsync(n.Id, _draft.Trim());
            // The box closes only after success. On failure it stays open with the draft, and the
            // error shows above the items.
            _editing = null;
            await LoadAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task AddAsync(int meetingId, int? itemId)
    {
        // A blank new note just closes the box without calling the API.
        if (string.IsNullOrWhiteSpace(_draft)) { _adding = null; return; }
        _busy = true; _problem = null;
        try
        {
            await Api.AddMeetingNoteAsync(meetingId, itemId, _draft.Trim());
            // The add box closes before the reload, so the new note appears as an ordinary row.
            _adding = null;
            await LoadAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task DeleteAsync()
    {
        // The note is copied and _deleting is cleared before the await, so the dialog closes at
        // once and cannot confirm the same note twice.
        var n = _deleting; if (n is null) return;
        _deleting = null; _problem = null;
        // _editing is cleared too, which closes the box when deletion came from saving a blank
        // note. On failure the note stays and _problem shows the message.
        try { await Api.DeleteMeetingNoteAsync(n.Id); _editing = null; await LoadAsync(); }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
    }
}
