/*
 * Shows what ending a leave early would change, using a preview that OnParametersSetAsync fetches
 * and stores in _preview and _failure. The render reads those two fields and shows one of four
 * states, in this order: a load error, a loading marker while no preview is held, the preview's
 * own problem text, or the day count, the dates, a summary and the shifts that come back. The
 * render only reads; it is the fetch that tells the form about problems through ProblemChanged.
 */
using Raldalio.Application.DTOs.Leave;
using Raldalio.Client;
using Raldalio.Core.Roster;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using System.Linq;

namespace EvtaRel.UI.Forms;

/// <summary>
/// What ending a leave early gives back, and the shifts it puts back to work.
///
/// The day to return is a choice on the form, and this part tells the form when it cannot answer.
/// </summary>
public partial class FormEndEarlyPart : ComponentBase
{
    [Parameter, EditorRequired] public int RecordId { get; set; }
    /// <summary>
    /// The chosen return day; a new value here starts a new preview.
    /// </summary>
    [Parameter] public DateTime? Back { get; set; }
    /// <summary>
    /// Shown above every state, including loading and errors.
    /// </summary>
    [Parameter] public string Heading { get; set; } = "";
    /// <summary>
    /// Called after each preview that is still current, with its problem text or null when there is
    /// none.
    /// </summary>
    [Parameter] public EventCallback<string?> ProblemChanged { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Null both before the first answer and while a new one loads, and that null is what shows the
    /// loading marker.
    /// </summary>
    private LeaveEndEarlyPreviewDto? _preview;
    private string? _failure;

    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "fm-lv");
        __builder.AddAttribute(2, "data-both", "1");
        __builder.OpenElement(3, "span");
        __builder.AddAttribute(4, "class", "fm-lv-head");
        __builder.AddContent(5, Heading);
        __builder.CloseElement();
        // Checked first because a null answer from the server leaves _preview null and sets
        // _failure, and that case must read as an error, not as loading.
        if (_failure != null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateInlineError>(6);
            __builder.AddComponentParameter(7, "Title", (object?)("What this would change did not load"));
            __builder.AddComponentParameter(8, "Message", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(_failure));
            __builder.CloseComponent();
        }
        else if (_preview == null)
        {
            __builder.OpenComponent<EvtaRel.UI.Components.DsStateLoading>(9);
            __builder.AddComponentParameter(10, "Label", (object?)("Reading the leave"));
            __builder.CloseComponent();
        }
        else
        {
            var preview = _preview;
            // A preview with a problem shows only that line, with role alert so screen readers
            // announce it, and none of the days or shifts.
            if (preview.Problem != null)
            {
                __builder.OpenElement(11, "span");
                __builder.AddAttribute(12, "class", "fm-lv-bad");
                __builder.AddAttribute(13, "role", "alert");
                __builder.AddContent(14, preview.Problem);
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(15, "span");
                __builder.AddAttribute(16, "class", "fm-lv-ask");
                __builder.OpenElement(17, "b");
                __builder.AddContent(18, preview.DaysWords);
                __builder.CloseElement();
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "fm-k");
                __builder.AddContent(21, preview.DatesWords);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n        ");
                __builder.OpenElement(23, "span");
                __builder.AddAttribute(24, "class", "fm-lv-sum");
                __builder.AddAttribute(25, "aria-live", "polite");
                // aria-live polite lets the summary be read out when a new return day changes it.
                __builder.AddContent(26, preview.Summary);
                __builder.CloseElement();
                if (preview.Shifts.Count > 0)
                {
                    __builder.OpenElement(27, "ul");
                    __builder.AddAttribute(28, "class", "fm-lv-days");
                    __builder.AddAttribute(29, "aria-label", "Shifts from the first day back");
                    // Grouped by the calendar date each shift starts on, so an overnight shift
                    // stays under the day it begins. GroupBy keeps the order in which dates first
                    // appear, and the order of the shifts within each date.
                    foreach (var day in preview.Shifts.GroupBy(s => s.Start.Date))
                    {
                        // Computed once per day and used both as the heading and as the inner
                        // list's accessible name.
                        var words = BlockRules.DayWords(day.Key);
                        __builder.OpenElement(30, "li");
                        __builder.AddAttribute(31, "class", "fm-lv-day");
                        __builder.OpenElement(32, "span");
                        __builder.AddAttribute(33, "class", "fm-lv-dayh");
                        __builder.AddContent(34, words);
                        __builder.CloseElement();
                        __builder.AddMarkupContent(35, "\r\n                        ");
                        __builder.OpenElement(36, "ul");
                        __builder.AddAttribute(37, "class", "fm-lv-dshifts");
                        __builder.AddAttribute(38, "aria-label", words);
                        // Each day gets its own inner list, nested inside that day's item of the
                        // outer list.
                        foreach (var s in day)
                        {
                            __builder.OpenElement(39, "li");
                            __builder.AddAttribute(40, "class", "fm-lv-shift");
                            __builder.OpenElement(41, "span");
                            __builder.AddAttribute(42, "class", "fm-lv-top");
                            __builder.OpenElement(43, "span");
                            __builder.AddAttribute(44, "class", "fm-lv-when");
                            __builder.AddContent(45, BlockRules.Span(s.Start, s.End));
                            __builder.CloseElement();
                            __builder.CloseElement();
                            __builder.AddMarkupContent(46, "\r\n                                    ");
                            __builder.OpenElement(47, "span");
                            __builder.AddAttribute(48, "class", "fm-lv-sline");
                            __builder.OpenElement(49, "span");
                            __builder.AddAttribute(50, "class", "fm-k");
                            __builder.AddContent(51, s.Kind);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(52, "\r\n                                        ");
                            __builder.OpenComponent<EvtaRel.UI.Components.DsChip>(53);
                            __builder.AddComponentParameter(54, "Label", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(s.Words));
                            // Shifts marked Stays get the warn tone; all others get the good tone.
                            __builder.AddComponentParameter(55, "Tone", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck(s.Stays ? "warn" : "good"));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
        }
        __builder.CloseElement();
    }
}
