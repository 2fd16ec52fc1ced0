/*
 * Renders the staff stints of one house as a grid, where each column gives a row's plain value for
 * filtering and sorting and some columns add their own cell rendering. Names open the person's
 * profile by navigation, but only when the row is openable. Phone and email cells pass their value
 * to the injected contact launcher. When the launcher reports failure, _note gets a message
 * repeating the raw number or address, and a later success clears it. Clicks on these buttons stop
 * propagating, so enclosing handlers do not also fire.
 */
namespace EvtaRel.UI.Residential;

using System.Globalization;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

using static Raldalio.Client.Residential.ResidentialCentreRules;

// Staff on one house.
public partial class HouseStaffPane
{
    /// <summary>
    /// House also supplies Today, which the end column uses to say how far off each end date is.
    /// </summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; } = default!;

    [Parameter] public EventCallback<(string Kind, int Id)> OnOpen { get; set; }

    [Inject] private IContactLauncher Contact { get; set; } = default!;
    [Inject] private NavigationManager Nav { get; set; } = default!;

    /// <summary>
    /// Set only by ReachAsync: null after a successful launch, otherwise a message carrying the
    /// number or address so it can be used by hand.
    /// </summary>
    private string? _note;

    /// <summary>
    /// Expression-bodied, so a new column array is built on every read. Kind reads "Contractor · "
    /// plus the company, or just "Contractor" when the company is null. Status shows "Starting"
    /// only for Upcoming rows, with a "From" day below when a start date exists, and "Here now" for
    /// every other state. Rows with no end sort on "9999", which under ordinal comparison comes
    /// after every yyyy-MM-dd key with a year below 9999.
    /// </summary>
    private IReadOnlyList<GridColumn<StintRowDto>> _columns => new[]
    {
        new GridColumn<StintRowDto>
        {
            Key = "name", Label = "Name", Noun = "person", Width = "minmax(170px,1fr)",
            Groupable = false, Value = r => r.Name,
            Sub = r => r.Position,
            // Not openable: plain text, not a dead link.
            Render = r => r.Openable ? Person(r.Name, r.Position, r.UserId) : Two(r.Name, r.Position),
        },
        new GridColumn<StintRowDto>
        {
            Key = "kind", Label = "Kind", Noun = "kind", Width = "minmax(130px,0.6fr)",
            Filter = true, Groupable = true, FilterSection = "What", Value = r => r.Contractor ? $"Contractor{(r.Company is null ? "" : $" · {r.Company}")}" : "Staff",
        },
        new GridColumn<StintRowDto>
        {
            Key = "phone", Label = "Work phone", Noun = "phone", Width = "minmax(130px,0.7fr)",
            Mono = true, Sortable = false, Groupable = false, Value = r => r.Phone ?? "",
            Render = r => r.Phone is null ? Muted("Not recorded") : Reach(r.Phone, r.Name, true),
        },
        new GridColumn<StintRowDto>
        {
            Key = "email", Label = "Work email", Noun = "email", Width = "minmax(200px,1fr)",
            Sortable = false, Groupable = false, Value = r => r.Email ?? "",
            Render = r => r.Email is null ? Muted("Not recorded") : Reach(r.Email, r.Name, false),
        },
        new GridColumn<StintRowDto>
        {
            Key = "also", Label = "Also at", Noun = "house", Width = "minmax(110px,0.6fr)",
            Groupable = false, Value = r => string.Join(", ", r.AlsoAt),
            Render = r => r.AlsoAt.Count is 0 ? Muted("Only here") : Two(string.Join(", ", r.AlsoAt), null),
        },
        new GridColumn<StintRowDto>
        {
            Key = "end", Label = "Ends here", Noun = "end", Width = "minmax(120px,0.6fr)",
            Groupable = false,
            Value = r => r.EndDate is { } e ? Day(e) : "",
            SortValue = r => r.EndDate is { } e ? Sortable(e) : "9999",
            Render = r => r.EndDate is { } e ? Two(Day(e), RelativeDays(e, House.Today)) : Muted("No end set"),
        },
        new GridColumn<StintRowDto>
        {
            Key = "group", Label = "Status", Noun = "status", Width = "minmax(110px,0.5fr)",
            Filter = true, Groupable = true, FilterSection = "Status", Value = r => r.State is StintState.Upcoming ? "Starting" : "Here now",
            Sub = r => r.State is StintState.Upcoming && r.StartDate is { } s ? $"From {Day(s)}" : null,
        },
        GridColumn<StintRowDto>.RecordId(r => r.Id),
    };

