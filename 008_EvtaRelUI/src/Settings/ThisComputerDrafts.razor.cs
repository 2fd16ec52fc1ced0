/*
 * Lists the drafts the injected draft store holds and lets the user discard one draft or all of
 * them, each through a two-step question. Read turns the store's drafts into rows: each row gets a
 * key, and a route when RouteOf finds one by checking the stored payload through GivesBack and
 * AssessmentClient. Ask stores the key of the open question in _asking, and BuildRenderTree then
 * swaps that row's text and buttons for the question and its answers. CancelAsk, Escape or a
 * discard closes the question. Each action sets _focusNext, which OnAfterRenderAsync applies once
 * after the next render, when element references have been captured again. After a discard the
 * rows are read again, a message goes to the status region and Changed is raised.
 */
using Raldalio.Core.Time;
using EvtaRel.UI.Profile.Assessment;
using EvtaRel.UI.Profile.Edit;
using EvtaRel.UI.Services.Drafts;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Linq;
using System.Text.Json;
using static Raldalio.Core.Time.NzClock;

namespace EvtaRel.UI.Settings;

/// <summary>
/// The drafts the user has begun on this computer, and the way to throw a
/// group of them away without leaving the page.
/// </summary>
/// <remarks>
/// <para>
/// Discarding a draft is a two-step ask. The wording of each line, of the
/// question and of what is said afterwards lives in
/// <c>ThisComputerDraftsWording</c>.
/// </para>
/// <para>
/// Where a draft can be given back to its form, Open goes to the page it
/// belongs to. Where it cannot, Open is omitted and the line says why
/// instead.
/// </para>
/// </remarks>
public class ThisComputerDrafts : ComponentBase
{
    /// <summary>
    /// Value held in _asking while the discard-all question is open. It is compared with the same
    /// == as row keys.
    /// </summary>
    private const string AllKey = "*all";
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IDraftStore Drafts { get; set; } = null!;

    /// <summary>Raised after a discard, so the parent can say so once in its own region.</summary>
    [Parameter] public EventCallback Changed { get; set; }

    /// <remarks>
    /// One of these per stored draft. <c>Key</c> is the composite key of the
    /// draft's scope, or its name when it has no scope.
    /// </remarks>
    private List<Row> _rows = new();
    /// <summary>
    /// Discard button of each row, keyed by row key with ordinal comparison and filled by reference
    /// capture during rendering. Only rows with a scope get an entry. Used to send focus back after
    /// a question closes or a discard.
    /// </summary>
    private readonly Dictionary<string, ElementReference> _discardRefs
        = new(StringComparer.Ordinal);
    /// <summary>
    /// Moment taken once in each Read, so every line's wording in one render is worked out against
    /// the same time. It is not refreshed on later renders.
    /// </summary>
    private DateTime _now;

    /// <summary>The draft whose discard is being asked, or the all key.</summary>
    private string? _asking;

