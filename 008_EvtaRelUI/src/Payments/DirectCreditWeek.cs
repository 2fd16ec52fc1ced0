/*
 * Shows the organisation's direct credit week as a two-option segment and saves a new pick through
 * the API. A change from the segment goes to SetAsync, which parses the picked value, calls
 * SetPayWeekAsync, then writes the week into the shared Data object and raises OnSaved. Any
 * exception is turned into a message for OnFailed.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Payments;

/// <summary>
/// Which week of the fortnight direct credits go out in, 1 or 2, and the switch that sets it for
/// the organisation. A save is reported through <see cref="OnSaved"/>, a failure through
/// <see cref="OnFailed"/> with what to tell the person.
/// </summary>
public class DirectCreditWeek : ComponentBase
{
    private static readonly IReadOnlyList<DsSegment.Option> Weeks =
        [new("1", "Week 1"), new("2", "Week 2")];

    [Parameter, EditorRequired] public AdminDashboardDto Data { get; set; } = null!;

    [Parameter] public EventCallback OnSaved { get; set; }

    [Parameter] public EventCallback<string> OnFailed { get; set; }

    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    private bool _busy;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "span");
        builder.AddAttribute(1, "class", "dc-week");
        builder.AddAttribute(2, "title", "The week of the fortnight that direct credits are paid in");
        builder.AddMarkupContent(3, "<span class=\"tm-k\">Direct credit week</span>");
        builder.OpenComponent<DsSegment>(4);
        builder.AddComponentParameter(5, "Options", Weeks);
        // The week is passed as text so that it matches the "1" and "2" option values.
        builder.AddComponentParameter(6, "Value", Data.PayWeek.ToString());
        builder.AddComponentParameter(7, "ValueChanged", EventCallback.Factory.Create<string>(this, SetAsync));
        builder.AddComponentParameter(8, "AriaLabel", "Direct credit week");
        builder.CloseComponent();
        builder.CloseElement();
    }

    private async Task SetAsync(string value)
    {
        // Returns without calling the API for a value that is not a number, for the week already
        // held, or while a save is running. A second pick during a save is dropped, not queued.
        if (_busy || !int.TryParse(value, out var week) || week == Data.PayWeek) return;
        _busy = true;
        try
        {
            await Api.SetPayWeekAsync(week);
            // Data.PayWeek is updated only after the call returns, so a failed save leaves it at
            // the old week.
            Data.PayWeek = week;
            await OnSaved.InvokeAsync();
        }
        catch (Exception ex)
        {
            await OnFailed.InvokeAsync("The direct credit week was not changed: " + ex.Message);
        }
        finally { _busy = false; }
    }
}
