/*
 * Shows a dialog where the user ticks houses and residents of a roster, then turns those ticks
 * into a pick for the parent. OnInitialized flattens the roster into tick items and house groups,
 * and seeds the ticked set from the incoming Picked. The tick list reports each change back into
 * _ticked. The footer wording and the Show button both derive the pick from _ticked through
 * Result. Houses use negated place ids and residents use client ids, so one integer set holds both
 * kinds.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Residential;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>Dialog for picking which houses and residents of a roster to show.
/// Ticking a house ticks its residents, or residents can be picked one by one.
/// A house item's negative <c>PlaceId</c> can never collide with a resident's
/// positive <c>ClientId</c>.</summary>
public class HouseRosterPicker : ComponentBase
{
    /// <summary>
    /// The dialog's FocusId and the tick list's SearchId both get this value, so they stay matched.
    /// </summary>
    private const string SearchId = "rs-pick-q";

    [Parameter, EditorRequired] public ApptHouseRosterDto Roster { get; set; }

    private string Title => Roster.IsSite ? "Houses and residents on this roster"
                                          : "Residents on this roster";
    /// <summary>
    /// Maps a place into item ids by negation; for example, place 7 becomes item -7. OnInitialized
    /// and Result undo it with a second negation.
    /// </summary>
    private static int PlaceItem(int placeId) => -placeId;

    /// <summary>What the grid should show ticked. Everything, for the
    /// first run.</summary>
    [Parameter] public HouseRosterPick.Picked Picked { get; set; } = HouseRosterPick.Picked.All;

    private List<TickGroup> _groups = new();
    private List<TickItem> _items = new();
    /// <summary>
    /// Holds item ids, not place ids: negative entries are houses and positive ones are residents.
    /// </summary>
    private HashSet<int> _ticked = new();

    /// <summary>Raised with the pick when Show is pressed.</summary>
    [Parameter] public EventCallback<HouseRosterPick.Picked> OnApply { get; set; }

    /// <summary>Closing hands control back without applying anything.</summary>
    [Parameter] public EventCallback OnClose { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // With no groups, either on a non-site roster or when no place has a HouseId, the dialog
        // stays narrow and the labels mention residents only.
        var hasGroups = _groups.Count > 0;

        builder.OpenComponent<DsDialog>(0);
        builder.AddComponentParameter(1, "Open", true);
        builder.AddComponentParameter(2, "Title", Title);
        builder.AddComponentParameter(3, "Sub", "Tick a house to tick its residents, or pick residents one by one. Cover is still counted across the whole site.");
        builder.AddComponentParameter(4, "Wide", hasGroups);
        builder.AddComponentParameter(5, "FocusId", SearchId);
        builder.AddComponentParameter(6, "OnClose", EventCallback.Factory.Create(this, OnClose));
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenComponent<DsTickList>(8);
            content.AddComponentParameter(9, "Groups", (IReadOnlyList<TickGroup>)_groups);
            content.AddComponentParameter(10, "Items", (IReadOnlyList<TickItem>)_items);
            content.AddComponentParameter(11, "Ticked", (IReadOnlySet<int>)_ticked);
            content.AddComponentParameter(12, "TickedChanged",
                EventCallback.Factory.Create<IReadOnlySet<int>>(this, t => _ticked = t.ToHashSet()));
            content.AddComponentParameter(13, "GroupsLabel", "Houses");
            content.AddComponentParameter(14, "ItemsLabel", hasGroups ? "Houses and residents" : "Residents");
            content.AddComponentParameter(15, "SearchPlaceholder", hasGroups ? "Search houses and residents" : "Search residents");
            content.AddComponentParameter(16, "SearchId", SearchId);
            content.CloseComponent();
        }));
        builder.AddAttribute(17, "Footer", (RenderFragment)(footer =>
        {
            footer.OpenElement(18, "span");
            footer.AddAttribute(19, "class", "ds-dialog-note");
            // Runs on every render, so the note follows the current ticks; non-site rosters pass
            // no places, so only residents are described.
            footer.AddContent(20, HouseRosterPick.Words(Result,
                Roster.IsSite ? Roster.Places : new List<ApptRosterPlaceDto>(),
                Roster.Residents));
            footer.CloseElement();
            footer.AddMarkupContent(21, "\r\n        ");
            footer.OpenElement(22, "button");
            footer.AddAttribute(23, "type", "button");
            footer.AddAttribute(24, "class", "pctl");
            footer.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnClose));
            footer.AddContent(26, "Cancel");
            footer.CloseElement();
            footer.AddMarkupContent(27, "\r\n        ");
            footer.OpenElement(28, "button");
            footer.AddAttribute(29, "type", "button");
            footer.AddAttribute(30, "class", "pctl ds-dialog-go");
            // aria-disabled only marks the button; the click still reaches ApplyAsync, which
            // ignores an empty pick.
            footer.AddAttribute(31, "aria-disabled", _ticked.Count == 0 ? "true" : null);
            footer.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ApplyAsync));
            footer.AddContent(33, "Show");
            footer.CloseElement();
        }));
        builder.CloseComponent();
    }

    /// <summary>
    /// Runs once per component instance, so later changes to Roster or Picked do not rebuild the
    /// items.
    /// </summary>
    protected override void OnInitialized()
    {
        // Each house item is followed by its residents; a house with a HouseId
        // also becomes a group that ticks the house and its residents together.
        var houses = Roster.IsSite ? Roster.Places : new List<ApptRosterPlaceDto>();
        foreach (var p in houses)
        {
            // Residents are matched to a house by PlaceId. On a site roster, a resident whose
            // PlaceId matches no place gets no item at all.
            var under = Roster.Residents.Where(r => r.PlaceId == p.PlaceId).ToList();
            _items.Add(new(PlaceItem(p.PlaceId), p.Label,
                p.HouseId is null ? "Shifts for every house" : "Shifts naming no resident", false));
            _items.AddRange(under.Select(r => new TickItem(r.ClientId, r.Name, p.Label, false)));
            // Only places with a HouseId get a group. Its key is PlaceId formatted with
            // ResidentialCentreRules.Nz, and its members are the house item and then its
            // residents; place 3 with residents 10 and 12 gives -3, 10, 12.
            if (p.HouseId is not null)
                _groups.Add(new(p.PlaceId.ToString(ResidentialCentreRules.Nz), p.Label,
                    new[] { PlaceItem(p.PlaceId) }.Concat(under.Select(r => r.ClientId)).ToList()));
        }
        // No places at all leaves the residents flat.
        if (houses.Count == 0)
            _items.AddRange(Roster.Residents.Select(r => new TickItem(r.ClientId, r.Name)));

        // A null Residents or Places set in Picked leaves that kind unrestricted, so all its items
        // start ticked. For example, Places {3} with Residents null ticks item -3 and every
        // resident, but not -5.
        _ticked = _items
            .Where(i => i.Id >= 0 ? Picked.Residents?.Contains(i.Id) ?? true
                                  : Picked.Places?.Contains(-i.Id) ?? true)
            .Select(i => i.Id).ToHashSet();
    }

    /// <summary>
    /// Splits _ticked by sign: negatives are negated back into place ids and positives stay
    /// resident ids, while an id of zero lands on neither side. On a non-site roster the whole set
    /// is passed as residents.
    /// </summary>
    private HouseRosterPick.Picked Result => Roster.IsSite
        ? HouseRosterPick.From(Roster.Places, Roster.Residents,
            _ticked.Where(id => id < 0).Select(id => -id).ToHashSet(),
            _ticked.Where(id => id > 0).ToHashSet())
        : HouseRosterPick.From(Array.Empty<ApptRosterPlaceDto>(),
            Roster.Residents, new HashSet<int>(), _ticked);

    private async Task ApplyAsync()
    {
        if (_ticked.Count == 0) return;   // an empty pick is no pick
        await OnApply.InvokeAsync(Result);
    }
}