    /// <summary>
    /// Short forwards so the column lambdas can reach the shared cell fragments by brief names.
    /// </summary>
    private static RenderFragment Two(string top, string? sub, string? tone = null) => ResidentialCentre.Two(top, sub, tone);
    private static RenderFragment Muted(string text) => ResidentialCentre.Muted(text);

    // The end is sorted on its true date, not its day label.
    private static string Sortable(DateTime d) => d.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);

    /// <summary>
    /// Builds a two-line cell: a button with the name that navigates to the profile route for
    /// personId, then the position beneath it.
    /// </summary>
    private RenderFragment Person(string name, string? sub, int personId) => __b2 =>
    {
        // The integers are render-tree sequence numbers, and each call site keeps its own fixed
        // number so the renderer can match elements between renders.
        __b2.OpenElement(16, "span"); __b2.AddAttribute(17, "class", "rs-two");
        __b2.OpenElement(18, "button");
        __b2.AddAttribute(19, "type", "button");
        __b2.AddAttribute(20, "class", "rs-link rs-left rs-person");
        __b2.AddAttribute(21, "title", $"Open {name}'s profile");
        __b2.AddAttribute(22, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => Nav.NavigateTo(Raldalio.Client.Residential.HouseFlows.ProfileRoute(personId))));
        // Without this, the click would also bubble to any enclosing element's onclick handler.
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__b2, 23, "onclick", true);
        __b2.AddContent(24, name);
        __b2.CloseElement();
        // A null or empty sub leaves only the button inside the span.
        if (!string.IsNullOrEmpty(sub)) { __b2.OpenElement(25, "span"); __b2.AddAttribute(26, "class", "rs-two-s"); __b2.AddContent(27, sub); __b2.CloseElement(); }
        __b2.CloseElement();
    };

    // One link: clicking it calls or mails.
    private RenderFragment Reach(string value, string name, bool ring) => __b2 =>
    {
        __b2.OpenElement(28, "button");
        __b2.AddAttribute(29, "type", "button");
        __b2.AddAttribute(30, "class", "rs-link rs-left");
        // ring picks the verb, with true giving "Call" and false giving "Email". The aria label
        // also adds the value itself.
        __b2.AddAttribute(31, "title", $"{(ring ? "Call" : "Email")} {name}");
        __b2.AddAttribute(32, "aria-label", $"{(ring ? "Call" : "Email")} {name}, {value}");
        __b2.AddAttribute(33, "onclick", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, () => ReachAsync(value, ring)));
        Microsoft.AspNetCore.Components.Web.WebRenderTreeBuilderExtensions.AddEventStopPropagationAttribute(__b2, 34, "onclick", true);
        __b2.AddContent(35, value);
        __b2.CloseElement();
    };

    private async Task ReachAsync(string value, bool ring)
    {
        // ring chooses which launcher method runs, and a true result means an app accepted the
        // request.
        var ok = await (ring ? Contact.CallAsync(value) : Contact.EmailAsync(value));
        // On failure the value is repeated, so the user can still reach the person without an app.
        _note = ok ? null
            : ring ? $"No calling app on this computer. The number is {value}."
                   : $"No email app on this computer. The address is {value}.";
    }
}
