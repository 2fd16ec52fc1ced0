namespace EvtaRel.UI.Manager;
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using EvtaRel.UI.Components;
/// <summary>
/// How the <see cref="DsDashCards"/> summary cards draw on the dashboard: Expanded
/// (every card's lines), Compact (one line of numbers) or Auto. One row of segments, the
/// same on the desktop and in the window.
/// </summary>
/// <remarks>
/// <code>
/// &lt;DashCardsSwitch Choice="@cardsChoice" OnChoose="e =&gt; ChooseCards(e)" /&gt;
/// </code>
/// </remarks>
public class DashCardsSwitch : ComponentBase
{
    /// <summary>The three choices, and what each one means.</summary>
    private static readonly IReadOnlyList<DsSegment.Option> Options = new[]
    {
        new DsSegment.Option("auto", "Auto", null,
            "Expanded when the cards fit with room below, compact when they do not"),
        new DsSegment.Option("full", "Expanded", null, "Show every card with its lines and rows"),
        new DsSegment.Option("compact", "Compact", null, "Show the cards as one line of numbers, for more room below"),
    };

    /// <summary>The current choice: auto, full or compact.</summary>
    [Parameter]
    public string Choice { get; set; } = "auto";

    /// <summary>Tells the caller which one this person chose.</summary>
    [Parameter, EditorRequired]
    public EventCallback<string> OnChoose { get; set; }

    /// <summary>
    /// Draws a single segmented control; the switch keeps no state of its own, so the shown choice
    /// changes only when the caller feeds the chosen value back into Choice.
    /// </summary>
    protected override void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        __builder.OpenComponent<DsSegment>(0);
        __builder.AddComponentParameter(1, "Options", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.Collections.Generic.IReadOnlyList<EvtaRel.UI.Components.DsSegment.Option>>(Options));
        __builder.AddComponentParameter(2, "Value", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<System.String>(Choice));
        // The segment's ValueChanged goes straight to OnChoose, so a pick reaches the caller as
        // the option key: "auto", "full" or "compact", never the display label.
        __builder.AddComponentParameter(3, "ValueChanged", Microsoft.AspNetCore.Components.CompilerServices.RuntimeHelpers.TypeCheck<Microsoft.AspNetCore.Components.EventCallback<System.String>>(Microsoft.AspNetCore.Components.EventCallback.Factory.Create<System.String>(this, this.OnChoose)));
        // With no visible heading, this label is the only name a screen reader gets for the row of
        // segments.
        __builder.AddComponentParameter(4, "AriaLabel", "Cards");
        __builder.CloseComponent();
    }
}
