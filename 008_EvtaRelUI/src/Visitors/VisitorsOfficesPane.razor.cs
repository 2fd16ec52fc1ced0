using EvtaRel.UI.Components;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Visitors;
using Raldalio.Client.Visitors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Visitors;

/// <summary>
/// The visitor offices pane, the control's grid of offices and their kiosk setup, its data grid
/// and the drawer that opens one of its rows. The control owns the offices and the rows in
/// flight, the pane is the grid over a list it owns nothing of and a drawer bound to the row
/// open.
/// </summary>
public class VisitorsOfficesPane : ComponentBase
{
    /// <summary>
    /// The offices, nullable while they are still being read so the pane can show that they are
    /// loading until they have landed, then a list, empty when there are none.
    /// </summary>
    [Parameter] public List<VisitorOfficeDto>? Offices { get; set; }

    /// <summary>Why the offices did not load, shown in place.</summary>
    [Parameter] public string? Failure { get; set; }

    /// <summary>Fires when the offices are asked to load again.</summary>
    [Parameter] public EventCallback OnRetry { get; set; }

    /// <summary>The office whose setup the pane shows, or none for the list.</summary>
    [Parameter] public int? Editing { get; set; }

    /// <summary>Fires when the pane opens or closes an office's setup, so the page owns which office is open.</summary>
    [Parameter] public EventCallback<int?> EditingChanged { get; set; }

    /// <summary>Relays the drawer's notice of a change to the page.</summary>
    [Parameter] public EventCallback<string?> OnChanged { get; set; }

