using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Forms.Phone;

#pragma warning disable BL0007

/// <summary>
/// The client's plans, offered as buttons. One click raises
/// <see cref="Picked"/> with the plan chosen.
/// </summary>
public partial class PfPlanPicks : ComponentBase
{
    [Inject]
    private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The client. Only the client's own plans are offered.
    /// </summary>
    [Parameter]
    public int? ClientId { get; set; }

    /// <summary>
    /// The heading the picks stand to, named to the requirement they fill.
    /// </summary>
    [Parameter]
    public string Label { get; set; } = string.Empty;

    /// <summary>
    /// True while the picks are not to be clicked.
    /// </summary>
    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Raised with the pick the writer chose.
    /// </summary>
    [Parameter]
    public EventCallback<string> Picked { get; set; }

    private IReadOnlyList<string> _picks = Array.Empty<string>();
    private int? _readFor;

    /// <inheritdoc />
    protected override async Task OnParametersSetAsync()
    {
        // Parameters are set again on every parent render, so the plans are read only when the
        // client changes; a repeat of the same client, null included, keeps the picks already
        // shown.
        if (ClientId == _readFor)
        {
            return;
        }

        _readFor = ClientId;
        // Old picks are cleared before the read so a new client never shows another client's plans
        // while its own are loading.
        _picks = Array.Empty<string>();

        if (ClientId is not int relation)
        {
            return;
        }

        try
        {
            ClientPlanReadDto plans = await Api.GetClientPlanAsync(relation);

            // The client may have changed again while the plans were being read.
            if (_readFor == relation)
            {
                // Only the latest client's plans are kept; a reply for a client left behind is
                // dropped.
                _picks = PfRules.PlanPicks(plans);
            }
        }
        catch (Exception)
        {
            // A plan could not be read.
        }
    }

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder b)
    {
        // With no client, no plans, or a failed read, nothing at all is drawn, not even the
        // heading.
        if (_picks.Count == 0)
        {
            return;
        }

        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "pf-picks");
        b.AddAttribute(2, "role", "group");
        b.AddAttribute(3, "aria-label", "Add one of the client's plans to " + Label);
        b.AddMarkupContent(4,
            "<span class=\"pf-meta\">The client's plans:</span>");

        foreach (string pick in _picks)
        {
            // Every button shares the same sequence numbers, which the loop allows because each
            // pass opens and closes the same element shape.
            b.OpenElement(5, "button");
            b.AddAttribute(6, "type", "button");
            b.AddAttribute(7, "class", "pf-pick-chip");
            b.AddAttribute(8, "disabled", Disabled);
            b.AddAttribute(9, "aria-label", "Add " + pick + " to the answer");
            // The lambda captures this pass's pick, so each button raises the plan it shows.
            b.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(
                this, () => Picked.InvokeAsync(pick)));
            b.AddContent(11, pick);
            b.CloseElement();
        }

        b.CloseElement();
    }
}
