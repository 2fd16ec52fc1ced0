/*
 * Renders the "What" card of a booking drawer: the chosen shift type or a button to choose one, a
 * searchable list of the kinds on offer, and the notes fields, all editing the shared Booking
 * object in place. Toggle, TypeToOpen, ListKey and PickAsync only change the _open, _focusBack and
 * _query fields, and the render that follows draws or drops the list. OnAfterRenderAsync then
 * compares _open with _wasOpen to run the script work once per change. On open it imports the
 * module, attaches a walker to the list and focuses its search box; on close it releases the
 * walker, and it returns focus to the toggle when _focusBack is set. Picking a different kind
 * writes Booking.KindId and awaits OnChanged, and DisposeAsync releases the walker and the module.
 */
#nullable enable
#pragma warning disable 1591

namespace EvtaRel.UI.Appointments.Drawer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using global::Microsoft.AspNetCore.Components;
    using global::Microsoft.AspNetCore.Components.Rendering;
    using global::Microsoft.AspNetCore.Components.Web;
    using global::Microsoft.JSInterop;
    using global::Raldalio.Application.DTOs.AppointmentCentre;

    /// <summary>
    /// Keeps no booking data of its own: what it shows comes from Booking, Kinds and the other
    /// parameters, plus the private open, focus and query fields.
    /// </summary>
    public class BookWhat : ComponentBase, IAsyncDisposable
    {
        protected override void BuildRenderTree(RenderTreeBuilder __builder)
        {
            __builder.OpenElement(0, "section");
            __builder.AddAttribute(1, "class", "abk-cd");
            __builder.AddAttribute(2, "data-tour", "roster-book-what");
            __builder.AddAttribute(3, "aria-labelledby", "abk-what");
            __builder.AddMarkupContent(4, "<div class=\"abk-cdh\"><h3 class=\"abk-cdt\" id=\"abk-what\">What</h3></div>\r\n    ");
            __builder.OpenElement(5, "div");
            __builder.AddAttribute(6, "class", "abk-cdb");
            __builder.OpenElement(7, "div");
            __builder.AddAttribute(8, "class", "abk-fr");
            __builder.AddMarkupContent(9, "<span class=\"abk-k\">Shift type</span>\r\n            ");
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "abk-wcs");
            // Looked up from Booking.KindId on every render; it is null when KindId matches no
            // entry in Kinds, and then the chooser button is drawn instead of the chosen type.
            ApptKindDto? current = Kind;
            if (current != null)
            {
                __builder.OpenElement(12, "div");
                __builder.AddAttribute(13, "class", "abk-wc");
                __builder.AddAttribute(14, "data-k", "t");
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "abk-av abk-sw");
                __builder.AddAttribute(17, "data-kc", current.Colour);
                __builder.AddAttribute(18, "aria-hidden", "true");
                __builder.CloseElement();
                __builder.AddMarkupContent(19, "\r\n                        ");
                __builder.OpenElement(20, "span");
                __builder.AddAttribute(21, "class", "abk-wcn");
                __builder.OpenElement(22, "b");
                __builder.AddContent(23, current.Name);
                __builder.CloseElement();
                __builder.OpenElement(24, "span");
                __builder.AddAttribute(25, "class", "abk-k");
                __builder.AddContent(26, Sub(current));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(27, "\r\n                        <span></span>");
                // Inside this branch the Change button is the only control wired to Toggle and
                // TypeToOpen, so when TypeChanges is false nothing here can open the list.
                if (Raldalio.Client.Appointments.DrawerSupervision.TypeChanges(current))
                {
                    __builder.OpenElement(28, "button");
                    __builder.AddAttribute(29, "type", "button");
                    __builder.AddAttribute(30, "class", "abk-btn");
                    __builder.AddAttribute(31, "aria-label", "Change the shift type");
                    __builder.AddAttribute(32, "aria-expanded", _open ? "true" : "false");
                    __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
                    __builder.AddAttribute(34, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, TypeToOpen));
                    // Both branches capture into _toggle, and only one of them renders at a time,
                    // so _toggle always names whichever control opens the list; OnAfterRenderAsync
                    // focuses it after a pick or Escape.
                    __builder.AddElementReferenceCapture(35, __value => _toggle = __value);
                    __builder.AddContent(36, "Change");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                // The status note is only drawn when a kind is chosen; an empty or null Note draws
                // nothing.
                string? note = Note;
                if (!string.IsNullOrEmpty(note))
                {
                    __builder.OpenElement(37, "span");
                    __builder.AddAttribute(38, "class", "abk-k");
                    __builder.AddAttribute(39, "role", "status");
                    __builder.AddContent(40, note);
                    __builder.CloseElement();
                }
            }
            else
            {
                __builder.OpenElement(41, "button");
                __builder.AddAttribute(42, "type", "button");
                __builder.AddAttribute(43, "class", "abk-pkc");
                __builder.AddAttribute(44, "data-on", _open ? "true" : "false");
                __builder.AddAttribute(45, "aria-expanded", _open ? "true" : "false");
                __builder.AddAttribute(46, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Toggle));
                __builder.AddAttribute(47, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, TypeToOpen));
                __builder.AddElementReferenceCapture(48, __value => _toggle = __value);
                __builder.AddMarkupContent(49, "<span class=\"abk-pki\" aria-hidden=\"true\">+</span>\r\n                        ");
                __builder.OpenElement(50, "span");
                __builder.AddAttribute(51, "class", "abk-pkt");
                __builder.AddMarkupContent(52, "<b>Choose a shift type</b>");
                __builder.OpenElement(53, "span");
                __builder.AddAttribute(54, "class", "abk-k");
                // The hint under the chooser changes with StaffOnly, which is also passed to
                // DrawerKinds.Offered when the list is built.
                __builder.AddContent(55, StaffOnly ? "Staff-only types" : "Sets billing, check-in and km");
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(56, "\r\n                        ");
                __builder.AddMarkupContent(57, "<span class=\"abk-sgbc\" aria-hidden=\"true\">▾</span>");
                __builder.CloseElement();
            }
            if (_open)
            {
                // Options filters afresh each time it is read, so it is read once here and the
                // same list feeds both the rows and the empty check below.
                IReadOnlyList<ApptKindDto> shown = Options;
                __builder.OpenElement(58, "div");
                __builder.AddAttribute(59, "class", "abk-pkl");
                __builder.AddAttribute(60, "data-field", "Shift type");
                // ListKey sits on the container so Escape from the search box or from any option
                // closes the list; stopping propagation keeps these key presses from reaching
                // handlers on enclosing elements.
                __builder.AddAttribute(61, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, ListKey));
                __builder.AddEventStopPropagationAttribute(62, "onkeydown", true);
                // _list is the element handed to walkList and focusFirst in OnAfterRenderAsync.
                __builder.AddElementReferenceCapture(63, __value => _list = __value);
                __builder.OpenElement(64, "input");
                __builder.AddAttribute(65, "class", "abk-in");
                __builder.AddAttribute(66, "type", "search");
                __builder.AddAttribute(67, "data-walk-lead");
                __builder.AddAttribute(68, "placeholder", "Search shift types");
                __builder.AddAttribute(69, "aria-label", "Search shift types");
                __builder.AddAttribute(70, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, SearchKeyAsync));
                __builder.AddAttribute(71, "value", BindConverter.FormatValue(_query));
                // _query is updated on every input event, and each update re-renders the list with
                // a refiltered Options.
                __builder.AddAttribute(72, "oninput", EventCallback.Factory.CreateBinder(this, __value => _query = __value, _query));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                foreach (ApptKindDto ko in shown)
                {
                    // The click handler below captures this row's id, so each button picks its own
                    // kind.
                    int id = ko.Id;
                    // Marks the row for the kind already on the booking, exposed both as data-on
                    // and as aria-pressed.
                    bool on = id == Booking.KindId;
                    __builder.OpenElement(73, "button");
                    __builder.AddAttribute(74, "type", "button");
                    __builder.AddAttribute(75, "class", "abk-pko");
                    __builder.AddAttribute(76, "data-on", on ? "1" : "0");
                    __builder.AddAttribute(77, "aria-pressed", on ? "true" : "false");
                    __builder.AddAttribute(78, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickAsync(id)));
                    __builder.OpenElement(79, "span");
                    __builder.AddAttribute(80, "class", "abk-av abk-sw");
                    __builder.AddAttribute(81, "data-kc", ko.Colour);
                    __builder.AddAttribute(82, "aria-hidden", "true");
                    __builder.CloseElement();
                    __builder.AddMarkupContent(83, "\r\n                                ");
                    __builder.OpenElement(84, "span");
                    __builder.AddAttribute(85, "class", "abk-pkt");
                    __builder.OpenElement(86, "b");
                    __builder.AddContent(87, ko.Name);
                    __builder.CloseElement();
                    __builder.OpenElement(88, "span");
                    __builder.AddAttribute(89, "class", "abk-k");
                    // Built like Sub but without the category word; for example a paid, claimed
                    // kind with check-in required and tags x and y reads "Paid · claimed ·
                    // check-in · x, y".
                    __builder.AddContent(90, (ko.Paid ? "Paid" : "Not paid") + (ko.Billable ? " · claimed" : " · not claimed")
                        + (ko.CheckIn == Raldalio.Core.Roster.WorkCheckIn.Required ? " · check-in" : "") + TagWords(ko));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // With no matching kinds the list holds only the search box and this status line,
                // and Enter in the search box does nothing.
                if (shown.Count == 0)
                {
                    __builder.AddMarkupContent(91, "<span class=\"abk-k abk-none\" role=\"status\" data-search-empty>Nothing matches</span>");
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(92, "\r\n        ");
            __builder.OpenElement(93, "div");
            __builder.AddAttribute(94, "class", "abk-fr");
            __builder.AddMarkupContent(95, "<label class=\"abk-k\" for=\"abk-notes\">Notes for the staff member</label>\r\n            ");
            __builder.OpenElement(96, "textarea");
            __builder.AddAttribute(97, "id", "abk-notes");
            __builder.AddAttribute(98, "class", "abk-in");
            __builder.AddAttribute(99, "rows", "3");
            // The 2000 limit is applied only by the textarea in the browser; nothing in this
            // component checks the length.
            __builder.AddAttribute(100, "maxlength", "2000");
            __builder.AddAttribute(101, "placeholder", "What to do in this time. Optional.");
            __builder.AddAttribute(102, "value", BindConverter.FormatValue(Booking.Notes));
            // Notes are written straight into Booking.Notes on each input; unlike a kind change,
            // this does not invoke OnChanged.
            __builder.AddAttribute(103, "oninput", EventCallback.Factory.CreateBinder(this, __value => Booking.Notes = __value, Booking.Notes));
            __builder.SetUpdatesAttributeName("value");
            __builder.CloseElement();
            __builder.AddMarkupContent(104, "\r\n            ");
            __builder.OpenComponent<global::EvtaRel.UI.Components.DsGrammar>(105);
            __builder.AddComponentParameter(106, "Value", Booking.Notes);
            __builder.AddComponentParameter(107, "Label", "Notes for the staff member");
            __builder.CloseComponent();
            __builder.CloseElement();
            // Management notes are drawn only when the parent sets InternalNotes, and they bind to
            // Booking.InternalNotes the same way as the staff notes.
            if (InternalNotes)
            {
                __builder.OpenElement(108, "div");
                __builder.AddAttribute(109, "class", "abk-fr");
                __builder.AddMarkupContent(110, "<label class=\"abk-k\" for=\"abk-management\">Management notes</label>\r\n                ");
                __builder.OpenElement(111, "textarea");
                __builder.AddAttribute(112, "id", "abk-management");
                __builder.AddAttribute(113, "class", "abk-in");
                __builder.AddAttribute(114, "rows", "3");
                __builder.AddAttribute(115, "placeholder", "For management only. The staff member does not see these. Optional.");
                __builder.AddAttribute(116, "aria-describedby", "abk-management-k");
                __builder.AddAttribute(117, "value", BindConverter.FormatValue(Booking.InternalNotes));
                __builder.AddAttribute(118, "oninput", EventCallback.Factory.CreateBinder(this, __value => Booking.InternalNotes = __value, Booking.InternalNotes));
                __builder.SetUpdatesAttributeName("value");
                __builder.CloseElement();
                __builder.AddMarkupContent(119, "\r\n                ");
                __builder.AddMarkupContent(120, "<span class=\"abk-k\" id=\"abk-management-k\">Kept on this shift only, not on its repeats.</span>\r\n                ");
                __builder.OpenComponent<global::EvtaRel.UI.Components.DsGrammar>(121);
                __builder.AddComponentParameter(122, "Value", Booking.InternalNotes);
                __builder.AddComponentParameter(123, "Label", "Management notes");
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

    /// <summary>
    /// _open drives whether the list is drawn; _wasOpen is the open state OnAfterRenderAsync last
    /// acted on; _focusBack asks the next render pass to move focus back to the toggle.
    /// </summary>
    private bool _open, _wasOpen, _focusBack;
    private ElementReference _toggle, _list;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    /// <summary>
    /// Imported on first open, then reused across opens and disposed only in DisposeAsync; _walk,
    /// by contrast, is created on each open and released on each close.
    /// </summary>
    private IJSObjectReference? _js;
    private IJSObjectReference? _walk;
    /// <summary>
    /// Cleared by Toggle, seeded by TypeToOpen, and read by Options to filter the list.
    /// </summary>
    private string _query = "";

    /// <summary>The booking being edited. <b>Required</b>: changed in place.</summary>
    [Parameter, EditorRequired] public ApptBookRequest Booking { get; set; } = null!;

    /// <summary>Called when the kind is changed. <b>Async, and awaited.</b></summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// Passed to DrawerKinds.Offered with Kinds and Booking, and switches the chooser hint to the
    /// staff-only wording.
    /// </summary>
    [Parameter] public bool StaffOnly { get; set; }

    /// <summary>A status line shown under the chosen type.</summary>
    [Parameter] public string? Note { get; set; }

    /// <summary>Whether management notes are offered.</summary>
    [Parameter] public bool InternalNotes { get; set; }

    /// <summary>The kinds to choose from. <b>Required</b>.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<ApptKindDto> Kinds { get; set; } = Array.Empty<ApptKindDto>();

    /// <summary>
    /// First kind whose Id equals Booking.KindId; if Kinds holds duplicate ids, the earliest one
    /// wins.
    /// </summary>
    private ApptKindDto? Kind => Kinds.FirstOrDefault(k => k.Id == Booking.KindId);

    /// <summary>The kinds the list shows, filtered by what is typed.</summary>
    private IReadOnlyList<ApptKindDto> Options => Raldalio.Client.Appointments.DrawerKinds.Offered(Kinds, Booking, StaffOnly)
        .Where(k => Raldalio.Client.Appointments.DrawerSearch.Matches(_query, k.Name, k.Paid ? "paid" : "not paid", k.Billable ? "claimed" : "not claimed",
                k.Category == Raldalio.Core.Roster.WorkCategory.Overnight ? "overnight" : null, CategoryWord(k.Category))).ToList();

    /// <summary>
    /// Supervision kinds get fixed wording; others read as category, pay, claim, check-in and tags,
    /// so a Meeting kind that is not paid, is claimed, needs no check-in and has no tags reads
    /// "Meeting · not paid · claimed".
    /// </summary>
    private static string Sub(ApptKindDto k) => Raldalio.Client.Appointments.DrawerSupervision.Is(k)
        ? SupervisionWords
        : CategoryWord(k.Category) + (k.Paid ? " · paid" : " · not paid") + (k.Billable ? " · claimed" : " · not claimed")
          + (k.CheckIn == Raldalio.Core.Roster.WorkCheckIn.Required ? " · check-in" : "") + TagWords(k);

    /// <summary>
    /// Shown in place of the usual description for kinds that DrawerSupervision.Is accepts.
    /// </summary>
    private const string SupervisionWords =
        "A staff member and their supervisor · opens the supervision page";

    /// <summary>The kind's tags, appended to its description.</summary>
    private static string TagWords(ApptKindDto k) => k.Tags.Count == 0 ? "" : " · " + string.Join(", ", k.Tags);

    /// <summary>
    /// The query is cleared on both opening and closing, so the list always reopens unfiltered.
    /// </summary>
    private void Toggle()
    {
        _open = !_open;
        _query = "";
    }

    /// <summary>What to call this work, by its category. Shown on the screen and
    /// matched by the search.</summary>
    private static string CategoryWord(Raldalio.Core.Roster.WorkCategory c) => c switch
    {
        Raldalio.Core.Roster.WorkCategory.Supervision => "Supervision",
        Raldalio.Core.Roster.WorkCategory.Meeting => "Meeting",
        Raldalio.Core.Roster.WorkCategory.Overnight => "Sleepover",
        Raldalio.Core.Roster.WorkCategory.Coordination => "Coordination",
        Raldalio.Core.Roster.WorkCategory.Review => "Review",
        Raldalio.Core.Roster.WorkCategory.StaffTime => "Staff time",
        _ => "Support",
    };

    /// <summary>
    /// OpensWith returns null for keys that should be ignored. Otherwise, typing "m" on the closed
    /// toggle opens the list with query "m", and once the list is open further keys on the toggle
    /// append to the query; focus then moves to the search box on the open transition.
    /// </summary>
    private void TypeToOpen(KeyboardEventArgs e)
    {
        string? c = Raldalio.Client.Appointments.DrawerSearch.OpensWith(e.Key, e.CtrlKey, e.AltKey, e.MetaKey);
        if (c is null) return;
        _query = _open ? _query + c : c;
        _open = true;
    }

    /// <summary>
    /// Enter picks the first kind that passes the current filter; other keys, or an empty result,
    /// do nothing.
    /// </summary>
    private Task SearchKeyAsync(KeyboardEventArgs e)
    {
        if (e.Key != "Enter") return Task.CompletedTask;
        ApptKindDto? first = Options.FirstOrDefault();
        return first is null ? Task.CompletedTask : PickAsync(first.Id);
    }

    /// <summary>Escape on the open list closes only the list and gives focus back to
    /// the toggle.</summary>
    private void ListKey(KeyboardEventArgs e)
    {
        // Escape sets only these two fields, and OnAfterRenderAsync releases the walker and
        // refocuses the toggle after the next render.
        if (e.Key != "Escape") return;
        _open = false;
        _focusBack = true;
    }

    /// <summary>
    /// Closes the list and asks for focus back even when the same kind is picked again, so
    /// re-picking just closes it; OnChanged runs only on a real change, after KindId is set, so its
    /// handler sees the new value.
    /// </summary>
    private async Task PickAsync(int id)
    {
        _open = false;
        _focusBack = true;
        if (Booking.KindId == id) return;
        Booking.KindId = id;
        await OnChanged.InvokeAsync();
    }

    /// <summary>
    /// Element references and script calls are only usable after rendering, so all focus and module
    /// work happens here, driven by the flags the event handlers set.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Script errors, a lost circuit and InvalidOperationException are swallowed, so failed
        // focus or list wiring never fails the render.
        try
        {
            // Runs before the open check because a pick both closes the list and asks for focus,
            // and both must happen in the same pass.
            if (_focusBack) { _focusBack = false; await _toggle.FocusAsync(); }

            // Only open or close transitions do module work; renders caused by typing in the
            // search box leave _open unchanged and stop here.
            if (_open == _wasOpen) return;
            // Recorded before the awaits, so if a script call throws, the next pass still treats
            // this transition as handled and does not retry it.
            _wasOpen = _open;

            if (_open)
            {
                _js ??= await Js.InvokeAsync<IJSObjectReference>("import",
                    "./_content/EvtaRel.UI/roster-drawer.js");
                // Each open gets a new walker over the list's option buttons; the previous one was
                // released when the list last closed.
                _walk = await _js.InvokeAsync<IJSObjectReference>("walkList", _list, ".abk-pko");
                await _js.InvokeVoidAsync("focusFirst", _list, "input");
            }
            else
                await ReleaseWalkAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
        catch (InvalidOperationException) { }
    }

    /// <summary>
    /// _walk is cleared before any await, so a close followed by DisposeAsync releases the same
    /// walker at most once.
    /// </summary>
    private async Task ReleaseWalkAsync()
    {
        IJSObjectReference? walk = _walk;
        _walk = null;
        if (walk is null) return;
        try
        {
            // The module's dispose runs first, while the reference is still valid, and the
            // .NET-side reference is released after it.
            await walk.InvokeVoidAsync("dispose");
            await walk.DisposeAsync();
        }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }

    /// <summary>
    /// Releases the walker first, then the imported module, swallowing script and disconnection
    /// errors because the circuit may already be gone.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        await ReleaseWalkAsync();
        try { if (_js is not null) await _js.DisposeAsync(); }
        catch (JSException) { }
        catch (JSDisconnectedException) { }
    }
    }
}
#pragma warning restore 1591
