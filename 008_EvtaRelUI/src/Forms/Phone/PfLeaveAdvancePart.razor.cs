/*
 * Loads the leave-advance summary for one record and start date through the API client and renders
 * it inside a polite live region, showing an error note, a reading placeholder, the summary text
 * and at most one action button. OnParametersSetAsync decides when a new read is needed, and a
 * registration with the cascading freshness tracker adds reads on outside signals. An existing
 * leave form id in the summary gives an Open button wired to OnOpen; otherwise, when the summary
 * allows it, a button runs PutInAsync, which can also pass a newly started id to OnOpen. Dispose
 * ends the tracker registration.
 */
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

public class PfLeaveAdvancePart : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Parameter, EditorRequired] public int RecordId { get; set; }
    [Parameter] public DateTime? Start { get; set; }
    [Parameter] public EventCallback<int> OnOpen { get; set; }
    /// <summary>
    /// A new object reference forces a read even when RecordId and Start are unchanged; a null
    /// value never forces one.
    /// </summary>
    [Parameter] public object? After { get; set; }
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    // Re-read when the form signals a refresh.
    private FreshnessSource? _freshnessSource;
    private object? _after;
    private LeaveAdvanceDto? _dto;
    private string? _failure;
    private bool _busy;
    /// <summary>
    /// Key of the last read, with Start cut to its date part, so moving only the time of day does
    /// not cause a new request.
    /// </summary>
    private (int RecordId, DateTime? Start)? _read;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-leave");
        builder.AddAttribute(2, "aria-live", "polite");
        if (_failure is { } failure)
        {
            builder.OpenElement(3, "p");
            builder.AddAttribute(4, "class", "pf-note");
            builder.AddAttribute(5, "role", "alert");
            builder.AddContent(6, failure);
            builder.CloseElement();
        }
        if (_dto is not { } dto)
        {
            // The placeholder shows only while nothing is loaded and no error is set, so a failed
            // first read shows just the alert.
            if (_failure is null)
                builder.AddMarkupContent(7, "<p class=\"pf-note\" role=\"status\">Reading your leave…</p>");
        }
        else
        {
            if (dto.ToUseWords is { } toUse)
            {
                builder.OpenElement(8, "p");
                builder.AddAttribute(9, "class", "pf-note");
                builder.AddContent(10, toUse);
                builder.CloseElement();
            }
            builder.OpenElement(11, "p");
            builder.AddAttribute(12, "class", "pf-note");
            builder.AddAttribute(13, "role", "note");
            builder.OpenElement(14, "b");
            builder.AddContent(15, FormLeaveAdvancePart.HeadOf(dto.Standing));
            builder.AddContent(16, ".");
            builder.CloseElement();
            builder.AddContent(17, " ");
            builder.AddContent(18, dto.Words);
            builder.CloseElement();
            if (dto.LeaveFormId is { } leaveId)
            {
                builder.OpenElement(19, "div");
                builder.AddAttribute(20, "class", "pf-act-foot");
                builder.OpenElement(21, "button");
                builder.AddAttribute(22, "type", "button");
                builder.AddAttribute(23, "class", "pf-btn");
                builder.AddAttribute(24, "data-kind", "plain");
                builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpen.InvokeAsync(leaveId)));
                builder.AddContent(26, "Open ");
                builder.AddContent(27, dto.LeaveFormReference ?? "the Leave form");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (dto.CanPutInLeaveForm)
            {
                builder.OpenElement(28, "div");
                builder.AddAttribute(29, "class", "pf-act-foot");
                builder.OpenElement(30, "button");
                builder.AddAttribute(31, "type", "button");
                builder.AddAttribute(32, "class", "pf-btn");
                builder.AddAttribute(33, "data-kind", "secondary");
                // Disabled while a put-in call is running; the freshness callback also skips reads
                // during that time, so a refresh cannot replace the summary mid-call.
                builder.AddAttribute(34, "disabled", _busy);
                builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PutInAsync));
                builder.AddContent(36, "Put in the leave form");
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    public void Dispose() => _freshnessSource?.Dispose();

    protected override async Task OnParametersSetAsync()
    {
        // Registered once, on the first parameter set that has a tracker; the re-render goes
        // through InvokeAsync because the signal is not a UI event of this component.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            if (!_busy) { await ReadAsync(); await InvokeAsync(StateHasChanged); }
        });
        var refreshed = After is not null && !ReferenceEquals(After, _after);
        _after = After;
        // Example: two Start values on the same day but at different times give equal keys, so no
        // request is sent unless After changed.
        if (_read == (RecordId, Start?.Date) && !refreshed) return;
        _read = (RecordId, Start?.Date);
        await ReadAsync();
    }

    private async Task ReadAsync()
    {
        // A null answer clears the summary and sets a note, while an exception keeps the previous
        // summary on screen beside the error.
        try
        {
            _dto = await Api.GetLeaveAdvanceAsync(RecordId, Start);
            _failure = _dto is null ? "This form's leave could not be read." : null;
            // The tracker is told only about successful reads.
            if (_dto is not null) _freshnessSource?.Loaded();
        }
        catch (Exception ex) { _failure = $"Your leave could not be read: {ex.ToClause()}"; }
    }

    private async Task PutInAsync()
    {
        // Clears any earlier error first; _busy is reset in the finally block even when the call
        // throws.
        _busy = true;
        _failure = null;
        try
        {
            var result = await Api.PutInLeaveFormFromAdvanceAsync(RecordId);
            if (result.Problem is { } problem) _failure = problem;
            // A reported problem and a started id can both arrive, and the started id is still
            // passed to OnOpen.
            if (result.StartedId is { } started) await OnOpen.InvokeAsync(started);
        }
        catch (Exception ex)
        {
            // An ApiException shows its own message, while any other exception shows a fixed text.
            _failure = ex is ApiException known ? known.Message : "The server did not answer. Nothing was changed.";
        }
        finally { _busy = false; }
    }
}
