/*
 * Collects a staff member's actual arrival and departure times for a shift, how they are known,
 * and an optional note, then sends them as one recording through AttendanceFlow. OnInitialized
 * registers the form with the editor registry, which counts any non-blank time or note as unsaved
 * work. SaveAsync composes the recording and sends it. It then takes one of three paths: it shows
 * the server's problems beside the matching fields, shows an alert when the request did not get
 * through, or ends tracking, refetches the shift, hands it to the parent and goes back. Dispose
 * releases the tracking handle if the form closes any other way.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using static Raldalio.Client.Appointments.AttendanceFlow;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// Records when the staff member actually arrived and left a shift, how that is known,
/// and an optional note for the reviewer.
public class VisitTimesForm : ComponentBase, System.IDisposable
{
    [Inject] private EvtaRel.UI.Services.Editors.EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// A short random id, so each form's heading and basis label get their own aria-labelledby
    /// targets even when several forms are on the page.
    /// </summary>
    private readonly string _headId = "avd-tm-" + System.Guid.NewGuid().ToString("N")[..8];
    /// <summary>
    /// Made once per form instance, so every save attempt from this form passes the same value to
    /// Compose.
    /// </summary>
    private readonly string _eventId = System.Guid.NewGuid().ToString("D");

    private ElementReference _first;
    private string? _in, _out, _note, _failure;
    private AttendanceBasis? _basis;
    /// <summary>
    /// Holds the server's messages keyed by field: "times", "in", "out" or "basis". SaveAsync
    /// replaces the whole dictionary rather than changing it in place.
    /// </summary>
    private IReadOnlyDictionary<string, string> _problems = new Dictionary<string, string>();
    private bool _busy;
    /// <summary>
    /// The handle returned by Editors.Track. It is disposed on a successful save and again in
    /// Dispose.
    /// </summary>
    private System.IDisposable? _tracked;

    // The choices in the order the attendance flow offers them.
    private static readonly IReadOnlyList<(AttendanceBasis? Value, string Words)> BasisChoices =
        AttendanceFlow.EntryBases.Select(b => ((AttendanceBasis?)b, DetailWords.Basis(b))).ToList();

    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [CascadingParameter] public EvtaRel.UI.Services.WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Yields null rather than "false", so Blazor leaves aria-disabled off entirely when the form
    /// is idle.
    /// </summary>
    private string? Busy => _busy ? "true" : null;

    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        b.OpenElement(0, "section");
        b.AddAttribute(1, "class", "avd-sec avd-form");
        b.AddAttribute(2, "aria-labelledby", _headId);
        // Keydown is caught on the whole section and stopped from propagating, so an Escape
        // pressed inside the form reaches only KeyAsync and no outer handler.
        b.AddAttribute(3, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        b.AddEventStopPropagationAttribute(4, "onkeydown", true);

        b.OpenElement(5, "h3"); b.AddAttribute(6, "class", "avd-sh"); b.AddAttribute(7, "id", _headId);
        b.AddContent(8, "Record times for "); b.AddContent(9, Detail.Card.WorkerName ?? "the staff member");
        b.CloseElement();
        b.AddMarkupContent(10, " ");

        b.OpenElement(11, "div"); b.AddAttribute(12, "class", "avd-fm");
        b.OpenElement(13, "span"); b.AddAttribute(14, "class", "avd-k");
        b.AddContent(15, "Rostered ");
        b.AddContent(16, RosterView.Span(Detail.Card.Start, Detail.Card.End));
        b.AddContent(17, ". Enter when they arrived, when they left, or both.");
        b.CloseElement();
        b.AddMarkupContent(18, " ");

        b.OpenElement(19, "div"); b.AddAttribute(20, "class", "avd-inl");
        b.OpenElement(21, "label"); b.AddAttribute(22, "class", "avd-inl");
        b.AddMarkupContent(23, "<span class=\"avd-k\">Arrived</span> ");
        b.OpenElement(24, "input");
        b.AddAttribute(25, "type", "time");
        b.AddAttribute(26, "class", "avd-fin");
        b.AddAttribute(27, "aria-invalid", Invalid("in"));
        b.AddAttribute(28, "value", _in);
        // Each keystroke updates the field at once, so the tracker's blank check sees what the
        // user has typed.
        b.AddAttribute(29, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _in = e.Value?.ToString(); }));
        // Captures the arrival input so OnAfterRenderAsync can focus it on first render.
        b.AddElementReferenceCapture(30, r => _first = r);
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(31, " ");
        b.OpenElement(32, "label"); b.AddAttribute(33, "class", "avd-inl");
        b.AddMarkupContent(34, "<span class=\"avd-k\">Left</span> ");
        b.OpenElement(35, "input");
        b.AddAttribute(36, "type", "time");
        b.AddAttribute(37, "class", "avd-fin");
        b.AddAttribute(38, "aria-invalid", Invalid("out"));
        b.AddAttribute(39, "value", _out);
        b.AddAttribute(40, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => { _out = e.Value?.ToString(); }));
        b.CloseElement();
        b.CloseElement();
        b.CloseElement();

        b.AddMarkupContent(41, " ");
        b.AddContent(42, Problem("times"));
        b.AddMarkupContent(43, " ");
        b.AddContent(44, Problem("in"));
        b.AddMarkupContent(45, " ");
        b.AddContent(46, Problem("out"));
        b.AddMarkupContent(47, " ");

        b.OpenElement(48, "span"); b.AddAttribute(49, "class", "avd-k"); b.AddAttribute(50, "id", _headId + "-basis");
        b.AddContent(51, "How do you know?");
        b.CloseElement();
        b.AddMarkupContent(52, " ");
        // Typed on a nullable basis: _basis stays null until the user picks one, and Compose
        // receives that null.
        b.OpenComponent<VisitRadios<AttendanceBasis?>>(53);
        b.AddComponentParameter(54, "Class", "avd-pk");
        b.AddComponentParameter(55, "LabelledBy", _headId + "-basis");
        b.AddComponentParameter(56, "Choices", BasisChoices);
        b.AddComponentParameter(57, "Value", _basis);
        b.AddComponentParameter(58, "OnPick", EventCallback.Factory.Create<AttendanceBasis?>(this, v => { _basis = v; }));
        b.CloseComponent();
        b.AddMarkupContent(59, " ");
        b.AddContent(60, Problem("basis"));
        b.AddMarkupContent(61, " ");

        b.OpenElement(62, "label"); b.AddAttribute(63, "class", "avd-fl");
        b.AddMarkupContent(64, "<span class=\"avd-k\">Note (optional)</span> ");
        b.OpenElement(65, "textarea");
        b.AddAttribute(66, "class", "avd-fin avd-ta");
        b.AddAttribute(67, "maxlength", "500");
        b.AddAttribute(68, "placeholder", "It reads beside the times, for the reviewer");
        b.AddAttribute(69, "value", BindConverter.FormatValue(_note));
        // This binder, together with SetUpdatesAttributeName on the next line, keeps the
        // textarea's value attribute in step with _note.
        b.AddAttribute(70, "oninput", EventCallback.Factory.CreateBinder(this, v => { _note = v; }, _note));
        b.SetUpdatesAttributeName("value");
        b.CloseElement();
        b.CloseElement();
        b.AddMarkupContent(71, " ");
        b.OpenComponent<DsGrammar>(72);
        b.AddComponentParameter(73, "Value", _note);
        b.AddComponentParameter(74, "Label", "Note");
        b.CloseComponent();

        // Shown only after a save that got no answer at all; server rejections go to _problems
        // instead.
        if (_failure is { } failure)
        {
            b.OpenElement(75, "div"); b.AddAttribute(76, "class", "avd-problem"); b.AddAttribute(77, "role", "alert");
            b.AddContent(78, failure);
            b.CloseElement();
        }
        b.CloseElement();
        b.AddMarkupContent(79, " ");

        b.OpenElement(80, "div"); b.AddAttribute(81, "class", "avd-facts");
        b.OpenElement(82, "button");
        b.AddAttribute(83, "type", "button");
        b.AddAttribute(84, "class", "dcancel");
        b.AddAttribute(85, "aria-disabled", Busy);
        b.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        b.AddContent(87, "Back");
        b.CloseElement();
        b.AddMarkupContent(88, " ");
        b.OpenElement(89, "button");
        b.AddAttribute(90, "type", "button");
        b.AddAttribute(91, "class", "dsave");
        b.AddAttribute(92, "aria-disabled", Busy);
        b.AddAttribute(93, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // The buttons use aria-disabled rather than disabled, so clicks still arrive while busy;
        // BackAsync checks _busy itself.
        b.AddContent(94, _busy ? "Saving…" : "Record the times");
        b.CloseElement();
        b.CloseElement();

        b.CloseElement();
    }

    /// <summary>
    /// The form counts as unsaved ("Record times") when any of arrival, departure or note has
    /// non-blank text. A basis picked on its own does not count. When no WindowLifetime cascades,
    /// default is passed in its place.
    /// </summary>
    protected override void OnInitialized()
        => _tracked = Editors.Track(() =>
            string.IsNullOrWhiteSpace(_in) && string.IsNullOrWhiteSpace(_out) && string.IsNullOrWhiteSpace(_note) ? null : "Record times",
            Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        // Any failure to focus is ignored, because the form still works without initial focus.
        try { await _first.FocusAsync(); } catch { /* the element moved — nothing to focus */ }
    }

    private async Task SaveAsync()
    {
        // Sets busy and clears the last attempt's problems and failure, then renders before the
        // await so the user sees "Saving…" and no stale messages.
        _busy = true;
        _problems = new Dictionary<string, string>();
        _failure = null;
        StateHasChanged();
        // A card without a worker id is sent with 0 for the worker.
        var outcome = await AttendanceFlow.SendAsync(Api,
            VisitRecording.Compose(Detail.Card.Key, Detail.Card.WorkerId ?? 0, Detail.Card.WorkerName, Detail.Card.Start, _in, _out, _note, _basis, _eventId));
        _busy = false;
        if (outcome.Problems.Count > 0)
        {
            // The keys the server uses: "times"/"in"/"out" sit under the time fields,
            // "basis" under the choices.
            _problems = outcome.Problems;
            // Both unsuccessful paths keep _tracked alive, so the typed input still counts as
            // unsaved.
            Editors.Touch();
            StateHasChanged();
            return;
        }
        if (outcome.Value is null)
        {
            // Not a rejection, and not a save — the request did not get through.
            _failure = AttendanceFlow.SaveAborted;
            Editors.Touch();
            StateHasChanged();
            return;
        }

        // _tracked is set in OnInitialized. Disposing it before Complete means the registry no
        // longer sees unsaved input once the recording is in.
        _tracked!.Dispose();
        Editors.Complete("Got it — staying with this shift now.");
        // Refetches the shift so the parent receives the server's updated copy before the form
        // closes.
        var fresh = await Api.GetApptShiftAsync(Detail.Card.Key);
        await OnChanged.InvokeAsync(fresh);
        await OnBack.InvokeAsync();
    }

    private Task BackAsync()
    {
        // Back is ignored while a save is in flight. Otherwise the fields are cleared first, so
        // the tracker's blank check reports nothing unsaved as the form goes away.
        if (_busy) return Task.CompletedTask;
        _in = _out = _note = null;
        return OnBack.InvokeAsync();
    }

    /// <summary>
    /// Only Escape acts; every other key does nothing.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e) => e.Key == "Escape" ? BackAsync() : Task.CompletedTask;

    private string? Invalid(string key) => _problems.ContainsKey(key) ? "true" : null;

    /// <summary>
    /// Returns null when the key has no problem, which renders nothing. Otherwise it returns an
    /// alert div holding the server's words.
    /// </summary>
    private RenderFragment? Problem(string key) => _problems.TryGetValue(key, out var words) ? b =>
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "avd-problem");
        b.AddAttribute(2, "role", "alert");
        b.AddContent(3, words);
        b.CloseElement();
        b.AddContent(4, "\r\n");
    } : null;
}
