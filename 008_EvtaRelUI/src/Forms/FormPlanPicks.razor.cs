/*
 * Loads a client's plans once per client id and shows them as chip buttons, and clicking a chip
 * passes its text to Picked. OnParametersSetAsync builds the list: at most one MyPlan entry, the
 * newest by livened or completed date, followed by each distinct open risk plan title. The render
 * draws nothing until that list has entries. A failed read leaves the list empty, so no chips
 * appear.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms;

/// <summary>
/// The client's plans the typist may quote: the latest MyPlan, and the open risk plans.
/// <para>Each is offered as a chip; picking one hands its text over. Nothing is sent until someone
/// picks.</para></summary>
public class FormPlanPicks : ComponentBase
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private List<string> _picks = new();
    /// <summary>
    /// The client id the picks were last built for. A reload happens only when ClientId differs
    /// from it, including a change to null, which clears the chips.
    /// </summary>
    private int? _readFor;

    [Parameter] public int? ClientId { get; set; }
    [Parameter] public EventCallback<string> Picked { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Nothing is rendered, not even the wrapper, while there are no picks: before loading,
        // with no client, or after a failed read.
        if (_picks.Count == 0) return;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ds-ins");
        builder.AddAttribute(2, "role", "group");
        builder.AddAttribute(3, "aria-label", "The client's plans");
        builder.AddMarkupContent(4, "<span class=\"ds-ins-l\">The client's plans</span>\n        ");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "ds-chips");
        foreach (var pick in _picks)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "ds-chip");
            builder.AddAttribute(10, "title", $"Add “{pick}” to the answer");
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Picked.InvokeAsync(pick)));
            builder.AddContent(12, pick);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        if (ClientId == _readFor) return;
        _readFor = ClientId;
        // Cleared before the await, so chips from the previous client never show while the new
        // client's plans load.
        _picks = new List<string>();
        if (ClientId is not { } clientId) return;
        try
        {
            var plans = await Api.GetClientPlanAsync(clientId);
            // Newest first by Livened, else Completed. For example, plan A livened in March and
            // plan B never livened but completed in May sort as B, then A.
            var mine = plans.History
                .Where(h => h.TypeDisplay.Contains("MyPlan", StringComparison.OrdinalIgnoreCase))
                .OrderByDescending(h => h.Livened ?? h.Completed)
                .FirstOrDefault();
            if (mine is not null)
                _picks.Add($"MyPlan · {mine.TypeDisplay}, {(mine.Livened ?? mine.Completed)!.Value.ToString("d MMM yyyy", System.Globalization.CultureInfo.InvariantCulture)}");
            // A risk is open when it has no resolved reason. Blank titles are skipped and Distinct
            // drops repeated titles, since the chip text is all that is handed over.
            _picks.AddRange(plans.Risks.Values
                .Where(r => string.IsNullOrWhiteSpace(r.ResolvedReason) && !string.IsNullOrWhiteSpace(r.Title))
                .Select(r => $"Risk plan · {r.Title}")
                .Distinct());
        }
        catch (Exception) { /* this form may be used by someone who cannot read them */ }
    }
}
