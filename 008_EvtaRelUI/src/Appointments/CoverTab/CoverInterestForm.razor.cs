/*
 * Records what a worker said when asked to cover a seat, or records that they turned the ask down.
 * When TurnDown is set, the answer is fixed to RefusedOrBusy, the choice radios give way to a line
 * and a NotifyNote, and the note box takes first focus. Otherwise a radio group built from
 * CoverBoard.Answers takes focus on the option CoverBoard.AnswerStop picks. Saving sends the
 * answer and the trimmed note through the API client: a refusal is shown and passed to OnRefused,
 * while success clears the note and raises OnChanged. While a save is in flight, _busy blocks
 * picking, arrow stepping, Escape, Back and a second save, and Editors tracks unsaved typing from
 * initialization until Dispose.
 */
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.CoverTab;

public partial class CoverInterestForm : ComponentBase, IDisposable
{
    /// <summary>
    /// Rendered as the textarea's maxlength, so the browser caps the typed note at 500 characters.
    /// </summary>
    private const int NoteMax = 500;

    /// <summary>
    /// Null until an option is picked, unless a turn-down presets it; while null the save button is
    /// disabled and SaveAsync returns at once.
    /// </summary>
    private CoverInterestState? _answer;
    private ElementReference _noteBox;
    /// <summary>
    /// The text of the alert under the note; each save clears it, and a refusal or a caught
    /// exception sets it.
    /// </summary>
    private string _problem;
    /// <summary>
    /// True only while SaveAsync awaits the API, and cleared in its finally block on every path.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// Handle returned by Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable _tracked;
    private string _note = "";