    /// <summary>The roles the drawer offers for an office.</summary>
    [Parameter] public List<RoleNameDto> Roles { get; set; } = new();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Failure is checked before Offices, so an error replaces the grid even when an older list
        // is still held, and the early return also drops any open drawer.
        if (Failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "The offices did not load");
            builder.AddComponentParameter(2, "Message", failure);
            // The retry button goes into the error's ChildContent slot. Its sequence numbers carry
            // on from the outer builder's so every number in this method stays unique.
            builder.AddAttribute(3, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(4, "button");
                retry.AddAttribute(5, "class", "pctl");
                retry.AddAttribute(6, "type", "button");
                retry.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRetry));
                retry.AddContent(8, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
            return;
        }

        // Null means the offices are still loading. An empty list falls through to the grid, which
        // shows EmptyTitle and EmptyNote.
        if (Offices == null)
        {
            builder.OpenComponent<DsStateLoading>(9);
            builder.AddComponentParameter(10, "Label", "Reading the offices");
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "class", "vi-gridslot");
        builder.OpenComponent<DsDataGrid<VisitorOfficeDto>>(13);
        builder.AddComponentParameter(14, "StateKey", "visitors.offices");
        builder.AddComponentParameter(15, "Toolbar", GridToolbar.Full);
        builder.AddComponentParameter(16, "Columns", Columns);
        // The grid takes IReadOnlyList, so the list is passed as that view and not copied.
        builder.AddComponentParameter(17, "Rows", (IReadOnlyList<VisitorOfficeDto>)Offices);
        // Rows are keyed by office id so the grid keeps its row state matched to the same office
        // across re-renders.
        builder.AddComponentParameter(18, "RowKey", (Func<VisitorOfficeDto, object>)(r => r.Id));
        builder.AddComponentParameter(19, "SearchPlaceholder", "Search an office");
        builder.AddComponentParameter(20, "InitialSort", new GridSort("name", false));
        builder.AddComponentParameter(21, "OnRowClick",
            EventCallback.Factory.Create<VisitorOfficeDto>(this, r => EditingChanged.InvokeAsync(r.Id)));
        builder.AddComponentParameter(22, "CountNoun", new GridCountNoun("office", "offices"));
        builder.AddComponentParameter(23, "Note", "Click an office to set it up.");
        builder.AddComponentParameter(24, "EmptyTitle", "No offices yet");
        builder.AddComponentParameter(25, "EmptyNote", "Add an office to set up its kiosk.");
        builder.CloseComponent();
        builder.CloseElement();

        // Editing can name an office that is not in the list. FirstOrDefault then hands the drawer
        // a null Office.
        if (Editing is int editing)
        {
            builder.OpenComponent<VisitorOfficeDrawer>(26);
            builder.AddComponentParameter(27, "Office", Offices.FirstOrDefault(o => o.Id == editing));
            builder.AddComponentParameter(28, "Roles", Roles);
            builder.AddComponentParameter(29, "OnClose",
                EventCallback.Factory.Create(this, () => EditingChanged.InvokeAsync(null)));
            builder.AddComponentParameter(30, "OnChanged",
                EventCallback.Factory.Create<(string, bool)>(this, ChangedAsync));
            // Keying by office id makes moving from one office to another build a fresh drawer
            // instead of reusing the previous office's state.
            builder.SetKey(editing);
            builder.CloseComponent();
        }
    }

    /// <summary>
    /// The pane relays the office its drawer saved, whether that is a change of its own or the
    /// drawer's close, since close saves first too. Where the change closes the drawer, the
    /// office is closed first, then the notice goes on to the page.
    /// </summary>
    private async Task ChangedAsync((string Change, bool Close) change)
    {
        // InvokeAsync with no argument sends default(int?), which is null and closes the office.
        // The close goes out before the notice, so the page hears the office closed before it
        // handles the change.
        if (change.Close) await EditingChanged.InvokeAsync();
        await OnChanged.InvokeAsync(change.Change);
    }

    /// <summary>The office grid's columns.</summary>
    private IReadOnlyList<GridColumn<VisitorOfficeDto>> Columns => new[]
    {
        new GridColumn<VisitorOfficeDto>
            { Key = "name", Label = "Office", Width = "minmax(170px,1.2fr)", Noun = "office", Value = r => r.Name },
        new GridColumn<VisitorOfficeDto>
        {
            Key = "open", FilterSection = "Status", Label = "Status", Width = "minmax(110px,0.5fr)", Filter = true,
            Noun = "status", Value = r => r.IsActive ? "Open for visitors" : "Closed",
        },
        // How many people can be visited at the office.
        new GridColumn<VisitorOfficeDto>
        {
            Key = "hosts", Label = "Can be visited", Width = "minmax(120px,0.6fr)", Noun = "count",
            Groupable = false,
            Value = r => r.HostCount == 1 ? "1 person" : $"{r.HostCount:N0} people",
            SortValue = r => r.HostCount,
        },
        new GridColumn<VisitorOfficeDto>
        {
            Key = "password", FilterSection = "Status", Label = "Kiosk password", Width = "minmax(120px,0.6fr)",
            Filter = true, Noun = "password", Value = r => r.HasKioskPassword ? "Set" : "Not set",
        },
        new GridColumn<VisitorOfficeDto>
        {
            Key = "reminder", Label = "End of day", Width = "minmax(130px,0.6fr)", Noun = "reminder",
            Tone = "muted", Value = r => VisitorOfficeForm.ReminderLine(r.ReminderAt),
        },
        // The office's reception, blank where none is set.
        new GridColumn<VisitorOfficeDto>
        {
            Key = "reception", Label = "Reception", Width = "minmax(150px,0.8fr)", Noun = "reception",
            Value = r => r.ReceptionName ?? "",
        },
        new GridColumn<VisitorOfficeDto>
        {
            Key = "kiosks", Label = "Kiosks", Width = "minmax(90px,0.4fr)", Noun = "count", Groupable = false,
            Value = r => r.Kiosks.Count.ToString("N0"), SortValue = r => r.Kiosks.Count,
        },
        new GridColumn<VisitorOfficeDto>
        {
            Key = "onsite", Label = "On site", Width = "minmax(90px,0.4fr)", Noun = "count", Groupable = false,
            Value = r => r.OnSiteCount.ToString("N0"), SortValue = r => r.OnSiteCount,
        },
        GridColumn<VisitorOfficeDto>.RecordId(r => r.Id),
    };
}
