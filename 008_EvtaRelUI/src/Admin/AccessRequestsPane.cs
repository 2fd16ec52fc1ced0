/*
 * Shows the access requests for a record in three lists (waiting, given and still open, past) and
 * lets the viewer give, refuse or end them. The queue is fetched only when Version changes, and
 * every successful load reports the waiting count through WaitingChanged. Every button action goes
 * through ActAsync, which runs one action at a time, resets the refusal form and reloads the
 * queue, so the lists and the count match the server afterwards. BuildRenderTree draws each list
 * with Section, which builds each row's text with Line and its buttons with Actions. Refusing
 * takes two steps: the first click opens a note box for that row, the second sends the note.
 */
using Raldalio.Application.DTOs.Roles;
using Raldalio.Client;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The asks for access to a record: those waiting on the viewer, to give or refuse; those given
/// and still open, to end; and the past ones. <see cref="WaitingChanged"/> tells the page how many
/// wait, for its tab.
/// </summary>
public class AccessRequestsPane : ComponentBase
{
    /// <summary>A new value reads the queue again.</summary>
    [Parameter] public int Version { get; set; }

    /// <summary>The ask to open first, from a link to it.</summary>
    [Parameter] public int? Preselect { get; set; }

    /// <summary>
    /// Called with the number of waiting rows after each successful load, and not called when a
    /// load fails.
    /// </summary>
    [Parameter] public EventCallback<int> WaitingChanged { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Tells Actions which list a row sits in, so it knows which buttons to offer.
    /// </summary>
    private const int Waiting = 0, Open = 1, Past = 2;

    /// <summary>
    /// Starts as null, so the first OnParametersSetAsync always loads, even when Version is 0.
    /// </summary>
    private int? _loadedVersion;
    private AccessRequestQueueDto? _queue;
    private string? _failure;
    private bool _busy;
    /// <summary>
    /// Id of the waiting row whose refusal note box is open; only one row can have it open at a
    /// time.
    /// </summary>
    private int? _refusing;
    private string _note = string.Empty;

    protected override async Task OnParametersSetAsync()
    {
        // Parameters are set again whenever the parent re-renders, and this check keeps those
        // passes from calling the API again.
        if (_loadedVersion == Version) return;
        _loadedVersion = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        try
        {
            _queue = await Api.GetAccessRequestQueueAsync();
            // An earlier failure clears only when a load succeeds; if a load fails, the last queue
            // stays on screen under the message.
            _failure = null;
            await WaitingChanged.InvokeAsync(_queue.Waiting.Count);
        }
        catch (Exception ex) { _failure = "The access requests did not load: " + ex.Message; }
    }

    private async Task ActAsync(Func<Task> act)
    {
        // A click that arrives while an action is running is dropped; the buttons are also
        // disabled through _busy.
        if (_busy) return;
        _busy = true;
        try
        {
            await act();
            // The form resets only after the call succeeds, so a refusal that fails keeps the
            // typed note for another try.
            _refusing = null;
            _note = string.Empty;
            // LoadAsync catches its own errors, so a failed reload shows the load message, not
            // "That was not saved".
            await LoadAsync();
        }
        catch (Exception ex) { _failure = "That was not saved: " + ex.Message; }
        finally { _busy = false; }
    }

    /// <summary>
    /// Approves for the number of days the asker requested, which may be null.
    /// </summary>
    private Task GiveAsync(AccessRequestRowDto row) => ActAsync(() =>
        Api.DecideAccessRequestAsync(row.Id, new DecideAccessRequestRequest { Approve = true, Days = row.AskedDays }));

    /// <summary>
    /// The note is trimmed, and an empty note is sent as an empty string.
    /// </summary>
    private Task RefuseAsync(AccessRequestRowDto row) => ActAsync(() =>
        Api.DecideAccessRequestAsync(row.Id, new DecideAccessRequestRequest { Approve = false, Note = _note.Trim() }));

    private Task EndAsync(AccessRequestRowDto row) => ActAsync(() => Api.EndAccessRequestAsync(row.Id));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-requests");
        if (_failure is { } failure)
        {
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "tm-k");
            builder.AddAttribute(4, "role", "alert");
            builder.AddContent(5, failure);
            builder.CloseElement();
        }
        if (_queue is { } q)
        {
            // Each Section opens a region at sequence 6, 7 or 8, so all three can reuse the same
            // sequence numbers inside.
            Section(builder, 6, Waiting, "Waiting on you", q.Waiting, "Nothing is waiting on you.");
            Section(builder, 7, Open, "Given and open", q.Open, "No access given is still open.");
            Section(builder, 8, Past, "Past", q.Past, "No past requests.");
        }
        builder.CloseElement();
    }

    private void Section(RenderTreeBuilder builder, int seq, int list, string title, List<AccessRequestRowDto> rows, string empty)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "adm-sec");
        builder.OpenElement(2, "h3");
        builder.AddContent(3, $"{title} ({rows.Count})");
        builder.CloseElement();
        if (rows.Count == 0)
        {
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "tm-k");
            builder.AddContent(6, empty);
            builder.CloseElement();
        }
        foreach (var row in rows)
        {
            builder.OpenElement(7, "div");
            // Keyed by Id so rows keep their identity across reloads, and the note box stays with
            // its row if rows move.
            builder.SetKey(row.Id);
            builder.AddAttribute(8, "class", "adm-req");
            // A null value leaves the attribute off, so only the preselected row carries
            // data-picked="1".
            builder.AddAttribute(9, "data-picked", row.Id == Preselect ? "1" : null);
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "adm-req-what");
            // With AskedDays 30 this ends "for 30 days"; when AskedDays is null the suffix is left
            // off.
            builder.AddContent(12, $"{row.AskerName} ({row.AskerPosition}) asks for {row.What} of {row.SubjectName}"
                + (row.AskedDays is { } days ? $" for {days} days" : string.Empty));
            builder.CloseElement();
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "class", "tm-k");
            builder.AddContent(15, Line(row));
            builder.CloseElement();
            Actions(builder, 16, list, row);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static string Line(AccessRequestRowDto row)
    {
        // The segments always come in this order: sent date, reason, decider with any note, end
        // date, who ended it. Each appears only when its field is set, and dates are converted
        // with NzClock.ToNz.
        var line = "Sent " + NzClock.ToNz(row.SentAt).ToString("d MMM yyyy") + (row.Reason.Length > 0 ? " · " + row.Reason : string.Empty);
        // A decline note is added only after a decider's name, and only when it is not empty.
        if (row.DecidedByName is { } by) line += " · decided by " + by + (row.DeclineNote is { Length: > 0 } note ? ": " + note : string.Empty);
        if (row.Until is { } until) line += " · until " + NzClock.ToNz(until).ToString("d MMM yyyy");
        if (row.EndedByName is { } ended) line += " · ended by " + ended;
        return line;
    }

    private void Actions(RenderTreeBuilder builder, int seq, int list, AccessRequestRowDto row)
    {
        builder.OpenRegion(seq);
        // Give and Refuse appear only on waiting rows, and only when the queue's Decides is true.
        // Open rows always get End now, and past rows get no buttons. _queue is set here because
        // Section runs only when it is.
        if (list == Waiting && _queue!.Decides)
        {
            if (_refusing == row.Id)
            {
                builder.OpenElement(0, "input");
                builder.AddAttribute(1, "class", "tm-input");
                builder.AddAttribute(2, "placeholder", "Why it is refused");
                builder.AddAttribute(3, "value", _note);
                // Updates _note on every keystroke, so the Refuse click sends exactly what is in
                // the box.
                builder.AddAttribute(4, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => _note = e.Value?.ToString() ?? string.Empty));
                builder.CloseElement();
                Button(builder, 5, "Refuse", () => RefuseAsync(row));
                Button(builder, 6, "Cancel", () => { _refusing = null; return Task.CompletedTask; });
            }
            else
            {
                Button(builder, 7, "Give", () => GiveAsync(row));
                // Opening the box on another row moves it there and clears any note typed so far.
                Button(builder, 8, "Refuse…", () => { _refusing = row.Id; _note = string.Empty; return Task.CompletedTask; });
            }
        }
        else if (list == Open)
        {
            Button(builder, 9, "End now", () => EndAsync(row));
        }
        builder.CloseRegion();
    }

    private void Button(RenderTreeBuilder builder, int seq, string label, Func<Task> onClick)
    {
        // The region lets each button use sequence numbers 0 to 5 without clashing with the other
        // buttons in Actions.
        builder.OpenRegion(seq);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "tm-btn");
        // When _busy is false, the disabled attribute is left off.
        builder.AddAttribute(3, "disabled", _busy);
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(5, label);
        builder.CloseElement();
        builder.CloseRegion();
    }
}
