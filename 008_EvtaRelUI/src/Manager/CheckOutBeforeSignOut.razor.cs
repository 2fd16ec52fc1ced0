using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace EvtaRel.UI.Manager;

/// <summary>
/// The prompt shown when a colleague signs out while still checked in. Checking out
/// closes the prompt and navigates to the row's route. The alt button signs out
/// without checking out.
/// </summary>
public class CheckOutBeforeSignOut : ComponentBase
{
    [Parameter] public ToDoListRow? Row { get; set; }
    [Parameter] public EventCallback OnClose { get; set; }
    [Parameter] public EventCallback OnSignOut { get; set; }

    [Inject] private NavigationManager Nav { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var row = Row;
        // With no row there is nothing to check out from, so nothing renders and the prompt stays
        // hidden.
        if (row is null)
        {
            return;
        }

        builder.OpenComponent<DsConfirm>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "Title", "You are still checked in");
        builder.AddComponentParameter(3, "Body", AttendancePromptRules.SignOutBody(row));
        builder.AddComponentParameter(4, "ConfirmLabel", "Check out");
        builder.AddComponentParameter(5, "CancelLabel", "Stay signed in");
        builder.AddComponentParameter(6, "AltLabel", "Sign out without checking out");
        builder.AddComponentParameter(7, "AltDanger", true);
        // The lambda captures the local row, so the confirm acts on the row this render showed
        // even if Row changes before the click.
        builder.AddComponentParameter(8, "OnConfirm", EventCallback.Factory.Create(this, () => CheckOutAsync(row)));
        builder.AddComponentParameter(9, "OnCancel", EventCallback.Factory.Create(this, OnClose));
        builder.AddComponentParameter(10, "OnAlt", EventCallback.Factory.Create(this, OnSignOut));
        // Keying on the row makes Blazor rebuild the prompt rather than reuse it when a different
        // row arrives, so a new check-in never inherits the old prompt's state.
        builder.SetKey(row.Key);
        builder.CloseComponent();
    }

    private async Task CheckOutAsync(ToDoListRow row)
    {
        // Close the prompt first so it isn't still rendered behind the page the
        // colleague checks out from.
        await OnClose.InvokeAsync();
        // Navigation stays inside the app without a full page load, so the signed-in session and
        // circuit survive.
        Nav.NavigateTo(row.Route, forceLoad: false);
    }
}