    /// <summary>
    /// Text of the status region. Cleared when a question opens, so an old message does not linger,
    /// and set after each discard.
    /// </summary>
    private string? _said;
    /// <summary>
    /// Route null means the row gets no Open button.
    /// </summary>
    private sealed record Row(string Key, DraftEntry Draft, string? Route);
    private ElementReference _cancelRef;
    private ElementReference _allRef;
    private ElementReference _noneRef;
    /// <summary>
    /// A lookup rather than a reference, because the element to focus may only exist, or only have
    /// its reference captured, in the render that follows a state change.
    /// </summary>
    private Func<ElementReference>? _focusNext;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "h3");
        builder.AddAttribute(1, "class", "set-grouplabel");
        builder.AddContent(2, "On this computer");
        builder.CloseElement();

        // The empty note has tabindex -1 so focus can be moved to it in code once the last draft
        // is gone.
        if (_rows.Count is 0)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "set-note");
            builder.AddAttribute(5, "tabindex", "-1");
            builder.AddElementReferenceCapture(6, r => _noneRef = r);
            builder.AddContent(7, "Nothing is part-written. A draft appears here while you are filling in a form and goes when it saves.");
            builder.CloseElement();
        }
        else
        {
            for (var i = 0; i < _rows.Count; i++)
            {
                var row = _rows[i];
                // Copy of the loop index, so the Discard lambda keeps this row's position and not
                // the final value of i.
                var at = i;
                // Id built from the row's position. The confirm's Keep button points at it through
                // aria-describedby, so the question is read with the button.
                var lineId = $"tcd-line-{i}";
                var askingThis = _asking == row.Key;

                builder.OpenElement(8, "div");
                builder.AddAttribute(9, "class", "set-row");
                builder.AddAttribute(10, "role", "group");
                builder.AddAttribute(11, "aria-label", row.Draft.What);
                // Keys elements by draft rather than by position, so the differ keeps each row's
                // elements across re-reads. Blazor throws when siblings share a key, so row keys
                // must be unique.
                builder.SetKey(row.Key);

                builder.OpenElement(12, "span");
                builder.AddAttribute(13, "class", "set-row-t");
                builder.OpenElement(14, "span");
                builder.AddAttribute(15, "class", "set-row-n");
                builder.AddContent(16, row.Draft.What);
                builder.CloseElement();
                builder.AddMarkupContent(17, " ");
                builder.OpenElement(18, "span");
                builder.AddAttribute(19, "class", "set-row-k");
                builder.AddAttribute(20, "id", lineId);
                // While this row's question is open, the line text becomes the question itself.
                builder.AddContent(21, askingThis
                    ? ThisComputerDraftsWording.ConfirmDiscard(row.Draft)
                    : LineOf(row));
                builder.CloseElement();
                builder.CloseElement();

                if (askingThis)
                {
                    builder.OpenElement(22, "span");
                    builder.AddAttribute(23, "class", "set-row-acts");
                    // Placed on the span holding both buttons, so Escape pressed on either one
                    // closes the question.
                    builder.AddAttribute(24, "onkeydown",
                        EventCallback.Factory.Create<KeyboardEventArgs>(this, OnAskKey));

                    builder.OpenElement(25, "button");
                    builder.AddAttribute(26, "type", "button");
                    builder.AddAttribute(27, "class", "pctl");
                    builder.AddAttribute(28, "aria-describedby", lineId);
                    builder.AddAttribute(29, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsk));
                    builder.AddElementReferenceCapture(30, r => _cancelRef = r);
                    builder.AddContent(31, "Keep it");
                    builder.CloseElement();
                    builder.AddMarkupContent(32, " ");

                    builder.OpenElement(33, "button");
                    builder.AddAttribute(34, "type", "button");
                    builder.AddAttribute(35, "class", "pctl ds-confirm-go");
                    builder.AddAttribute(36, "data-tone", "error");
                    builder.AddAttribute(37, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => DiscardAsync(row, at)));
                    builder.AddContent(38, "Discard");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(39, "span");
                    builder.AddAttribute(40, "class", "set-row-acts");

                    if (row.Route is { } route)
                    {
                        builder.OpenElement(41, "button");
                        builder.AddAttribute(42, "type", "button");
                        builder.AddAttribute(43, "class", "pctl");
                        builder.AddAttribute(44, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Open(route)));
                        builder.AddContent(45, "Open");
                        builder.CloseElement();
                    }

                    // Only drafts with a scope get a single Discard. Rows without one still count
                    // toward the discard-all line.
                    if (row.Draft.Scope is not null)
                    {
                        builder.OpenElement(46, "button");
                        builder.AddAttribute(47, "type", "button");
                        builder.AddAttribute(48, "class", "pctl pctl-danger");
                        builder.AddAttribute(49, "onclick",
                            EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(row.Key)));
                        builder.AddElementReferenceCapture(50, r => _discardRefs[row.Key] = r);
                        builder.AddContent(51, "Discard");
                        builder.CloseElement();
                    }

                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // The discard-all row appears only when there are two or more rows.
            if (_rows.Count > 1)
            {
                var askingAll = _asking == AllKey;

                builder.OpenElement(52, "div");
                builder.AddAttribute(53, "class", "set-row");
                builder.AddAttribute(54, "data-t", "risk");
                builder.AddAttribute(55, "role", "group");
                builder.AddAttribute(56, "aria-label", "Discard all drafts");

                builder.OpenElement(57, "span");
                builder.AddAttribute(58, "class", "set-row-t");
                builder.OpenElement(59, "span");
                builder.AddAttribute(60, "class", "set-row-n");
                builder.AddContent(61, "Discard all drafts");
                builder.CloseElement();
                builder.AddMarkupContent(62, " ");
                builder.OpenElement(63, "span");
                builder.AddAttribute(64, "class", "set-row-k");
                builder.AddAttribute(65, "id", "tcd-all");
                builder.AddContent(66, askingAll
                    ? ThisComputerDraftsWording.ConfirmDiscardAll(_rows.Select(r => r.Draft).ToList())
                    : ThisComputerDraftsWording.DiscardAllLine(_rows.Count));
                builder.CloseElement();
                builder.CloseElement();

                if (askingAll)
                {
                    builder.OpenElement(67, "span");
                    builder.AddAttribute(68, "class", "set-row-acts");
                    builder.AddAttribute(69, "onkeydown",
                        EventCallback.Factory.Create<KeyboardEventArgs>(this, OnAskKey));

                    builder.OpenElement(70, "button");
                    builder.AddAttribute(71, "type", "button");
                    builder.AddAttribute(72, "class", "pctl");
                    builder.AddAttribute(73, "aria-describedby", "tcd-all");
                    builder.AddAttribute(74, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, CancelAsk));
                    builder.AddElementReferenceCapture(75, r => _cancelRef = r);
                    builder.AddContent(76, "Keep them");
                    builder.CloseElement();
                    builder.AddMarkupContent(77, " ");

                    builder.OpenElement(78, "button");
                    builder.AddAttribute(79, "type", "button");
                    builder.AddAttribute(80, "class", "pctl ds-confirm-go");
                    builder.AddAttribute(81, "data-tone", "error");
                    builder.AddAttribute(82, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, DiscardAllAsync));
                    builder.AddContent(83, "Discard all");
                    builder.CloseElement();

                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(84, "button");
                    builder.AddAttribute(85, "type", "button");
                    builder.AddAttribute(86, "class", "pctl pctl-danger");
                    builder.AddAttribute(87, "onclick",
                        EventCallback.Factory.Create<MouseEventArgs>(this, () => Ask(AllKey)));
                    builder.AddElementReferenceCapture(88, r => _allRef = r);
                    builder.AddContent(89, "Discard all");
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            builder.OpenElement(90, "p");
            builder.AddAttribute(91, "class", "set-note");
            builder.AddContent(92, "Drafts are kept on this computer only, and each one clears itself the moment its record saves. Open takes you back to the form, and what you typed fills back in.");
            builder.CloseElement();
        }

        // Rendered in every state, so the live region already exists when _said changes and the
        // new text is announced.
        builder.OpenElement(93, "p");
        builder.AddAttribute(94, "class", "ds-sr");
        builder.AddAttribute(95, "role", "status");
        builder.AddContent(96, _said);
        builder.CloseElement();
    }

    /// <summary>
    /// Rows are read once here and then only after a discard, so drafts saved elsewhere in the
    /// meantime are not picked up.
    /// </summary>
    protected override void OnInitialized() => Read();

    private void Read()
    {
        _now = NzClock.Now;
        _discardRefs.Clear();
        // Key is the scope's composite key, or the draft's What when there is no scope.
        _rows = [.. Drafts.Current.Select(d =>
            new Row(d.Scope?.CompositeKey ?? d.What, d, RouteOf(d)))];
    }

    /// <summary>
    /// The profile page a draft belongs to, or null when there is nothing to
    /// open. A profile section whose stored draft cannot be given back has no
    /// route, and an assessment whose client cannot be read still gets one.
    /// </summary>
    private string? RouteOf(DraftEntry draft)
    {
        // No scope means nothing to open.
        if (draft.Scope is not { } scope) return null;
        // Profile sections open only when GivesBack confirms the stored payload can fill the form
        // back in.
        if (scope.ProfileSection is not null && !GivesBack(scope)) return null;
        // The client is looked up only for assessments. A null client still yields whatever route
        // DraftPlaces gives.
        return DraftPlaces.RouteFor(scope,
            scope.AssessmentId is null ? null : AssessmentClient(scope));
    }

    /// <summary>
    /// The prose form of one row, saying why there is no way back where one
    /// is known not to be there.
    /// </summary>
    private string LineOf(Row row) => row.Route is null && row.Draft.Scope is not null
        ? ThisComputerDraftsWording.LineWithoutOpen(row.Draft, _now)
        : ThisComputerDraftsWording.Line(row.Draft, _now);

    /// <summary>Whether a section's stored draft can still be given back to its form.</summary>
    private bool GivesBack(DraftScope scope)
    {
        try
        {
            // Loaded as a JsonElement so its shape can be checked without binding it to a section
            // type. It must be a JSON object before ProfileSectionDraft inspects it.
            var json = Drafts.Load<JsonElement>(scope);
            return json.ValueKind == JsonValueKind.Object
                   && ProfileSectionDraft.GivesBack(json);
        }
        catch (Exception)
        {
            // Any failure to load or read counts as not given back, so the row shows without Open
            // and says why.
            return false;
        }
    }

    /// <summary>
    /// The client a kept assessment belongs to, read from the copy the device
    /// holds rather than looked up. Null when the copy cannot be read or
    /// carries no assessment.
    /// </summary>
    private int? AssessmentClient(DraftScope scope)
    {
        try
        {
            var copy = Drafts.Load<AssessmentLocalCopy>(scope);
            // Null when the copy or its assessment is missing. Load failures are turned into null
            // below.
            return copy?.Assessment?.ClientId;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private void Open(string route) => Nav.NavigateTo(route);

    private void Ask(string key)
    {
        // Setting the key is all it takes to open the question. Only one question is open at a
        // time, so asking another row closes the previous one.
        _asking = key;
        _said = null;
        // The Keep button exists only after the next render, so focus is deferred to it.
        _focusNext = () => _cancelRef;
    }

    private void CancelAsk()
    {
        var was = _asking;
        // If the row's Discard reference is not found, focus is left where it is.
        _asking = null;
        // Focus goes back to the control that opened the question.
        if (was is AllKey) _focusNext = () => _allRef;
        else if (was is not null && _discardRefs.ContainsKey(was))
            _focusNext = () => _discardRefs[was];
    }

    private void OnAskKey(KeyboardEventArgs e)
    {
        // Escape does nothing when no question is open.
        if (e.Key is "Escape" && _asking is not null) CancelAsk();
    }

    private async Task DiscardAsync(Row row, int at)
    {
        // Rows without a scope have no Discard button, so the scope check only guards the clear.
        if (row.Draft.Scope is { } scope) Drafts.Clear(scope);
        _asking = null;
        // Re-reading also clears _discardRefs. That is why the focus target below is looked up by
        // key later, once the next render has recaptured the references.
        Read();
        _said = ThisComputerDraftsWording.Discarded(row.Draft.What);
        if (_rows.Count is 0) _focusNext = () => _noneRef;
        else
        {
            // Focus goes to the row now in the discarded one's place, or to the last row. Example:
            // discarding index 3 of 4 rows leaves 3 rows, and Math.Min(3, 2) = 2 picks the new
            // last row. Discarding index 1 picks the row that was at index 2.
            var next = _rows[Math.Min(at, _rows.Count - 1)].Key;
            // Falls back to the empty note's reference when the chosen row has no Discard button.
            _focusNext = () => _discardRefs.TryGetValue(next, out var r) ? r : _noneRef;
        }
        // Raised after the rows and message are updated, so the parent reacts to the new state.
        await Changed.InvokeAsync();
    }

    private async Task DiscardAllAsync()
    {
        // The predicate accepts every entry. The count it returns feeds the message and can differ
        // from the rows that were shown.
        var removed = Drafts.ClearWhere(_ => true);
        _asking = null;
        Read();
        _said = ThisComputerDraftsWording.DiscardedAll(removed);
        if (_rows.Count is 0) _focusNext = () => _noneRef;
        else
        {
            // Focus goes to the first row left, if any survived the clear.
            var first = _rows[0].Key;
            _focusNext = () => _discardRefs.TryGetValue(first, out var r) ? r : _noneRef;
        }
        await Changed.InvokeAsync();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only when an action has set a target. Otherwise renders leave focus alone.
        if (_focusNext is not { } f) return;
        // Cleared before awaiting, so a render during the await does not move focus a second time.
        _focusNext = null;
        // Focus failures, such as an element that is gone or a reference never captured, are
        // ignored.
        try { await f().FocusAsync(); }
        catch (Exception) { }
    }
}
