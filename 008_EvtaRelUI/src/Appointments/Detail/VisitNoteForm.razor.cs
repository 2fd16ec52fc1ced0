/*
 * A form for adding a note to a visit, with a textarea capped at NoteMax characters, a Back button
 * and an Add button. On init it registers with EditorRegistry, so text not yet saved is reported
 * under the label "Shift note" until the component is disposed. AddNoteAsync posts the trimmed
 * note, then either shows the returned problem or passes the fresh shift detail to OnChanged.
 * _keys is told the busy state on each render and asked after each render whether to move focus; a
 * save that does not land requests that move.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// Add a note to the visit. Back discards what was typed; Escape does the
/// same off the field.
/// </summary>
public class VisitNoteForm : ComponentBase, IDisposable
{
    /// <summary>
    /// Only Card.Key is read from it, as the key for the note request.
    /// </summary>
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = default!;
    /// <summary>A fresh read after a saved note.</summary>
    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Its Closed value goes to Editors.Track, and default is used when no lifetime cascades.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Called before drawing, so _keys sees the busy state this render shows.
        _keys.Drawn(_busy);
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "avd-sec avd-form");
        __builder.AddAttribute(2, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, KeyAsync));
        // Keeps key presses, Escape among them, from reaching handlers outside the form.
        __builder.AddEventStopPropagationAttribute(3, "onkeydown", true);
        __builder.AddMarkupContent(4, "<h3 class=\"avd-sh\">Add a note</h3>\r\n    ");
        __builder.OpenElement(5, "div");
        __builder.AddAttribute(6, "class", "avd-fm");
        __builder.OpenElement(7, "textarea");
        __builder.AddAttribute(8, "class", "avd-fin avd-ta");
        __builder.AddAttribute(9, "aria-label", "Note");
        __builder.AddAttribute(10, "placeholder", "It reads in this shift's History");
        __builder.AddAttribute(11, "maxlength", NoteMax);
        __builder.AddAttribute(12, "value", BindConverter.FormatValue(_note));
        // Binds on every input, so the Add button's disabled state and DsGrammar follow each
        // keystroke.
        __builder.AddAttribute(13, "oninput", EventCallback.Factory.CreateBinder(this, (string? value) => _note = value, _note));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddElementReferenceCapture(14, value => _box = value);
        __builder.CloseElement();
        __builder.AddMarkupContent(15, "\r\n        ");
        __builder.OpenComponent<DsGrammar>(16);
        __builder.AddComponentParameter(17, "Value", _note);
        __builder.AddComponentParameter(18, "Label", "Note");
        __builder.CloseComponent();
        if (_problem is { } x1)
        {
            __builder.OpenElement(19, "div");
            __builder.AddAttribute(20, "class", "avd-problem");
            __builder.AddAttribute(21, "role", "alert");
            __builder.AddContent(22, x1);
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(23, "\r\n    ");
        __builder.OpenElement(24, "div");
        __builder.AddAttribute(25, "class", "avd-facts");
        __builder.OpenElement(26, "button");
        __builder.AddAttribute(27, "type", "button");
        __builder.AddAttribute(28, "class", "dcancel");
        // Busy yields "true" or null, and the button stays enabled, so BackAsync itself ignores
        // clicks while a save runs.
        __builder.AddAttribute(29, "aria-disabled", Busy);
        __builder.AddAttribute(30, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackAsync));
        __builder.AddContent(31, "Back");
        __builder.CloseElement();
        __builder.AddMarkupContent(32, "\r\n        ");
        __builder.OpenElement(33, "button");
        __builder.AddAttribute(34, "type", "button");
        __builder.AddAttribute(35, "class", "dsave");
        // Whitespace-only text disables Add, and AddNoteAsync repeats the check.
        __builder.AddAttribute(36, "disabled", string.IsNullOrWhiteSpace(_note));
        __builder.AddAttribute(37, "aria-disabled", Busy);
        __builder.AddAttribute(38, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNoteAsync));
        __builder.AddElementReferenceCapture(39, value => _commit = value);
        __builder.AddContent(40, "Add the note");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }
        
    /// <summary>
    /// Sent as the textarea's maxlength.
    /// </summary>
    private const int NoteMax = 500;

    private ElementReference _box;
    private ElementReference _commit;
    private string? _note;
    private string? _problem;
    private bool _busy;
    /// <summary>
    /// Handle returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;
    private readonly DetailRefocus _keys = new();

    /// <summary>A note still unwritten guards the window like any other text.</summary>
    private bool HoldsTyping => !string.IsNullOrWhiteSpace(_note);
    private string? Busy => _busy ? "true" : null;

    /// <summary>
    /// The callback gives a label only while the note holds non-blank text, and null otherwise.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(() => HoldsTyping ? "Shift note" : null, Lifetime?.Closed ?? default);

    public void Dispose() => _tracked?.Dispose();

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // First paint lands the caret in the note.
        if (firstRender) { try { await _box.FocusAsync(); } catch { } return; }
        // When Take returns false, focus is left where it is.
        if (!_keys.Take(_busy)) return;
        // The caret goes back to the note, or to the commit button once
        // the note holds text.
        try { await (string.IsNullOrWhiteSpace(_note) ? _box : _commit).FocusAsync(); } catch { }
    }

    private async Task AddNoteAsync()
    {
        // Stops a second submit while the first one is still awaiting.
        if (string.IsNullOrWhiteSpace(_note) || _busy) return;
        _busy = true;
        _problem = null;
        // Becomes true only when a shift comes back, and decides whether focus is requested again.
        var landed = false;
        try
        {
            var result = await Api.AddVisitNoteAsync(new ApptAddNoteRequest { Key = Detail.Card.Key, Note = _note.Trim() });
            // On a problem the typed note is kept, so it can be retried.
            if (result.Problem is { } why) { _problem = why; return; }
            // A result with neither a problem nor a shift keeps the note and requests refocus.
            if (result.Shift is { } shift)
            {
                landed = true;
                // The note is cleared before OnChanged runs, so the tracker no longer reports
                // typing once the parent moves on.
                _note = null;
                await OnChanged.InvokeAsync(shift);
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; if (!landed) _keys.Want(); }
    }

    private Task BackAsync()
    {
        // Ignored while a save is running.
        if (_busy) return Task.CompletedTask;
        // Leaving drops what was typed.
        _note = null;
        return OnBack.InvokeAsync();
    }

    /// <summary>
    /// Only Escape leaves the form; other keys do nothing here.
    /// </summary>
    private Task KeyAsync(KeyboardEventArgs e) =>
        e.Key == "Escape" ? BackAsync() : Task.CompletedTask;
}
