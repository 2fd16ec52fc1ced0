/*
 * Shows a preview of ending a leave early, fetched from the API whenever the record id or the
 * first day back changes, and reports the preview's problem to the page. The render shows one of
 * four states, in this order: a fetch failure, still loading, the preview's own problem, or the
 * preview's words and shift list. OnParametersSetAsync stores the last requested pair in _loaded
 * and a request counter in _asked, so only the newest request writes state or raises
 * ProblemChanged.
 */
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Core.Forms;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Forms.Phone;

/// <summary>
/// A preview of ending a leave early: the days and dates it covers, a summary, and for
/// each shift from the first day back whether it is given back or stays. The preview's
/// problem, if any, is shown and passed to the page.
/// </summary>
public class PfEndEarlyPart : ComponentBase
{
    /// <summary>The part's heading.</summary>
    [Parameter] public string Heading { get; set; } = "";

    /// <summary>The leave to preview.</summary>
    [Parameter, EditorRequired] public int RecordId { get; set; }

    /// <summary>The first day back.</summary>
    [Parameter] public DateTime? Back { get; set; }

    /// <summary>
    /// Raised once a preview has answered, with its problem, or null when there is none.
    /// </summary>
    [Parameter] public EventCallback<string> ProblemChanged { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private LeaveEndEarlyPreviewDto? _preview;
    private string? _failure;
    /// <summary>
    /// Holds the record and day last asked for; a parameter set with the same pair returns early,
    /// so re-renders from the parent do not fetch again.
    /// </summary>
    private (int Record, DateTime? Back)? _loaded;
    /// <summary>
    /// Each request takes the next number; an answer whose number is no longer current is dropped.
    /// </summary>
    private int _asked;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "pf-leave");
        builder.OpenElement(2, "span");
        builder.AddAttribute(3, "class", "pf-leave-head");
        builder.AddContent(4, Heading);
        builder.CloseElement();

        // The failure is checked before the preview because a null result leaves _preview null as
        // well; the other order would show the reading note for good.
        if (_failure is { } failure)
        {
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "pf-bad");
            builder.AddAttribute(7, "role", "alert");
            builder.AddContent(8, failure);
            builder.CloseElement();
        }
        else if (_preview is not { } preview)
        {
            builder.AddMarkupContent(9, "<span class=\"pf-meta\" role=\"status\">Reading the leave…</span>");
        }
        else if (preview.Problem is { } problem)
        {
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "pf-bad");
            builder.AddAttribute(12, "role", "alert");
            builder.AddContent(13, problem);
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "pf-leave-ask");
            builder.OpenElement(16, "b");
            builder.AddContent(17, preview.DaysWords);
            builder.CloseElement();
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "pf-meta");
            builder.AddContent(20, preview.DatesWords);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(22, "span");
            builder.AddAttribute(23, "class", "pf-leave-sum");
            builder.AddAttribute(24, "aria-live", "polite");
            builder.AddContent(25, preview.Summary);
            builder.CloseElement();

            if (preview.Shifts.Count > 0)
            {
                builder.OpenElement(26, "ul");
                builder.AddAttribute(27, "class", "pf-leave-list");
                builder.AddAttribute(28, "aria-label", "Shifts from the first day back");
                foreach (var shift in preview.Shifts)
                {
                    builder.OpenElement(29, "li");
                    builder.AddAttribute(30, "class", "pf-leave-row");

                    builder.OpenElement(31, "span");
                    builder.AddAttribute(32, "class", "pf-leave-when");
                    builder.AddContent(33, BlockRules.DayWords(shift.Start));
                    builder.AddContent(34, " ");
                    builder.AddContent(35, BlockRules.Span(shift.Start, shift.End));
                    // A blank kind adds nothing after the time span.
                    builder.AddContent(36, string.IsNullOrEmpty(shift.Kind) ? "" : " · " + shift.Kind);
                    builder.CloseElement();

                    builder.OpenElement(38, "span");
                    builder.AddAttribute(39, "class", "pf-leave-end");
                    builder.OpenElement(40, "span");
                    builder.AddAttribute(41, "class", "pf-pill");
                    // A shift that stays gets the warn tone, and one given back gets the ok tone.
                    builder.AddAttribute(42, "data-tone", shift.Stays ? "warn" : "ok");
                    builder.AddContent(43, shift.Words);
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.CloseElement();
                }
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // On the first call _loaded is null, so it never equals the pair and a fetch always
        // starts.
        if (_loaded == (RecordId, Back))
        {
            return;
        }
        _loaded = (RecordId, Back);

        var ask = ++_asked;
        // Clearing both fields shows the reading note while the new request is in flight.
        _preview = null;
        _failure = null;

        string? problem;
        try
        {
            var result = await Api.PreviewLeaveEndEarlyAsync(RecordId, Back);

            // Another reading overtook this one while it was in flight: the answer
            // belongs to a day the page no longer names, so it changes nothing.
            if (ask != _asked)
            {
                return;
            }

            _preview = result;
            if (result is null)
            {
                _failure = "This leave is not one you can open, or it is no longer approved.";
            }
            // The problem is the preview's own Problem when there is a result; when the result is
            // null, it is the not-found message, which is also shown as the failure.
            problem = result?.Problem ?? (result is null ? _failure : null);
        }
        catch (Exception ex)
        {
            if (ask != _asked)
            {
                return;
            }
            // The message from the exception is both shown and reported as the problem.
            _failure = ex.ToUserMessage();
            problem = _failure;
        }

        // Raised once per answer that is still current; it is not raised when the pair is
        // unchanged or when the answer has been overtaken.
        await ProblemChanged.InvokeAsync(problem);
    }
}
