using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Client.Residential;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// <para>"Away now" — the residents absent from the house at the moment, held once because
/// a house overview and the centre Today screen both carry the view: one signature, so the
/// two never drift. Renders nothing when the house has nobody out, and the whole card goes
/// away rather than saying so. ShowHouse adds the house name to each line, for a view that
/// spans more than one house.</para>
/// </summary>
public class AwayNowCard : ComponentBase
{
    [Parameter, EditorRequired] public IReadOnlyList<AwayNowRowDto> Rows { get; set; } = Array.Empty<AwayNowRowDto>();

    /// <summary>False drops the card frame and sets the heading as a sub-heading, for a
    /// wrapper that already draws its own card.</summary>
    [Parameter] public bool Card { get; set; }
    [Parameter] public bool ShowHouse { get; set; }
    [Inject] private NavigationManager Nav { get; set; } = default!;
    /// <summary>
    /// A per-instance id, so two cards on one page each point aria-labelledby at their own heading;
    /// eight hex characters of a new Guid.
    /// </summary>
    private readonly string _id = "rs-away-" + Guid.NewGuid().ToString("N")[..8];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // An empty list emits no markup at all, not even the section, so the card vanishes instead
        // of showing an empty state.
        if (Rows.Count == 0) return;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", Card ? "rs-card" : null);
        builder.AddAttribute(2, "aria-labelledby", _id);

        builder.OpenComponent<DsCardHead>(3);
        builder.AddComponentParameter(4, "Title", "Away now");
        builder.AddComponentParameter(5, "Id", _id);
        builder.AddComponentParameter(6, "Hint", ResidentialCentreRules.Plural(Rows.Count, "resident", "residents") + " absent");
        builder.AddComponentParameter(7, "Class", Card ? null : "rs-ov-sub");
        builder.CloseComponent();

        builder.OpenElement(8, "div");
        builder.AddAttribute(9, "class", "rs-lines");
        foreach (var r in Rows)
        {
            builder.OpenElement(10, "div");
            builder.AddAttribute(11, "class", "rs-line");

            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "rs-av");
            builder.AddAttribute(14, "aria-hidden", "true");
            builder.AddContent(15, ResidentialCentreRules.Initials(r.Name));
            builder.CloseElement();

            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "rs-two");

            builder.OpenElement(18, "button");
            builder.AddAttribute(19, "type", "button");
            builder.AddAttribute(20, "class", "rs-link rs-left rs-person");
            builder.AddAttribute(21, "title", "Open " + r.Name + "'s profile");
            // The lambda captures this row's r, so each button opens its own resident's profile.
            builder.AddAttribute(22, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => Nav.NavigateTo(HouseFlows.ProfileRoute(r.ClientId))));
            builder.AddContent(23, r.Name);
            builder.CloseElement();

            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "rs-two-s");
            builder.AddContent(26, Line(r));
            builder.CloseElement();

            // Reason gates the whole second sub-line; a funding note with no reason is never
            // shown.
            if (r.Reason is { } reason)
            {
                builder.OpenElement(27, "span");
                builder.AddAttribute(28, "class", "rs-two-s");
                builder.AddContent(29, reason);
                // Always emits content at sequence 30, with an empty string when there is no
                // funding, so the sequence numbers stay stable across renders.
                builder.AddContent(30, r.Funding is { } funding ? " · " + funding : "");
                builder.CloseElement();
            }

            builder.CloseElement();

            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "rs-flag");
            // A null attribute value is left out, so data-tone appears only when FundingWarn is
            // set.
            builder.AddAttribute(33, "data-tone", r.FundingWarn ? "warn" : null);
            builder.AddContent(34, "Absent");
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    private string Line(AwayNowRowDto r)
    {
        // ShowHouse false puts null in the first slot; the join below drops it, as it drops an
        // empty house name.
        string[] parts =
        [
            ShowHouse ? r.HouseName : null!,
            "since " + ResidentialCentreRules.Short(r.Since),
            r.Back is { } b ? "back " + ResidentialCentreRules.Short(b) : "back not known yet",
        ];
        // With ShowHouse set, a house "Elm" gives "Elm · since X · back Y"; without it, "since X ·
        // back not known yet" when Back is null.
        return string.Join(" · ", parts.Where(s => !string.IsNullOrEmpty(s)));
    }
}
