/*
 * Handles the Up next pins and the per-row menu. OnPinsChanged is subscribed to Pins.Changed in
 * OnInitializedAsync and rebuilds the columns on the renderer's dispatcher. TogglePinAsync saves
 * one pin and reports a failure in _notSaved. RowMenu gives non-work rows no menu, gives clearing
 * rows Clear followed by the pin entries, and gives other rows the pin entries with Dismiss and
 * Followed up placed ahead of them.
 */
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Core.Manager;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Manager;

// The row menu and the Up next pins.
public partial class ToDoListCentre
{
    private void OnPinsChanged()
    {
        // The change can come from outside this component's render cycle, so the work is posted
        // through InvokeAsync and the task is discarded, leaving the event handler to return at
        // once.
        _ = InvokeAsync(() =>
        {
            BuildColumns();
            StateHasChanged();
        });
    }

    private async Task TogglePinAsync(ToDoListRow row)
    {
        // A null result means the pin saved. Any other value is a message explaining why it did
        // not.
        string? failure = await Pins.ToggleAsync(Api, row.Key);
        if (failure is not null)
        {
            // The banner keeps this message until OpenAsync or ClearAsync resets _notSaved.
            _notSaved = "The pin did not save. " + failure;
        }
        StateHasChanged();
    }

    /// <summary>
    /// Pin or unpin, where the row may be pinned at all.
    /// </summary>
    private IReadOnlyList<GridMenuItem> PinMenu(ToDoListRow row) =>
        !Pins.Offers(row.Key)
            ? Array.Empty<GridMenuItem>()
            : Pins.IsPinned(row.Key)
            ? new[]
            {
                new GridMenuItem("Unpin from Up next", () => TogglePinAsync(row))
            }
            : new[]
            {
                new GridMenuItem("Pin to Up next", () => TogglePinAsync(row))
            };

    private IReadOnlyList<GridMenuItem> RowMenu(ToDoListRow row)
    {
        if (!ToDoListRows.IsWork(row))
        {
            return Array.Empty<GridMenuItem>();
        }
        // A clearing row gets Clear and its pin entries only. The follow-up and dismiss checks
        // below never run for it.
        if (ToDoListRows.Clears(row))
        {
            var clear = new GridMenuItem(
                "Clear",
                () => InvokeAsync(() => ClearAsync(row)));
            IReadOnlyList<GridMenuItem> pin = PinMenu(row);
            // The array is sized 1 plus the pin entries. For example, a pinned row gives Clear
            // followed by "Unpin from Up next", and a row the pins do not offer gives Clear alone.
            var items = new GridMenuItem[1 + pin.Count];
            int k = 0;
            items[k] = clear;
            k++;
            foreach (GridMenuItem item in pin) { items[k] = item; k++; }
            return items;
        }
        // A copy is made into a List, because PinMenu can return a shared empty array and Insert
        // needs a list.
        var menu = PinMenu(row).ToList();
        if (UrgentToDoListRows.FollowsUp(row))
        {
            menu.Insert(0, new GridMenuItem(
                "Followed up…",
                () => InvokeAsync(() => AskFollowUp(row))));
        }
        if (ToDoListRows.Dismisses(row))
        {
            // Dismiss is inserted at index 0 after Followed up, so a row with both actions lists
            // Dismiss first, then Followed up, then the pin entry.
            menu.Insert(0, new GridMenuItem(
                "Dismiss…",
                () => InvokeAsync(() => AskDismiss(row))));
        }
        return menu;
    }
}
