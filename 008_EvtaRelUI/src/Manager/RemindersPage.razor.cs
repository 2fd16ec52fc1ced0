using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The whole-list page - every reminder the caller owns, not just the ones due.
/// </summary>
[Route(Route)]
[Layout(typeof(EvtaRel.UI.Shell.AppLayout))]
public class RemindersPage : ComponentBase
{
    public const string Route = "/reminders";

    /// `?do=new-reminder` starts the list with a new reminder being composed.
    [SupplyParameterFromQuery(Name = "do")]
    public string? DoQuery { get; set; }

    /// <summary>
    /// The page adds no logic of its own and hands the whole list to Reminders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "rm-page");
        __builder.OpenComponent<Reminders>(2);
        __builder.AddComponentParameter(3, "TitleId", "rm-page-title");
        // Only the exact value "new-reminder" starts a new reminder; a missing or other value of
        // do starts the plain list.
        __builder.AddComponentParameter(4, "StartNew", DoQuery == "new-reminder");
        __builder.CloseComponent();
        __builder.CloseElement();
    }
}