    // One reference per radio, so the step between them can move the focus with
    // the selection.
    private readonly ElementReference[] _options = new ElementReference[CoverBoard.Answers.Count];
    [Parameter, EditorRequired] public Raldalio.Application.DTOs.AppointmentCentre.ApptShiftCardDto Seat { get; set; } = default!;
    [Parameter] public int WorkerId { get; set; }
    [Parameter] public string WorkerName { get; set; } = "";
    [Parameter] public bool TurnDown { get; set; }
    [Parameter] public Raldalio.Application.DTOs.AppointmentCentre.ApptCentreDto Centre { get; set; } = default!;
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback OnBack { get; set; }
    [Parameter] public EventCallback<string> OnRefused { get; set; }
    [CascadingParameter] public WindowLifetime Lifetime { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Whitespace does not count, so a note of "   " is not treated as held typing.
    /// </summary>
    private bool HoldsTyping =>
        _note.Trim().Length > 0;

    /// <summary>
    /// Index of the option that is in the tab order and takes first focus, worked out by
    /// CoverBoard.AnswerStop from the current answer, which may be null.
    /// </summary>
    private int Stop =>
        CoverBoard.AnswerStop(_answer);

    /// <summary>
    /// Null rather than "false", so the aria-disabled attribute is left off altogether when idle.
    /// </summary>
    private string Busy =>
        _busy ? "true" : null;

    // Turning the ask down carries no choice; recording one does.
    protected override void OnInitialized()
    {
        if (TurnDown)
        {
            _answer = CoverInterestState.RefusedOrBusy;
        }

        // The label callback is read later, so it names the form only while the note holds
        // non-blank text; with no cascaded lifetime the registration gets CancellationToken.None.
        _tracked = Editors.Track(
            () => HoldsTyping ? "Cover (what " + CoverBoard.First(WorkerName) + " said)" : null,
            Lifetime?.Closed ?? CancellationToken.None);
    }
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "section");
        __builder.AddAttribute(1, "class", "acv-form");
        __builder.AddAttribute(2, "aria-labelledby", "acv-int-head");
        // Escape anywhere in the section goes back through KeyAsync, unless a save is running.
        __builder.AddAttribute(3, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, KeyAsync));

        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "acv-sh");
        __builder.OpenElement(6, "span");
        __builder.AddAttribute(7, "class", "acv-stt");
        __builder.AddAttribute(8, "id", "acv-int-head");
        __builder.AddContent(9, TurnDown ? CoverBoard.TurnDownWords(WorkerName) : "What " + CoverBoard.First(WorkerName) + " said");
        __builder.CloseElement();
        __builder.CloseElement();

        if (TurnDown)
        {
            __builder.OpenElement(10, "div");
            __builder.AddAttribute(11, "class", "acv-k");
            __builder.AddContent(12, CoverBoard.TurnDownLine(WorkerName));
            __builder.CloseElement();
            __builder.AddMarkupContent(13, "\r\n        ");

            __builder.OpenComponent<NotifyNote>(14);
            __builder.AddComponentParameter(15, "Centre", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(Centre));
            __builder.CloseComponent();
        }
        else
        {
            __builder.OpenElement(16, "div");
            __builder.AddAttribute(17, "class", "acv-opts");
            __builder.AddAttribute(18, "role", "radiogroup");
            __builder.AddAttribute(19, "aria-labelledby", "acv-int-head");
            __builder.AddAttribute(20, "data-arrows");
            for (int at = 0; at < CoverBoard.Answers.Count; at++)
            {
                // Copies the loop index so that each option's keydown handler and reference
                // capture keep their own index, not the final value of at.
                int at_value_local = at;
                var answer = CoverBoard.Answers[at];
                __builder.OpenElement(21, "button");
                __builder.AddAttribute(22, "type", "button");
                __builder.AddAttribute(23, "class", "acv-opt");
                __builder.AddAttribute(24, "role", "radio");
                __builder.AddAttribute(25, "aria-checked", Checked(answer.State));
                // Roving tabindex: only the Stop option can be tabbed to, and the arrow keys in
                // StepAsync move between the rest.
                __builder.AddAttribute(26, "tabindex", at == Stop ? 0 : -1);
                __builder.AddAttribute(27, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () =>
                {
                    Pick(answer.State);
                }));
                __builder.AddAttribute(28, "onkeydown", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.KeyboardEventArgs>(this, e => StepAsync(e, at_value_local)));
                // Fills the slot for this index, which FocusOptionAsync later uses by position.
                __builder.AddElementReferenceCapture(29, __value => _options[at_value_local] = __value);
                __builder.AddMarkupContent(30, "<span class=\"acv-dot\" aria-hidden=\"true\"></span>");
                __builder.AddContent(31, answer.Text);
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        __builder.OpenElement(32, "label");
        __builder.AddAttribute(33, "class", "dfield");
        __builder.AddMarkupContent(34, "<span class=\"dlab\"><span>Note</span><span>Optional</span></span>\r\n        ");
        __builder.OpenElement(35, "textarea");
        __builder.AddAttribute(36, "rows", "3");
        __builder.AddAttribute(37, "maxlength", NoteMax);
        __builder.AddAttribute(38, "value", Microsoft.AspNetCore.Components.BindConverter.FormatValue(_note));
        // Updates _note on every input event, so HoldsTyping and the DsGrammar value follow each
        // keystroke.
        __builder.AddAttribute(39, "oninput", Microsoft.AspNetCore.Components.EventCallback.Factory.CreateBinder(this, __value => _note = __value, _note));
        __builder.SetUpdatesAttributeName("value");
        __builder.AddElementReferenceCapture(40, __value => _noteBox = __value);
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(41, "\r\n    ");

        __builder.OpenComponent<EvtaRel.UI.Components.DsGrammar>(42);
        __builder.AddComponentParameter(43, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_note));
        __builder.AddComponentParameter(44, "Label", "Note");
        __builder.CloseComponent();
        var messageLocal = _problem;
        if (messageLocal is not null)
        {
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, "class", "acv-problem");
            __builder.AddAttribute(47, "role", "alert");
            __builder.AddContent(48, messageLocal);
            __builder.CloseElement();
        }
        __builder.OpenElement(49, "div");
        __builder.AddAttribute(50, "class", "acv-fbar");
        __builder.OpenElement(51, "button");
        __builder.AddAttribute(52, "type", "button");
        __builder.AddAttribute(53, "class", "acv-btn");
        __builder.AddAttribute(54, "aria-disabled", Busy);
        __builder.AddAttribute(55, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, BackAsync));
        __builder.AddContent(56, "Back");
        __builder.CloseElement();
        __builder.AddMarkupContent(57, "\r\n        ");
        __builder.OpenElement(58, "button");
        __builder.AddAttribute(59, "type", "button");
        __builder.AddAttribute(60, "class", "acv-btn");
        __builder.AddAttribute(61, "data-t", "fill");
        __builder.AddAttribute(62, "data-key", "save");
        // In turn-down mode the answer is preset, so the button is enabled from the first render.
        __builder.AddAttribute(63, "disabled", !(_answer != null));
        __builder.AddAttribute(64, "aria-disabled", Busy);
        __builder.AddAttribute(65, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, SaveAsync));
        __builder.AddContent(66, TurnDown ? "Turn down the ask" : "Record");
        __builder.CloseElement();
        __builder.CloseElement();

        __builder.CloseElement();
    }
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus moves only on the first render, so later re-renders do not pull focus away from
        // the user.
        if (! firstRender)
        {
            return;
        }

        // The turn-down opens on the note box, where the reason is typed.
        if (TurnDown)
        {
            // A failed focus, whether from the element reference or the JS call, is ignored so
            // that it cannot break rendering.
            try
            {
                await _noteBox.FocusAsync();
            }
            catch (InvalidOperationException)
            {
            }
            catch (JSException)
            {
            }
            return;
        }

        // Without a turn-down, focus lands on the radio that holds the tab stop.
        await FocusOptionAsync(Stop);
    }
    private async Task FocusOptionAsync(int at)
    {
        try
        {
            await _options[at].FocusAsync();
        }
        catch (InvalidOperationException)
        {
        }
        catch (JSException)
        {
        }
    }
    /// <summary>
    /// Gives aria-checked as the strings "true" or "false" by comparing with the current answer.
    /// </summary>
    private string Checked(CoverInterestState answer) =>
        _answer == answer ? "true" : "false";

    /// <summary>
    /// Clicks are ignored during a save, so the answer being sent cannot change under it.
    /// </summary>
    private void Pick(CoverInterestState answer)
    {
        if (! _busy)
        {
            _answer = answer;
        }
    }
    /// <summary>
    /// Key chords with Ctrl, Alt or Meta pass through untouched. CoverBoard.Step maps the key, the
    /// option count and the current index to a next index, or to null for keys it does not handle.
    /// A step both selects the option and moves focus to it, as a native radio group does.
    /// </summary>
    private async Task StepAsync(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e, int at)
    {
        if (e.CtrlKey || e.AltKey || e.MetaKey || _busy)
        {
            return;
        }

        if (CoverBoard.Step(e.Key, CoverBoard.Answers.Count, at) is not { } next)
        {
            return;
        }

        _answer = CoverBoard.Answers[next].State;
        await FocusOptionAsync(next);
    }
    private async Task KeyAsync(Microsoft.AspNetCore.Components.Web.KeyboardEventArgs e)
    {
        if (e.Key == "Escape" && ! _busy)
        {
            await BackAsync();
        }
    }
    /// <summary>
    /// Returns a completed task while busy, so neither the Back button nor Escape can leave during
    /// a save.
    /// </summary>
    private Task BackAsync()
    {
        if (_busy)
        {
            return Task.CompletedTask;
        }

        return OnBack.InvokeAsync();
    }
    private async Task SaveAsync()
    {
        // Copies the answer into a local, so the request carries the value that was checked here.
        if (_busy || _answer is not { } answer)
        {
            return;
        }

        // Set before the first await; the finally block clears it whether the call succeeds, is
        // refused or throws.
        _busy = true;
        _problem = null;

        try
        {
            // A blank note is sent as null: "  " trims to "", and length 0 gives null.
            var note = _note.Trim();
            var result = await Api.RecordSeatInterestAsync(new Raldalio.Application.DTOs.AppointmentCentre.ApptRecordInterestRequest
            {
                Key = Seat.Key,
                WorkerId = WorkerId,
                Answer = answer,
                Note = note.Length == 0 ? null : note,
            });

            // On a refusal the note and the answer are kept so they can be changed and saved
            // again; the parent is told through OnRefused.
            if (result.Problem is { } refusal)
            {
                _problem = refusal;
                await OnRefused.InvokeAsync(refusal);
                return;
            }

            // Clearing the note makes HoldsTyping false, so the registry stops reporting unsaved
            // typing; the answer stays selected.
            _note = "";
            await OnChanged.InvokeAsync();
            return;
        }
        catch (Exception ex)
        {
            // Any exception becomes a message for the user, and OnRefused is not raised for it.
            _problem = ex.ToUserMessage();
            return;
        }
        finally
        {
            _busy = false;
        }
    }
    public void Dispose()
    {
        _tracked?.Dispose();
    }
}
