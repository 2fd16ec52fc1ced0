/*
 * Renders one decision control for a Tidy row, chosen by Job, and writes the user's pick straight
 * into the Answer object it was given. Every change handler goes through Set, which mutates Answer
 * and then raises Changed so the parent can re-render. Pool rows get the Pool/Assigned segment
 * followed by the office select, Assign and Reassign get only the office select, Settle gets a
 * select built from the row's own options, and every other job gets the Merge/Keep-both segment.
 */
using Raldalio.Application.DTOs.Property;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;


namespace EvtaRel.UI.Property;

/// <summary>The decision row's control for Tidy's sections: the office select for the assign
/// decisions, the Pool/Assigned segment followed by the office select, a settle pick off the row's
/// options, anything else the Merge/Keep-both segment for the duplicate candidates.</summary>
public class PropTidyRowControls : ComponentBase
{
    /// <summary>
    /// Shared across all instances; the "pool" and "assigned" values are the strings the Pool case
    /// maps to and from Answer.IsPool.
    /// </summary>
    private static readonly IReadOnlyList<DsSegment.Option> PoolOptions =
    [
        new("pool",     "Pool"),
        new("assigned", "Assigned"),
    ];
    private static readonly IReadOnlyList<DsSegment.Option> MergeOptions =
    [
        new("merge", "Merge"),
        new("keep",  "Keep both"),
    ];

    [Parameter, EditorRequired] public PropertyTidyJob Job { get; set; }
    [Parameter, EditorRequired] public PropertyTidyRowDto Row { get; set; }
    [Parameter, EditorRequired] public PropertyTidyAnswer Answer { get; set; }
    /// <summary>The office options the assign pick settles for, the row's suggested office first.</summary>
    [Parameter, EditorRequired] public IReadOnlyList<PropertyOfficeDto> Offices { get; set; } = Array.Empty<PropertyOfficeDto>();
    /// <summary>Fires after any change to the decision, so the tab can re-render.</summary>
    [Parameter] public EventCallback Changed { get; set; }

    /// <summary>
    /// Sequence numbers are fixed per source position, so each branch and the office fragment use
    /// their own range, and a loop reuses the same numbers on every pass; renumbering changes how
    /// the renderer diffs these frames.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        switch (Job)
        {
            case PropertyTidyJob.Pool:
                __builder.OpenComponent<DsSegment>(0);
                __builder.AddComponentParameter(1, "Options", PoolOptions);
                __builder.AddComponentParameter(2, "Small", true);
                // A null IsPool leaves both segments unselected; true shows "pool" and false shows
                // "assigned".
                __builder.AddComponentParameter(3, "Value", Answer.IsPool is bool pool ? (pool ? "pool" : "assigned") : null);
                // Any value other than "pool" stores false, so "assigned" maps to false.
                __builder.AddComponentParameter(4, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Set(() => Answer.IsPool = v == "pool")));
                __builder.AddComponentParameter(5, "AriaLabel", "Pool or assigned for " + Row.Title);
                __builder.CloseComponent();
                __builder.AddContent(6, OfficeSelect);
                break;
            case PropertyTidyJob.Assign:
            case PropertyTidyJob.Reassign:
                __builder.AddContent(7, OfficeSelect);
                break;
            case PropertyTidyJob.Settle:
                __builder.OpenElement(8, "select");
                __builder.AddAttribute(9, "class", "pt-inp");
                __builder.AddAttribute(10, "aria-label", "Settle " + Row.Title);
                // A null Value renders as "" so the "Settle as…" placeholder shows as selected.
                __builder.AddAttribute(11, "value", Answer.Value ?? "");
                __builder.AddAttribute(12, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => Set(() => Answer.Value = e.Value?.ToString())));
                __builder.OpenElement(13, "option");
                __builder.AddAttribute(14, "value");
                __builder.AddMarkupContent(15, "Settle as…");
                __builder.CloseElement();
                foreach (var option in Row.Options)
                {
                    __builder.OpenElement(16, "option");
                    __builder.AddAttribute(17, "value", option.Value);
                    __builder.AddContent(18, option.Label);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                break;
            default:
                __builder.OpenComponent<DsSegment>(19);
                __builder.AddComponentParameter(20, "Options", MergeOptions);
                __builder.AddComponentParameter(21, "Small", true);
                // A null Value leaves neither Merge nor Keep both selected.
                __builder.AddComponentParameter(22, "Value", Answer.Value);
                __builder.AddComponentParameter(23, "ValueChanged", EventCallback.Factory.Create<string>(this, v => Set(() => Answer.Value = v)));
                __builder.AddComponentParameter(24, "AriaLabel", Row.Title);
                __builder.CloseComponent();
                break;
        }
    }

    /// <summary>
    /// The change runs before Changed is invoked, so the parent re-renders against the updated
    /// Answer; the callback's task is returned so the event handler awaits it.
    /// </summary>
    private Task Set(Action change) { change(); return Changed.InvokeAsync(); }

    /// <summary>The office select of the assign decisions, also shown after the pool decision's
    /// segment.</summary>
    private RenderFragment OfficeSelect => __builder2 =>
    {
        __builder2.OpenElement(25, "select");
        __builder2.AddAttribute(26, "class", "pt-inp");
        __builder2.AddAttribute(27, "aria-label", "Office for " + Row.Title);
        // Value is string, the nullable int rendered as the string the select expects, null as "".
        __builder2.AddAttribute(28, "value", Answer.OfficeId?.ToString() ?? "");
        // Blank, unparsable, zero and negative values all clear the pick: "" gives null, "0" gives
        // null, "12" gives 12.
        __builder2.AddAttribute(29, "onchange", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.ChangeEventArgs>(this, (Microsoft.AspNetCore.Components.ChangeEventArgs e) => Set(() => Answer.OfficeId = int.TryParse(e.Value?.ToString(), out int v) && v > 0 ? v : null)));
        __builder2.OpenElement(30, "option");
        __builder2.AddAttribute(31, "value");
        __builder2.AddContent(32, "Pick an office");
        __builder2.CloseElement();
        // OrderBy is stable, so the suggested office moves to the front while the rest keep their
        // Offices order; if no office matches SuggestedOfficeId the order is unchanged.
        foreach (var o in Offices.OrderBy(o => o.Id == Row.SuggestedOfficeId ? 0 : 1))
        {
            __builder2.OpenElement(33, "option");
            __builder2.AddAttribute(34, "value", o.Id);
            __builder2.AddContent(35, o.Name);
            __builder2.CloseElement();
        }
        __builder2.CloseElement();
    };
}
