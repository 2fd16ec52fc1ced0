/*
 * Shows the held state of an already approved visit: a title, a status line, the reviewer's note
 * and, while undo is allowed, an Undo button. Undo sends the shift id and card version to the API,
 * then hands an updated shift to OnChanged or raises OnStale for a stale problem, and shows any
 * other problem as an alert. A DetailRefocus records renders and refocus requests so that, once
 * the busy state ends, OnAfterRenderAsync returns focus to Undo or raises OnLost when the button
 * is no longer there.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Appointments.Detail;

// Where an approved visit is held - the status and, while it is still open, Undo

public class VisitDoneHold : ComponentBase, IDisposable
{
    [Parameter, EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;
    [Parameter] public ApptCentreDto? Centre { get; set; }

    [Parameter] public EventCallback<ApptShiftDetailDto> OnChanged { get; set; }
    [Parameter] public EventCallback OnStale { get; set; }

    [Parameter] public EventCallback OnLost { get; set; }

    /// <summary>
    /// Evaluated with the current clock on every read, so render and after-render can see different
    /// answers.
    /// </summary>
    private bool Shows => DetailHold.DoneShows(Detail, Raldalio.Core.Time.NzClock.Now);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Called before the early return so the refocus tracker hears of every render, including
        // ones that draw nothing.
        _keys.Drawn(_busy);
        if (!Shows) return;

        var d = Detail;
        var line = Line(d);

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "avd-hold");

        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "avd-hold-t");
        builder.OpenElement(4, "b");
        builder.AddContent(5, Title(d));
        builder.CloseElement();
        if (line.Length > 0)
        {
            builder.OpenElement(6, "span");
            builder.AddAttribute(7, "class", "avd-k");
            builder.AddContent(8, line);
            builder.CloseElement();
        }
        if (d.ReviewNote is { Length: > 0 } note)
        {
            builder.OpenElement(9, "span");
            builder.AddAttribute(10, "class", "avd-k");
            builder.AddMarkupContent(11, "“");
            builder.AddContent(12, note);
            builder.AddMarkupContent(13, "”");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (d.CanUndo && d.Card.ShiftId is not null)
        {
            builder.OpenElement(14, "button");
            builder.AddAttribute(15, "type", "button");
            builder.AddAttribute(16, "class", "dcancel");
            // Using aria-disabled rather than disabled keeps the button focusable during a call;
            // repeat clicks are stopped by the _busy check in UndoAsync.
            builder.AddAttribute(17, "aria-disabled", _busy ? "true" : null);
            builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoAsync));
            builder.AddElementReferenceCapture(19, r => _undo = r);
            builder.AddContent(20, "Undo");
            builder.CloseElement();
        }

        builder.CloseElement();

        if (_problem is { } problem)
        {
            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "avd-problem");
            builder.AddAttribute(23, "role", "alert");
            builder.AddContent(24, problem);
            builder.CloseElement();
        }
    }

    private static string Title(ApptShiftDetailDto d)
    {
        // E.g. a visit someone else approved, with Decision null and a basis set, reads "Approved
        // · " plus the basis words.
        var word = d.CanUndo ? "Approved by you" : d.Decision ?? "Approved";
        return d.AttendanceBasis is { } b ? word + " · " + DetailWords.Basis(b) : word;
    }

    // A closed period shows why it is closed; an open one, for a reviewer, says until when it can change
    private string Line(ApptShiftDetailDto d)
    {
        if (!d.Locked)
        {
            // Only a reviewer sees the open-until line, and only when the visit can be undone or
            // changed or the card is not NotGoing; everyone else gets an empty line and no span.
            if ((Centre?.Viewer.CanReview ?? false)
                && (d.CanUndo || d.CanChange || !DetailWords.NotGoing(d.Card)))
                return "Open to change until the pay run starts" + (d.PayRun is { } r ? " · " + DetailWords.Day(r.PayDay) : "");

            return "";
        }
        return ReviewList.PaidLateLine(d) ?? "Pay period closed";
    }
    private DetailKeyboard? _keyboard;
    private readonly DetailRefocus _keys = new();
    private ElementReference _undo;
    private string? _problem;

    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    protected override void OnInitialized() => _keyboard = new DetailKeyboard(Js);

    public void Dispose()
    {
        _ = _keyboard?.DisposeAsync();
    }


    private bool _busy;


    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!_keys.Take(_busy)) return;
        if (_keyboard is null || !await _keyboard.LandableAsync(_undo)) return;
        // The same conditions that draw Undo decide whether focus can land on it; otherwise the
        // parent is told through OnLost.
        if (Shows && Detail.CanUndo && Detail.Card.ShiftId is not null)
        {
            try { await _undo.FocusAsync(); }
            catch { /* gone again */ }
            return;
        }

        await OnLost.InvokeAsync();
    }

    // ---- Undo --------------------------------------------------------------
    private async Task UndoAsync()
    {
        if (Detail.Card.ShiftId is not { } id || _busy) return;
        _busy = true;
        _problem = null;
        // Stays null when the call throws, so the branch below does nothing and only the exception
        // message shows.
        ApptWriteResultDto? result = null;
        try
        {
            result = await Api.UndoVisitApprovalAsync(new()
            {
                ShiftId = id,
                Version = Detail.Card.Version,
            });
            _problem = result.Problem;
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        // Back runs once before the callbacks, so busy is already cleared for any render they
        // cause, and again after them, since they may re-render with new data.
        Back();

        try
        {
            if (result?.Problem is { } problem)
            {
                if (DetailWrites.IsStale(problem)) await OnStale.InvokeAsync();
            }
            else if (result?.Shift is { } updated)
            {
                await OnChanged.InvokeAsync(updated);
            }
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        Back();
    }

    private void Back()
    {
        _busy = false;
        _keys.Want();
    }
}
