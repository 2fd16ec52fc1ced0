/*
 * Draws a residential house's overview page as three columns: a Today card, a house card, and a
 * set of strips for fund, property, funding and tenancy. The page is built by hand on a
 * RenderTreeBuilder. Most of the row content comes from ResidentialCentreRules, and each column
 * method writes only markup around it. Taxi bookings and the on-duty roster are the only data the
 * component gathers itself. The roster arrives through the HouseOnDuty child's OnRead callback,
 * and the taxis are fetched per resident in OnParametersSetAsync and again when the cascaded
 * FreshnessTracker calls back. Every navigation or edit is handed to the parent through OnGo,
 * OnFlow or OnOpen, or through NavigationManager for person and band links.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Medications;
using Raldalio.Application.DTOs.ResidentialHouses;
using Raldalio.Application.DTOs.Taxis;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Residential;
using Raldalio.Core;
using Raldalio.Core.Houses;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Residential;

/// <summary>
/// The Overview of the residential house centre: Today, the house itself, who is living in it, the house fund, the property and the tenancy.
/// </summary>
public class HouseOverview : ComponentBase, IDisposable
{
    /// <summary>The kind passed to <see cref="OnOpen"/> to open the attached house layout.</summary>
    public const string LayoutKind = "layout";

    /// <summary>
    /// Staff lines for the house card. OnParametersSetAsync rebuilds them from House on every
    /// parameter set, and the Staff header counts them for its hint.
    /// </summary>
    private IReadOnlyList<ResidentialCentreRules.StaffLine> _staff = Array.Empty<ResidentialCentreRules.StaffLine>();
    /// <summary>
    /// Taxi bookings of all residents, flattened into one list, which TodayChain merges into the
    /// day's chain. It is emptied whenever the house changes or the viewer may not read taxis.
    /// </summary>
    private List<TaxiBookingDto> _taxis = new();
    /// <summary>
    /// Latest on-duty roster, written by HouseOnDuty through its OnRead callback. It stays null
    /// until that child reports, so the first Today chain is built without it.
    /// </summary>
    private ApptHouseRosterDto? _roster;
    /// <summary>
    /// Id of the house whose taxis were last requested. OnParametersSetAsync uses it to skip
    /// refetching when only other parameters changed.
    /// </summary>
    private int? _taxisFor;
    /// <summary>
    /// Three states: null means the permission has not been asked yet, true means taxis may be
    /// fetched, and false means they are skipped. A failed permission call also leaves false, so
    /// taxis stay hidden for the rest of this component's life.
    /// </summary>
    private bool? _readsTaxis;
    /// <summary>
    /// Registration with the cascaded freshness tracker. It is created once and disposed in
    /// Dispose.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    [Inject] private NavigationManager Nav { get; set; } = null!;

    /// <summary>The house being drawn.</summary>
    [Parameter, EditorRequired] public HouseDto House { get; set; } = null!;

    /// <summary>The house's medication board, when the viewer has one.</summary>
    [Parameter] public PlaceBoardDto? Board { get; set; }

    /// <summary>
    /// Leaves for another tab, optionally naming the pane to open there.
    /// </summary>
    [Parameter] public EventCallback<(string TabId, string? PaneId)> OnGo { get; set; }

    /// <summary>Leaves for a flow: <c>layout.upload</c>, <c>house.address</c>, <c>house.edit</c>, <c>house.team</c>, <c>house.teamKeep</c>, <c>house.tenancy</c>, <c>house.close</c> and <c>house.reopen</c>.</summary>
    [Parameter] public EventCallback<string> OnFlow { get; set; }

    /// <summary>Opens an attached file, such as the house layout.</summary>
    [Parameter] public EventCallback<(string Kind, int Id)> OnOpen { get; set; }

    /// <summary>Reloads the taxi bookings when the data goes stale.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>Only an open house takes these commands, and a closed one reads only.</summary>
    private bool Editable => House.Status != HouseStatus.Closed;

    /// <summary>Whether any of the house's fund, property, funding or tenancy strips shows.</summary>
    private bool ShowStrips => House.Viewer.CanSeeFund || House.Property.CanSeeProperty || House.Property.CanSeeSafety || House.Bands is not null || House.Tenancy is not null;

    /// <inheritdoc />
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each column is wrapped in its own region so that its builder method can number its
        // frames from 0 without clashing with the others. The "\n" markup keeps whitespace between
        // the Today and house columns.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-ov");
        builder.OpenRegion(2);
        BuildToday(builder);
        builder.CloseRegion();
        builder.AddMarkupContent(3, "\n");
        builder.OpenRegion(4);
        BuildHouse(builder);
        builder.CloseRegion();
        // The strips column is only emitted when at least one strip would show, so that the column
        // never appears as an empty card.
        if (ShowStrips)
        {
            builder.OpenRegion(5);
            BuildStrips(builder);
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    /// <summary>The Today card: the day's chain of rounds, rides and shifts, and what the medication board flags.</summary>
    private void BuildToday(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rs-card rs-ov-col");
        builder.AddAttribute(2, "aria-labelledby", "rs-today-h");
        // The heading id matches the section's aria-labelledby. The date comes from
        // ResidentialCentreRules.TodayDate rather than the client clock.
        CardHead(builder, 3, "Today", id: "rs-today-h",
            childContent: head =>
            {
                head.OpenElement(0, "span");
                head.AddAttribute(1, "class", "rs-today-d");
                head.AddContent(2, ResidentialCentreRules.TodayDate(House));
                head.CloseElement();
            },
            actions: head =>
            {
                // The Medications link only appears when the viewer has a board, since Board is
                // null otherwise.
                if (Board is not null)
                {
                    Button(head, 0, "rs-link", "Medications ›", () => OnGo.InvokeAsync(("meds", null)));
                }
            });
        builder.AddMarkupContent(4, "\n");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "rs-chain");
        builder.AddAttribute(7, "role", "list");
        builder.AddAttribute(8, "aria-label", "Today at " + House.Name);
        // The chain mixes board rounds, the on-duty roster and taxi bookings, in whatever order
        // TodayChain yields them. Each entry type below uses its own block of sequence numbers
        // (9–16, 20–28, 30–54, 60–77), so the diff never pairs frames from one entry type with
        // frames from another.
        foreach (var entry in ResidentialCentreRules.TodayChain(House, Board, _roster, _taxis))
        {
            switch (entry)
            {
                // Gaps are decorative spacers, hidden from assistive technology and given no
                // listitem role. data-g carries how much the gap should grow, and the label span
                // is only added when the gap has one.
                case ResidentialCentreRules.TodayGap gap:
                    builder.OpenElement(9, "div");
                    builder.AddAttribute(10, "class", "rs-ce rs-cg");
                    builder.AddAttribute(11, "data-g", gap.Grow);
                    builder.AddAttribute(12, "aria-hidden", "true");
                    builder.AddMarkupContent(13, "<span></span>");
                    if (gap.Label is { } label)
                    {
                        builder.OpenElement(14, "span");
                        builder.AddAttribute(15, "class", "rs-cg-l");
                        builder.AddContent(16, label);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    break;

                // The "now" marker shows the current time as a list item with its own rule line.
                case ResidentialCentreRules.TodayNow now:
                    builder.OpenElement(20, "div");
                    builder.AddAttribute(21, "class", "rs-ce rs-cnow");
                    builder.AddAttribute(22, "role", "listitem");
                    builder.AddMarkupContent(23, "<i class=\"rs-cn rs-cn-now\"></i>");
                    builder.OpenElement(24, "span");
                    builder.OpenElement(25, "b");
                    builder.AddContent(26, "Now · ");
                    builder.AddContent(27, now.Time);
                    builder.CloseElement();
                    builder.AddMarkupContent(28, "<span class=\"rs-cnow-rule\"></span>");
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                // A medication round: data-s carries its state on both the dot and the card so
                // that both can be styled by it. Tip becomes the hover title.
                case ResidentialCentreRules.TodayRound round:
                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "rs-ce");
                    builder.AddAttribute(32, "role", "listitem");
                    builder.OpenElement(33, "i");
                    builder.AddAttribute(34, "class", "rs-cn");
                    builder.AddAttribute(35, "data-s", round.State);
                    builder.CloseElement();
                    builder.AddMarkupContent(36, "\n");
                    builder.OpenElement(37, "div");
                    builder.AddAttribute(38, "class", "rs-crd");
                    builder.AddAttribute(39, "data-s", round.State);
                    builder.AddAttribute(40, "title", round.Tip);
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "rs-crd-h");
                    builder.OpenElement(43, "b");
                    builder.AddContent(44, round.Time);
                    builder.CloseElement();
                    builder.OpenElement(45, "b");
                    builder.AddContent(46, round.Title);
                    builder.CloseElement();
                    builder.AddMarkupContent(47, "<span class=\"rs-grow\"></span>");
                    builder.OpenElement(48, "span");
                    builder.AddAttribute(49, "class", "rs-ctag");
                    builder.AddContent(50, round.Tag);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(51, "\n");
                    builder.OpenElement(52, "span");
                    builder.AddAttribute(53, "class", "rs-crd-s");
                    builder.AddContent(54, round.Sub);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                    break;

                // A one-off event such as a ride or a shift. A null attribute value makes Blazor
                // omit the attribute, so data-past and data-k only appear when Past or Shift is
                // true.
                case ResidentialCentreRules.TodayItem item:
                    builder.OpenElement(60, "div");
                    builder.AddAttribute(61, "class", "rs-ce rs-ci");
                    builder.AddAttribute(62, "role", "listitem");
                    builder.AddAttribute(63, "data-past", item.Past ? "1" : null);
                    builder.OpenElement(64, "i");
                    builder.AddAttribute(65, "class", "rs-cn rs-cn-ev");
                    builder.AddAttribute(66, "data-k", item.Shift ? "shift" : null);
                    builder.CloseElement();
                    builder.AddMarkupContent(67, "\n");
                    builder.OpenElement(68, "span");
                    builder.AddAttribute(69, "class", "rs-ci-b");
                    builder.OpenElement(70, "b");
                    builder.AddContent(71, item.Time);
                    builder.CloseElement();
                    builder.OpenElement(72, "span");
                    builder.AddAttribute(73, "class", "rs-ci-t");
                    builder.AddContent(74, item.Title);
                    builder.CloseElement();
                    // The sub line is dropped when blank, so an empty string and whitespace both
                    // render nothing.
                    if (!string.IsNullOrWhiteSpace(item.Sub))
                    {
                        builder.OpenElement(75, "span");
                        builder.AddAttribute(76, "class", "rs-k");
                        builder.AddContent(77, item.Sub);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.CloseElement();
                    break;
            }
        }
        builder.CloseElement();
        // Attention lines from the medication board are rendered as warnings below the chain, and
        // only when a board exists.
        if (Board is { } board)
        {
            foreach (var line in ResidentialCentreRules.MedsAttentionLines(board))
            {
                builder.OpenElement(80, "span");
                builder.AddAttribute(81, "class", "rs-k");
                builder.AddAttribute(82, "data-tone", "warn");
                builder.AddContent(83, line);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>The house card: its details and layout, the team, who lives here, the staff and who is on duty.</summary>
    private void BuildHouse(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rs-card rs-ov-col rs-ov-house");
        builder.AddAttribute(2, "aria-labelledby", "rs-house-h");
        CardHead(builder, 3, "House details", id: "rs-house-h",
            actions: head =>
            {
                // Address and detail edits need both an open house and the viewer's CanChangeHouse
                // right.
                if (Editable && House.Viewer.CanChangeHouse)
                {
                    IconButton(head, 0, "Change address", "pin", () => OnFlow.InvokeAsync("house.address"));
                    head.AddMarkupContent(1, "\n");
                    IconButton(head, 2, "Edit house details", "pencil", () => OnFlow.InvokeAsync("house.edit"));
                }
            });
        builder.AddMarkupContent(4, "\n");
        builder.OpenElement(5, "dl");
        builder.AddAttribute(6, "class", "rs-fields");
        // OverviewDetails supplies each field's label, value, tone, optional sub line and width.
        // Wide fields get data-wide="1", and others omit the attribute.
        foreach (var field in ResidentialCentreRules.OverviewDetails(House))
        {
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "data-wide", field.Wide ? "1" : null);
            builder.OpenElement(9, "dt");
            builder.AddContent(10, field.Label);
            builder.CloseElement();
            builder.AddMarkupContent(11, "\n");
            builder.OpenElement(12, "dd");
            builder.OpenElement(13, "span");
            builder.AddAttribute(14, "data-tone", field.Tone);
            builder.AddContent(15, field.Value);
            builder.CloseElement();
            if (field.Sub is { } sub)
            {
                builder.OpenElement(16, "span");
                builder.AddAttribute(17, "class", "rs-k");
                builder.AddContent(18, sub);
                builder.CloseElement();
            }
            // The copy button depends on the exact label and placeholder strings that
            // OverviewDetails produces. If either text changes there, the address loses its copy
            // glyph or a "Not recorded" placeholder gains one.
            if (field.Label == "Address" && field.Value != "Not recorded")
            {
                builder.OpenComponent<DsCopyGlyph>(19);
                builder.AddComponentParameter(20, "Value", field.Value);
                builder.AddComponentParameter(21, "Title", "Copy the address");
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(22, "div");
        builder.AddAttribute(23, "data-wide", "1");
        builder.AddMarkupContent(24, "<dt>House layout</dt>\n");
        builder.OpenElement(25, "dd");
        // Three cases: an attached layout opens through OnOpen with LayoutKind and the house id,
        // an editable house with the right offers an upload flow, and anyone else sees "None
        // attached".
        if (House.Layout is { } layout)
        {
            Button(builder, 26, "rs-link rs-left", layout.FileName, () => OnOpen.InvokeAsync((LayoutKind, House.Id)));
        }
        else if (Editable && House.Viewer.CanChangeHouse)
        {
            Button(builder, 27, "rs-link rs-left", "Attach a layout", () => OnFlow.InvokeAsync("layout.upload"));
        }
        else
        {
            builder.AddMarkupContent(28, "<span class=\"rs-k\">None attached</span>");
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(29, "\n");

        CardHead(builder, 30, "House team", cssClass: "rs-ov-sub",
            actions: head =>
            {
                // Change team only appears when there is more than one team to choose between.
                // Bring up to date depends only on CanKeepTeam and an open house.
                if (Editable && House.CanSetTeam && House.TeamChoices.Count > 1)
                {
                    Button(head, 0, "rs-link", "Change team", () => OnFlow.InvokeAsync("house.team"));
                }
                if (Editable && House.CanKeepTeam)
                {
                    Button(head, 1, "rs-link", "Bring up to date", () => OnFlow.InvokeAsync("house.teamKeep"));
                }
            });
        builder.AddMarkupContent(31, "\n");
        builder.OpenElement(32, "div");
        builder.AddAttribute(33, "class", "rs-lines rs-ov-team");
        builder.OpenElement(34, "div");
        builder.AddAttribute(35, "class", "rs-line rs-line-2");
        builder.OpenElement(36, "span");
        builder.AddAttribute(37, "class", "rs-two");
        builder.OpenElement(38, "span");
        builder.AddAttribute(39, "class", "rs-two-t");
        builder.AddContent(40, House.TeamName ?? "No team");
        builder.CloseElement();
        builder.OpenElement(41, "span");
        builder.AddAttribute(42, "class", "rs-two-s");
        builder.AddContent(43, HouseTeamKeeping.KeptLine(House.TeamHouses));
        // The plan summary is only appended when a plan exists and is not up to date. For example,
        // a plan with two people to add and none to remove appends " · " followed by Plural's
        // wording for 2 and " to add".
        builder.AddContent(44, House.TeamPlan is { UpToDate: false } plan ? " · " + TeamPlanLine(plan) : "");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(45, "\n");

        // AwayNowCard receives the house's away-now rows as they are, and how they are drawn is
        // left to that component.
        builder.OpenComponent<AwayNowCard>(46);
        builder.AddComponentParameter(47, "Rows", House.AwayNow);
        builder.CloseComponent();
        builder.AddMarkupContent(48, "\n");

        CardHead(builder, 50, "Living here", cssClass: "rs-ov-sub",
            actions: head => Button(head, 0, "rs-link", "Residents ›", () => OnGo.InvokeAsync(("residents", "Residents"))));
        builder.AddMarkupContent(51, "\n");
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "rs-lines rs-ov-living");
        // Living(House) decides which residents show and in what order. Each name links to a
        // profile through PersonName when a profile id exists.
        foreach (var resident in ResidentialCentreRules.Living(House))
        {
            builder.OpenElement(54, "div");
            builder.AddAttribute(55, "class", "rs-line");
            builder.OpenElement(56, "span");
            builder.AddAttribute(57, "class", "rs-av");
            builder.AddAttribute(58, "aria-hidden", "true");
            builder.AddContent(59, resident.Initials);
            builder.CloseElement();
            builder.AddMarkupContent(60, "\n");
            builder.OpenElement(61, "span");
            builder.AddAttribute(62, "class", "rs-two");
            builder.AddContent(63, PersonName(resident.Name, resident.ProfileId));
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "rs-two-s");
            builder.AddContent(66, resident.Line);
            builder.CloseElement();
            builder.CloseElement();
            if (resident.Flag is { } flag)
            {
                builder.OpenElement(67, "span");
                builder.AddAttribute(68, "class", "rs-flag");
                builder.AddAttribute(69, "data-tone", resident.FlagWarn ? "warn" : null);
                builder.AddContent(70, flag);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // The empty message tests House.Residents, not the rows that Living produced.
        if (House.Residents.Count == 0)
        {
            builder.AddMarkupContent(71, "<span class=\"rs-k rs-pad\">No residents.</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(72, "\n");

        // The hint counts the staff lines built in OnParametersSetAsync, so it always agrees with
        // the rows listed below.
        CardHead(builder, 80, "Staff", cssClass: "rs-ov-sub", hint: ResidentialCentreRules.Plural(_staff.Count, "person", "people"),
            actions: head => Button(head, 0, "rs-link", "Staff ›", () => OnGo.InvokeAsync(("staff", null))));
        builder.AddMarkupContent(81, "\n");
        builder.OpenElement(82, "div");
        builder.AddAttribute(83, "class", "rs-lines rs-ov-staff");
        foreach (var person in _staff)
        {
            builder.OpenElement(84, "div");
            builder.AddAttribute(85, "class", "rs-line");
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, "class", "rs-av");
            builder.AddAttribute(88, "aria-hidden", "true");
            builder.AddContent(89, person.Initials);
            builder.CloseElement();
            builder.AddMarkupContent(90, "\n");
            builder.OpenElement(91, "span");
            builder.AddAttribute(92, "class", "rs-two");
            builder.AddContent(93, PersonName(person.Name, person.ProfileId));
            builder.OpenElement(94, "span");
            builder.AddAttribute(95, "class", "rs-two-s");
            builder.AddContent(96, person.Role);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        if (_staff.Count == 0)
        {
            builder.AddMarkupContent(97, "<span class=\"rs-k rs-pad\">Nobody works at this house yet.</span>");
        }
        builder.CloseElement();
        builder.AddMarkupContent(98, "\n");

        // HouseOnDuty loads its own roster by house id. Its OnRead callback is created with this
        // component as receiver, so storing the roster also re-renders this component, and the
        // Today chain is rebuilt with it.
        builder.OpenComponent<HouseOnDuty>(100);
        builder.AddComponentParameter(101, "HouseId", House.Id);
        builder.AddComponentParameter(102, "OnRoster", EventCallback.Factory.Create(this, () => OnGo.InvokeAsync(("roster", null))));
        builder.AddComponentParameter(103, "OnRead", EventCallback.Factory.Create<ApptHouseRosterDto>(this, r => _roster = r));
        builder.CloseComponent();

        // The close and reopen buttons ignore Editable and follow only the house status, because a
        // closed house must still be reopenable.
        if (House.Viewer.CanCreateOrClose)
        {
            builder.OpenElement(104, "div");
            builder.AddAttribute(105, "class", "rs-foot-acts");
            if (House.Status == HouseStatus.Closed)
            {
                Button(builder, 106, "rs-danger rs-reopen", "Reopen this house", () => OnFlow.InvokeAsync("house.reopen"));
            }
            else
            {
                Button(builder, 107, "rs-danger", "Close this house", () => OnFlow.InvokeAsync("house.close"));
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>The strips beside the house card: the fund, the property and safety, the funding bands and the tenancy.</summary>
    private void BuildStrips(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "rs-card rs-ov-col rs-ov-strips");
        builder.AddAttribute(2, "aria-label", "House fund, property, funding and tenancy");
        // Each strip sits in its own region and repeats the visibility test that ShowStrips
        // combines, so the column and its content agree.
        if (House.Viewer.CanSeeFund)
        {
            builder.OpenRegion(3);
            BuildFund(builder);
            builder.CloseRegion();
        }
        if (House.Property.CanSeeProperty || House.Property.CanSeeSafety)
        {
            builder.OpenRegion(4);
            BuildProperty(builder);
            builder.CloseRegion();
        }
        if (House.Bands is { } bands)
        {
            builder.OpenRegion(5);
            BuildBands(builder, bands);
            builder.CloseRegion();
        }
        if (House.Tenancy is { } tenancy)
        {
            builder.OpenRegion(6);
            BuildTenancy(builder, tenancy);
            builder.CloseRegion();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The fund strip: OverviewFund yields three strings (headline, detail and status line) or null
    /// when the house has no fund. The status line turns to the error tone when the fund is
    /// stopped.
    /// </summary>
    private void BuildFund(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-strip");
        CardHead(builder, 2, "House fund",
            actions: head => Button(head, 0, "rs-link", "Money ›", () => OnGo.InvokeAsync(("money", "Household Expenses"))));
        if (ResidentialCentreRules.OverviewFund(House) is { } fund)
        {
            builder.OpenElement(3, "div");
            builder.AddAttribute(4, "class", "rs-fund-left");
            builder.OpenElement(5, "b");
            builder.AddContent(6, fund.Item1);
            builder.CloseElement();
            builder.OpenElement(7, "span");
            builder.AddContent(8, fund.Item2);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "rs-k");
            builder.AddAttribute(12, "data-tone", House.Fund.Stopped ? "error" : null);
            builder.AddContent(13, fund.Item3);
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(14, "<span class=\"rs-k\">No fund is set up for this house.</span>");
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The property and safety strip lists upcoming bookings and then the property figures. It is
    /// shown when either right is held, and its header link prefers the Property tab, falling back
    /// to Safety for viewers who can only see safety.
    /// </summary>
    private void BuildProperty(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-strip");
        CardHead(builder, 2, "Property and safety",
            actions: head =>
            {
                if (House.Property.CanSeeProperty)
                {
                    Button(head, 0, "rs-link", "Property ›", () => OnGo.InvokeAsync(("property", "Maintenance")));
                }
                else
                {
                    Button(head, 1, "rs-link", "Safety ›", () => OnGo.InvokeAsync(("safety", "Hazards")));
                }
            });
        // Each booking is a button that jumps to the property tab. A booking of kind "Repair"
        // opens the "Damage and repairs" pane, and any other kind opens "Maintenance". The foreach
        // variable is fresh per iteration, so each click captures its own visit.
        foreach (var visit in House.Property.BookingsAhead)
        {
            builder.OpenElement(3, "button");
            builder.AddAttribute(4, "type", "button");
            builder.AddAttribute(5, "class", "rs-booking rs-booking-btn");
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this,
                () => OnGo.InvokeAsync(("property", visit.Kind == "Repair" ? "Damage and repairs" : "Maintenance"))));
            builder.OpenElement(7, "b");
            builder.AddContent(8, ShortDay(visit.Date));
            builder.CloseElement();
            builder.AddMarkupContent(9, "\n");
            builder.OpenElement(10, "span");
            builder.AddAttribute(11, "class", "rs-two");
            builder.OpenElement(12, "span");
            builder.AddAttribute(13, "class", "rs-two-t");
            builder.AddContent(14, visit.What);
            builder.CloseElement();
            builder.OpenElement(15, "span");
            builder.AddAttribute(16, "class", "rs-two-s");
            // With no named contractor and a start time, this reads "A contractor · " followed by
            // ResidentialCentreRules.Time(start). Without a start time, only the name part shows.
            builder.AddContent(17, (visit.Who ?? "A contractor") + (visit.Start is { } start ? " · " + ResidentialCentreRules.Time(start) : ""));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "rs-figs");
        // Each figure carries its own target tab and pane, so a click on a figure goes wherever
        // PropertyFigures points it.
        foreach (var fig in ResidentialCentreRules.PropertyFigures(House))
        {
            builder.OpenElement(20, "button");
            builder.AddAttribute(21, "type", "button");
            builder.AddAttribute(22, "class", "rs-fig");
            builder.AddAttribute(23, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnGo.InvokeAsync((fig.Tab, fig.Pane))));
            builder.OpenElement(24, "b");
            builder.AddAttribute(25, "data-tone", fig.Tone);
            builder.AddContent(26, fig.Value);
            builder.CloseElement();
            builder.OpenElement(27, "span");
            builder.AddAttribute(28, "class", "rs-k");
            builder.AddContent(29, fig.Label);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The funding bands strip: one row per band with a person link, a coloured cell value, a sub
    /// line relative to House.Today, a rate and meta text. BandsNotShown adds a trailing note when
    /// it returns text.
    /// </summary>
    private void BuildBands(RenderTreeBuilder builder, HouseBandsDto bands)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-strip");
        builder.AddAttribute(2, "aria-labelledby", "rs-bands-h");
        CardHead(builder, 3, "Funding bands", id: "rs-bands-h", cssClass: "rs-wrap",
            childContent: head =>
            {
                head.OpenElement(0, "span");
                head.AddAttribute(1, "class", "rs-k");
                head.AddContent(2, ResidentialCentreRules.BandsNote(bands));
                head.CloseElement();
            });
        builder.AddMarkupContent(4, "\n");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "rs-bands");
        foreach (var row in bands.Rows)
        {
            // BandCell returns the display text as Item1 and the tone as Item2, and both are used
            // on the bold cell below.
            var cell = ResidentialCentreRules.BandCell(row);
            builder.OpenElement(7, "div");
            builder.AddAttribute(8, "class", "rs-band");
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "rs-link rs-left rs-person");
            builder.AddAttribute(12, "title", "Open " + row.Name + "'s services");
            // Band rows leave the page through NavigationManager with a route from BandRowRoute,
            // rather than through OnGo.
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(ResidentialCentreRules.BandRowRoute(row))));
            builder.AddContent(14, row.Name);
            builder.CloseElement();
            builder.AddMarkupContent(15, "\n");
            builder.OpenElement(16, "b");
            builder.AddAttribute(17, "data-tone", cell.Item2);
            builder.AddContent(18, cell.Item1);
            builder.CloseElement();
            builder.AddMarkupContent(19, "\n");
            builder.OpenElement(20, "span");
            builder.AddAttribute(21, "class", "rs-k");
            builder.AddContent(22, ResidentialCentreRules.BandSub(row, House.Today));
            builder.CloseElement();
            builder.AddMarkupContent(23, "\n");
            builder.OpenElement(24, "span");
            builder.AddAttribute(25, "class", "rs-band-rate");
            builder.AddContent(26, ResidentialCentreRules.BandRate(row));
            builder.CloseElement();
            builder.AddMarkupContent(27, "\n");
            builder.OpenElement(28, "span");
            builder.AddAttribute(29, "class", "rs-k rs-band-meta");
            builder.AddContent(30, ResidentialCentreRules.BandMeta(row));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        if (ResidentialCentreRules.BandsNotShown(bands) is { } notShown)
        {
            builder.OpenElement(31, "span");
            builder.AddAttribute(32, "class", "rs-k");
            builder.AddContent(33, notShown);
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// The tenancy strip: every field falls back to "Not recorded" except Bond, which shows as zero
    /// money when it is missing.
    /// </summary>
    private void BuildTenancy(RenderTreeBuilder builder, HouseTenancyDto tenancy)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "rs-strip");
        CardHead(builder, 2, "Tenancy",
            actions: head =>
            {
                if (Editable && House.Viewer.CanChangeTenancy)
                {
                    IconButton(head, 0, "Edit tenancy", "pencil", () => OnFlow.InvokeAsync("house.tenancy"));
                }
            });
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "dl");
        builder.AddAttribute(5, "class", "rs-fields");
        Field(builder, 6, "Landlord", tenancy.Landlord ?? "Not recorded");
        Field(builder, 7, "Reference", tenancy.Reference ?? "Not recorded");
        // For example, rent 350 with a weekly frequency reads Money(350) followed by " a week".
        // Rent with no frequency shows the amount alone, and missing rent shows "Not recorded"
        // even if a frequency is set.
        Field(builder, 8, "Rent", tenancy.Rent is { } rent
            ? ResidentialCentreRules.Money(rent) + (tenancy.Frequency is { } frequency ? " " + FrequencyWord(frequency) : "")
            : "Not recorded");
        // The payment day is only appended when a method is recorded, for example "Direct debit,
        // day 15".
        Field(builder, 9, "Paid by", tenancy.Method is { } method
            ? MethodWord(method) + (tenancy.PaymentDay is { } day ? ", day " + day : "")
            : "Not recorded");
        // The " · in advance" suffix is added even when no first payment date is recorded.
        Field(builder, 10, "First payment", (tenancy.FirstPayment is { } first ? ResidentialCentreRules.Day(first) : "Not recorded")
            + (tenancy.InAdvance ? " · in advance" : ""));
        Field(builder, 11, "Bond", ResidentialCentreRules.Money(tenancy.Bond ?? 0m));
        Field(builder, 12, "Property manager", tenancy.ManagerName ?? "Not recorded");
        Field(builder, 13, "Property manager phone", tenancy.ManagerPhone ?? "Not recorded");
        Field(builder, 14, "Property manager email", tenancy.ManagerEmail ?? "Not recorded", wide: true);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>A person's name, as a link to their profile when they have one.</summary>
    private RenderFragment PersonName(string name, int? profileId) => builder =>
    {
        // A profile id gives a button that navigates to HouseFlows.ProfileRoute, and a null id
        // gives plain text styled like a title.
        if (profileId is int id)
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "rs-link rs-left rs-person");
            builder.AddAttribute(3, "title", "Open " + name + "'s profile");
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(HouseFlows.ProfileRoute(id))));
            builder.AddContent(5, name);
            builder.CloseElement();
            builder.AddMarkupContent(6, "\n");
        }
        else
        {
            builder.OpenElement(7, "span");
            builder.AddAttribute(8, "class", "rs-two-t");
            builder.AddContent(9, name);
            builder.CloseElement();
        }
    };

    /// <summary>
    /// Wraps DsCardHead in a region so that callers give one sequence number and the inner frames
    /// restart at 0. Optional parameters are only passed when non-null, leaving DsCardHead's own
    /// defaults in place otherwise.
    /// </summary>
    private static void CardHead(RenderTreeBuilder builder, int sequence, string title, string? id = null, string? cssClass = null,
        string? hint = null, RenderFragment? childContent = null, RenderFragment? actions = null)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<DsCardHead>(0);
        builder.AddComponentParameter(1, "Title", title);
        if (id is not null)
        {
            builder.AddComponentParameter(2, "Id", id);
        }
        if (hint is not null)
        {
            builder.AddComponentParameter(3, "Hint", hint);
        }
        if (cssClass is not null)
        {
            builder.AddComponentParameter(4, "Class", cssClass);
        }
        if (childContent is not null)
        {
            builder.AddComponentParameter(5, "ChildContent", childContent);
        }
        if (actions is not null)
        {
            builder.AddComponentParameter(6, "Actions", actions);
        }
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// A text button inside its own region. type="button" stops it submitting any form it sits in.
    /// The callback is bound to this component, so a click re-renders it once the task completes.
    /// </summary>
    private void Button(RenderTreeBuilder builder, int sequence, string cssClass, string text, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", cssClass);
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// An icon-only button. The same text goes to title and aria-label, since the icon gives it no
    /// accessible name of its own.
    /// </summary>
    private void IconButton(RenderTreeBuilder builder, int sequence, string title, string icon, Func<Task> onClick)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "rs-ib");
        builder.AddAttribute(3, "title", title);
        builder.AddAttribute(4, "aria-label", title);
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, onClick));
        builder.OpenComponent<DsStrokeIcon>(6);
        builder.AddComponentParameter(7, "Kind", icon);
        builder.AddComponentParameter(8, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// One dt/dd pair for the tenancy list. data-wide is only written when wide is true, and
    /// otherwise the attribute is left out.
    /// </summary>
    private static void Field(RenderTreeBuilder builder, int sequence, string label, string value, bool wide = false)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        if (wide)
        {
            builder.AddAttribute(1, "data-wide", "1");
        }
        builder.OpenElement(2, "dt");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenElement(4, "dd");
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>What the team change still has to do.</summary>
    private static string TeamPlanLine(HouseTeamPlanDto plan)
    {
        // Collects additions first, then removals, joined with ", ". When both lists are empty,
        // the remaining work is only "markers to write".
        var parts = new List<string>();
        if (plan.Add.Count > 0)
        {
            parts.Add(ResidentialCentreRules.Plural(plan.Add.Count, "person", "people") + " to add");
        }
        if (plan.Remove.Count > 0)
        {
            parts.Add(ResidentialCentreRules.Plural(plan.Remove.Count, "person", "people") + " to take out");
        }
        return parts.Count == 0 ? "markers to write" : string.Join(", ", parts);
    }

    /// <summary>
    /// Formats with the NZ culture as abbreviated weekday, day without a leading zero, and
    /// abbreviated month.
    /// </summary>
    private static string ShortDay(DateTime d) => d.ToString("ddd d MMM", NzCulture.Nz);

    /// <summary>
    /// Only Weekly and Fortnightly are matched, and every other value, including any added later,
    /// reads "a month".
    /// </summary>
    private static string FrequencyWord(RentFrequency f) => f switch
    {
        RentFrequency.Weekly => "a week",
        RentFrequency.Fortnightly => "a fortnight",
        _ => "a month",
    };

    /// <summary>
    /// Any method not named here, including ones added later, reads "Manual".
    /// </summary>
    private static string MethodWord(RentPaymentMethod m) => m switch
    {
        RentPaymentMethod.AutomaticPayment => "Automatic payment",
        RentPaymentMethod.DirectDebit => "Direct debit",
        RentPaymentMethod.DirectCredit => "Direct credit",
        _ => "Manual",
    };

    /// <summary>The home's taxi bookings, fetched per resident.</summary>
    /// <remarks>
    /// Fetched once per house, and again whenever the freshness tracker asks. A failure for one resident
    /// leaves that resident out, and the others still show.
    /// </remarks>
    protected override async Task OnParametersSetAsync()
    {
        // Staff are recomputed on every parameter set because they come only from House, unlike
        // the taxis below.
        _staff = ResidentialCentreRules.StaffCard(House);
        // ??= registers only once. If no tracker is cascaded yet, the result stays null and
        // registration is tried again on the next parameter set. The callback reloads taxis and
        // then re-renders through InvokeAsync, since the tracker may call it outside the render
        // context.
        _freshnessSource ??= Freshness?.Register(async () =>
        {
            await LoadTaxisAsync();
            await InvokeAsync(StateHasChanged);
        });
        // A same-house parameter update keeps the current taxis. Only the freshness callback
        // refetches them.
        if (_taxisFor == House.Id)
        {
            return;
        }
        // The list is cleared before the await, so the chain never shows the previous house's
        // rides while the new ones load.
        _taxisFor = House.Id;
        _taxis = new List<TaxiBookingDto>();
        await LoadTaxisAsync();
    }

    /// <summary>
    /// Loads the taxi bookings of every resident, when the viewer may read taxis.
    /// </summary>
    /// <remarks>
    /// Whether the viewer may read taxis is asked once, before the first pull, and not once per resident.
    /// </remarks>
    private async Task LoadTaxisAsync()
    {
        // The permission is asked lazily, once per component instance, on the first load.
        if (_readsTaxis is null)
        {
            try
            {
                UserPermissionsDto permissions = await Api.GetCurrentUserPermissionsAsync();
                // Any of the administrator flag or the two taxi permissions grants reading.
                _readsTaxis = permissions.IsAdministrator || permissions.HasPermission("TAXIS_VIEW") || permissions.HasPermission("TAXI_BOOKINGS_VIEW");
            }
            catch (Exception)
            {
                _readsTaxis = false;
            }
        }
        // Without permission the list is emptied and the load is still reported to the tracker as
        // finished.
        if (_readsTaxis != true)
        {
            _taxis = new List<TaxiBookingDto>();
            _freshnessSource?.Loaded();
            return;
        }
        var houseId = House.Id;
        // All residents are fetched in parallel. A resident whose request throws contributes an
        // empty list, so one failure removes only that resident's rides.
        var byResident = await Task.WhenAll(House.Residents.Select(async r =>
        {
            try { return (await Api.GetClientTaxisAsync(r.ClientId)).Bookings; }
            catch (Exception) { return new List<TaxiBookingDto>(); }
        }));
        // If House changed while the requests ran, these results belong to the old house and are
        // dropped. The newer load for the current house fills _taxis instead.
        if (houseId != House.Id)
        {
            return;
        }
        // Bookings are flattened in resident order, and TodayChain decides where each one sits in
        // the day.
        _taxis = byResident.SelectMany(b => b).ToList();
        _freshnessSource?.Loaded();
    }

    /// <inheritdoc />
    public void Dispose() => _freshnessSource?.Dispose();
}
