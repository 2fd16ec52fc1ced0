using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components
{
    /// <summary>
    /// A pane head — a bold title, optional muted context, and optional right-aligned controls
    /// (search, a status legend behind an info tip, add-button).
    /// </summary>
    public partial class DsPaneHead : ComponentBase
    {
        /// <summary>The pane's title, rendered bold (e.g. <c>TEAMS</c>).</summary>
        [Parameter, EditorRequired] public string Title { get; set; } = string.Empty;
        /// <summary>Subtitle beside the title; rendered only when set.</summary>
        [Parameter] public string? Line { get; set; }
        /// <summary>Tooltip for the line.</summary>
        [Parameter] public string? LineTitle { get; set; }
        /// <summary>Right-aligned controls (search box, status legend, add button).</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }
    }
}
