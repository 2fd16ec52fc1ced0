using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Components
{
    /// <summary>
    /// The framed bar that tops a browsable list.
    /// <para>
    /// The bar renders, in order, the leading <see cref="Before"/> content,
    /// a search box (only when <c>SearchChanged</c> has a handler, otherwise a
    /// gap), the trailing <see cref="ChildContent"/>, and an info tip when
    /// <see cref="About"/> is set. The parent owns the state of the controls it
    /// passes in; the styling lives in CSS.
    /// </para>
    /// </summary>
    public partial class DsListBar : ComponentBase
    {
        /// <summary>Fires with the search text when the user types in the box; the box is only shown when this has a handler.</summary>
        [Parameter] public EventCallback<string> SearchChanged { get; set; }
        /// <summary>The search box's text.</summary>
        [Parameter] public string Search { get; set; } = string.Empty;
        /// <summary>Placeholder text in the search box (defaults to "Search").</summary>
        [Parameter] public string Placeholder { get; set; } = "Search";
        /// <summary>Content for the left control strip (e.g. a team or status scope menu).</summary>
        [Parameter] public RenderFragment? Before { get; set; }
        /// <summary>Content for the right control strip (e.g. sort controls).</summary>
        [Parameter] public RenderFragment? ChildContent { get; set; }
        /// <summary>Optional "what is this list?" copy; renders an info tip when set.</summary>
        [Parameter] public string? About { get; set; }
        /// <summary>Accessible label for the about tip (defaults to "About this list").</summary>
        [Parameter] public string? AboutLabel { get; set; }
        /// <summary>Marks the bar with <c>data-card="1"</c> for card styling.</summary>
        [Parameter] public bool Card { get; set; }
        /// <summary>Extra CSS classes for the bar's container element.</summary>
        [Parameter] public string? Class { get; set; }
    }
}
