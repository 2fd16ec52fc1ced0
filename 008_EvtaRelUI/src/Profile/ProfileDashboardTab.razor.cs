/*
 * Builds a client profile's dashboard tab by hand in the Blazor render tree. It draws a strip of
 * figure tiles and optional currency rows. A left column holds the shifts, support staff, contacts
 * or goals and life-domain cards, followed by a services and routines row. A right rail holds the
 * notes/journals feed and either an attention card or a compact services card. Every gated section
 * is first tested with LockedOf against OnRequest, which swaps in a SectionLock card, and then
 * with Shows against OnRequest and Absent, which hides it. OnParametersSet rebuilds the
 * ProfileDashboard view model from the parameters and a per-line money cache. OnAfterRenderAsync
 * scrolls to a picked journal entry, loads a feedback ask on the first render, and loads line
 * money once per client before rebuilding. Every navigation or action is handed to the parent
 * through EventCallback parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Client.Profile;
using Raldalio.Core.Time;
using EvtaRel.UI.Appointments.Feedback;
using EvtaRel.UI.Components;
using EvtaRel.UI.Manager;
using EvtaRel.UI.Profile.Agreements;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Profile;

/// <summary>
/// The profile's dashboard: the figures, shifts, support staff, contacts or goals, life domains, services, routines, the notes and journals feed,
/// and risks and incidents. A section the viewer has to ask for shows as a locked card instead.
/// </summary>
public class ProfileDashboardTab : ComponentBase
{
    /// <summary>
    /// The pronoun for prose about someone else's record; where the record is the viewer's own, <see cref="OwnRecord"/> picks "you" instead.
    /// </summary>
    private const string Pronoun = "them";

    /// <summary>
    /// Required inputs, initialised with null! so the component relies on the parent to supply
    /// them. Data feeds ProfileDashboard.Build and supplies ClientId for routes and loads, User
    /// supplies names and contacts, and Access gates most buttons.
    /// </summary>
    [Parameter, EditorRequired] public ClientDashboardDto Data { get; set; } = null!;
    [Parameter, EditorRequired] public UserDetailDto User { get; set; } = null!;
    [Parameter, EditorRequired] public ProfileAccess Access { get; set; } = null!;

    /// <summary>
    /// The client's live service lines, whose money the dashboard loads once per client. Optional: the page keeps rendering without them.
    /// </summary>
    [Parameter] public ProfileServices? Services { get; set; }

    /// <summary>
    /// The assessment underway, for an agency writer who has one.
    /// </summary>
    [Parameter] public PlanDraftDto? Draft { get; set; }

    /// <summary>
    /// The draft is shown only while nothing else fills the life-domain card. If ratings exist,
    /// DashBloom wins; if a pending assessment status exists, the pending panel wins. So the "Draft
    /// assessment" badge and the "Assessment in progress" panel never appear beside either of
    /// those.
    /// </summary>
    private bool ShowsDraft => Draft is not null && !Dash.HasRatings && Data.PendingAssessmentStatus is null;

    /// <summary>
    /// Only the Key of each tab is read here, by OpensFunding and OpensServices, to decide whether
    /// the "Open Services" and "Open Funding" links are offered.
    /// </summary>
    [Parameter, EditorRequired] public IReadOnlyList<ProfileTab> Tabs { get; set; } = [];

    /// <summary>
    /// The sections the viewer has to ask for, which show as locked cards.
    /// </summary>
    [Parameter] public IReadOnlySet<string> OnRequest { get; set; } = new HashSet<string>();

    /// <summary>
    /// Sections not present on this record. Shows hides any section listed here, but LockedOf looks
    /// only at OnRequest, so an absent section renders nothing at all rather than a lock card. The
    /// keys "contact", "notes" and "journals" are also read directly to shape the contacts card and
    /// the feed.
    /// </summary>
    [Parameter] public IReadOnlySet<string> Absent { get; set; } = new HashSet<string>();

    /// <summary>
    /// Switches the tab to the client's own view. The currency rows and the services/routines row
    /// are dropped, the contacts card becomes GoalsCard, the attention card becomes
    /// CompactServices, and the Funding tile is filtered out when nothing is funded.
    /// </summary>
    [Parameter] public bool ForTheClient { get; set; }

    /// <summary>
    /// The plan shared with the client, or <c>null</c> when there is none yet; the client's goals card reads from it.
    /// </summary>
    [Parameter] public ClientPlanReadDto? Plan { get; set; }

    /// <summary>
    /// Whether the client has anything funded at all; a client with nothing funded is not shown the Funding tile.
    /// </summary>
    private bool AnyFunded => Dash.Lines.Any(l => l.IsFunded);

    /// <summary>
    /// The tile is matched by its Label text. For example, a client viewer whose lines all have
    /// IsFunded false loses the tile labelled "Funding", while a worker viewer always gets every
    /// tile from Dash.
    /// </summary>
    private IEnumerable<DashboardTile> Tiles =>
        ForTheClient && !AnyFunded ? Dash.Tiles.Where(t => t.Label != "Funding") : Dash.Tiles;

    /// <summary>
    /// Emits the whole tab in a fixed order: agreement bar, figures, currency rows, the two-column
    /// block, the services/routines row and the rail. The first integer on each builder call is the
    /// sequence number Blazor's diff uses to match frames between renders. These must stay constant
    /// per call site, so an edit should keep existing numbers and give new calls fresh ones.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "dbtab");
        __builder.OpenElement(2, "div");
        __builder.AddAttribute(3, "class", "db-main");
        // The agreement bar appears only when the parent wired OnAgreement and the "services"
        // section is not on request. The pattern "is not { Count: > 0 }" is true for an empty
        // list, so an unlocked section passes.
        if (OnAgreement.HasDelegate && LockedOf("services") is not { Count: > 0 })
        {
            __builder.OpenComponent<AgreementBar>(4);
            __builder.AddComponentParameter(5, "ClientId", Data.ClientId);
            __builder.AddComponentParameter(6, "OnOpen", EventCallback.Factory.Create<AgreementOpen>(this, OnAgreement));
            __builder.CloseComponent();
        }

        // the figures - a locked tile says what can be asked of it
        __builder.OpenElement(7, "div");
        // The data-tour value names this block for whatever tour script targets it, so renaming it
        // detaches that step.
        __builder.AddAttribute(8, "class", "db-stats");
        __builder.AddAttribute(9, "data-tour", "profile-dash-figures");
        // Each tile takes one of two shapes. A tile whose source section is on request shows a
        // lock icon, a word and possibly an ask button. Otherwise it shows its value, with an
        // optional detail line.
        foreach (var tile in Tiles)
        {
            // TileSection maps the tile's Source to a section key, and LockedOf returns the keys
            // of that section still on request. The first returned key drives the wording, the ask
            // label and the key passed to OnAsk.
            if (LockedOf(TileSection(tile.Source)) is { Count: > 0 } lockedTile)
            {
                // Copied into a local so the click lambda below captures this tile's key rather
                // than whatever the loop variable holds later.
                string tileSection = lockedTile[0];
                __builder.OpenElement(10, "div");
                __builder.AddAttribute(11, "class", "db-st");
                __builder.AddAttribute(12, "data-locked", "1");
                __builder.AddAttribute(13, "aria-label", RecordAccessRules.LockLabel(tile.Label));
                __builder.OpenElement(14, "span");
                __builder.AddAttribute(15, "class", "db-stl");
                __builder.OpenElement(16, "span");
                __builder.AddContent(17, tile.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(18, "\r\n                            ");
                __builder.OpenElement(19, "span");
                __builder.AddAttribute(20, "class", "db-src");
                __builder.AddContent(21, tile.Source);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(22, "\r\n                        ");
                __builder.OpenElement(23, "b");
                __builder.OpenComponent<DsStrokeIcon>(24);
                __builder.AddComponentParameter(25, "Kind", "lock");
                __builder.AddComponentParameter(26, "Size", "12px");
                __builder.CloseComponent();
                __builder.OpenElement(27, "span");
                // Ctx is a cascading parameter that may be absent. In that case null requests are
                // passed and SectionLockRules decides the word on its own.
                __builder.AddContent(28, SectionLockRules.TileWord(tileSection, Ctx?.Requests()));
                __builder.CloseElement();
                __builder.CloseElement();
                // Either an ask button or a plain explanatory line is shown, never both. The
                // button appears only when TileAsks allows it for these requests and this viewing
                // role; otherwise TileLine may supply a sentence, and null means nothing is
                // written.
                if (SectionLockRules.TileAsks(tileSection, Ctx?.Requests(), Ctx?.ViewingAs()))
                {
                    __builder.OpenElement(29, "i");
                    __builder.OpenElement(30, "button");
                    __builder.AddAttribute(31, "type", "button");
                    __builder.AddAttribute(32, "class", "slink db-st-ask");
                    // The click hands the section key to the parent through OnAsk; this component
                    // sends no request itself.
                    __builder.AddAttribute(33, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnAsk.InvokeAsync(tileSection)));
                    __builder.AddContent(34, SectionLockRules.TileAskLabel(tileSection, Ctx?.Requests()));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                else if (SectionLockRules.TileLine(tileSection, Ctx?.Requests()) is { } tileLine)
                {
                    __builder.OpenElement(35, "i");
                    __builder.AddContent(36, tileLine);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(37, "div");
                __builder.AddAttribute(38, "class", "db-st");
                // Passing null as an attribute value makes Blazor leave the attribute out, so
                // data-gap exists only on gap tiles.
                __builder.AddAttribute(39, "data-gap", tile.IsGap ? "1" : null);
                __builder.OpenElement(40, "span");
                __builder.AddAttribute(41, "class", "db-stl");
                __builder.OpenElement(42, "span");
                __builder.AddContent(43, tile.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(44, "\r\n                        ");
                __builder.OpenElement(45, "span");
                __builder.AddAttribute(46, "class", "db-src");
                __builder.AddContent(47, tile.Source);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(48, "\r\n                    ");
                __builder.OpenElement(49, "b");
                __builder.AddContent(50, tile.Value);
                __builder.CloseElement();
                // The detail line is written only when the text is non-empty; null or "" yields no
                // element.
                if (tile.Detail is { Length: > 0 } detail)
                {
                    __builder.OpenElement(51, "i");
                    __builder.AddContent(52, detail);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();

        // Currency rows are for worker viewers only, and the container is skipped when Dash has
        // none, so no empty box is left behind.
        if (!ForTheClient && Dash.Currency.Count > 0)
        {
            __builder.OpenElement(53, "div");
            __builder.AddAttribute(54, "class", "cur");
            foreach (var row in Dash.Currency)
            {
                __builder.OpenElement(55, "span");
                __builder.OpenElement(56, "span");
                __builder.AddContent(57, row.Label);
                __builder.CloseElement();
                __builder.AddMarkupContent(58, "\r\n                        ");
                __builder.OpenElement(59, "span");
                __builder.AddAttribute(60, "class", "sw");
                // Tone turns null, empty and "neutral" into null, which drops data-s entirely; any
                // other tone string passes through unchanged as the style key.
                __builder.AddAttribute(61, "data-s", Tone(row.Tone));
                __builder.AddContent(62, row.Status);
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "\r\n                        ");
                __builder.OpenElement(64, "i");
                __builder.AddContent(65, row.Detail);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // Opens the block with two parts: a stack holding shifts, support staff and contacts or
        // goals, and next to it the life-domain card.
        __builder.OpenElement(66, "div");
        __builder.AddAttribute(67, "class", "db-two");
        __builder.AddAttribute(68, "data-w", "bloom");
        __builder.AddAttribute(69, "data-tour", "profile-dash-cards");
        __builder.OpenElement(70, "div");
        __builder.AddAttribute(71, "class", "db-stack");

        // shifts
        if (LockedOf("appointments") is { Count: > 0 } lockedShifts)
        {
            __builder.AddContent(72, LockCard(lockedShifts, "Shifts", "Shifts"));
        }
        else if (Shows("appointments"))
        {
            __builder.OpenElement(73, "section");
            __builder.AddAttribute(74, "class", "db-card");
            __builder.AddAttribute(75, "data-tour", "profile-dash-shifts");
            __builder.OpenComponent<DsCardHead>(76);
            __builder.AddComponentParameter(77, "Title", "Shifts");
            __builder.AddComponentParameter(78, "Size", "body");
            __builder.AddComponentParameter(79, "Rule", true);
            __builder.AddComponentParameter(80, "Class", "db-h");
            __builder.AddAttribute(81, "Actions", (RenderFragment)(__builder2 =>
            {
                // The Roster link depends on Access.RosterAccess, and its tooltip switches between
                // "your" and the client's first name by OwnRecord.
                if (Access.RosterAccess)
                {
                    __builder2.OpenElement(82, "button");
                    __builder2.AddAttribute(83, "class", "slink");
                    __builder2.AddAttribute(84, "type", "button");
                    __builder2.AddAttribute(85, "title", OwnRecord ? "Open your roster" : "Open " + FirstName + "'s roster");
                    __builder2.AddAttribute(86, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTab("roster")));
                    __builder2.AddContent(87, "Roster");
                    __builder2.CloseElement();
                }
            }));
            __builder.CloseComponent();
            // When the roster cannot be read, the visit list is replaced by a "Not shown" message
            // whose sentence Dash words for own versus others' records. The feedback ask is not
            // shown in that case either.
            if (Dash.RosterIsUnread)
            {
                __builder.OpenElement(88, "div");
                __builder.AddAttribute(89, "class", "db-body");
                __builder.OpenElement(90, "div");
                __builder.AddAttribute(91, "class", "db-gap");
                __builder.AddMarkupContent(92, "<b>Not shown</b>\r\n                                    ");
                __builder.OpenElement(93, "span");
                __builder.AddContent(94, Dash.RosterNotShown(OwnRecord));
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(95, "div");
                __builder.AddAttribute(96, "class", "db-body");
                __builder.AddAttribute(97, "style", "gap:6px");
                // The empty message and the loop are not exclusive. With zero visits the loop
                // below simply runs no times.
                if (Dash.Visits.Count == 0)
                {
                    __builder.AddMarkupContent(98, "<span class=\"pempty\">Nothing is booked.</span>");
                }
                // NextRow picks the index of the visit to call out as next. Each row compares its
                // own index with it, so only that row gets the "next" wording from Word and Line,
                // each also given When's relative day.
                int nextRow = ClientNextVisit.NextRow(Dash.Visits);
                // Select with an index pairs every visit with its position so it can be compared
                // with nextRow.
                foreach (var (visit, index) in Dash.Visits.Select((v, i) => (v, i)))
                {
                    __builder.OpenElement(99, "div");
                    __builder.AddAttribute(100, "class", "vis");
                    __builder.OpenElement(101, "span");
                    __builder.AddAttribute(102, "class", "vw");
                    __builder.OpenElement(103, "b");
                    __builder.AddContent(104, ClientNextVisit.Word(visit, index == nextRow, When(visit.Start)));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(105, "\r\n                                            ");
                    __builder.OpenElement(106, "span");
                    __builder.AddContent(107, ClientNextVisit.Line(visit, index == nextRow, When(visit.Start)));
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(108, "\r\n                                        ");
                    __builder.OpenElement(109, "span");
                    __builder.AddAttribute(110, "class", "vn");
                    // The name column prefers a cancellation reason, then the staff name, then a
                    // placeholder. That value is joined with the visit type through JoinMeta, and
                    // the result goes through ProfileFormat.Text.
                    __builder.AddContent(111, ProfileFormat.Text(ProfileFormat.JoinMeta(new[] { visit.CancelledWhy ?? visit.StaffName ?? "Support worker to be confirmed", visit.TypeName })));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(112, "\r\n                                        ");
                    __builder.OpenElement(113, "span");
                    __builder.AddAttribute(114, "class", "vm");
                    // A blank or missing place shows the fixed "No place recorded" text instead of
                    // an empty span.
                    __builder.AddContent(115, visit.Place is { Length: > 0 } place ? place : "No place recorded");
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                // _feedbackAsk is filled only after LoadFeedbackAskAsync finishes on the first
                // render, so the ask appears in a later render, at the foot of the visit list.
                if (_feedbackAsk is { } ask)
                {
                    __builder.OpenComponent<FeedbackAsk>(116);
                    __builder.AddComponentParameter(117, "Ask", ask);
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }

        // support staff
        __builder.OpenElement(118, "section");
        __builder.AddAttribute(119, "class", "db-card");
        __builder.AddAttribute(120, "data-tour", "profile-dash-staff");
        __builder.OpenComponent<DsCardHead>(121);
        __builder.AddComponentParameter(122, "Title", "Support Staff");
        __builder.AddComponentParameter(123, "Size", "body");
        __builder.AddComponentParameter(124, "Rule", true);
        __builder.AddComponentParameter(125, "Class", "db-h");
        __builder.AddAttribute(126, "ChildContent", (RenderFragment)(__builder2 =>
        {
            __builder2.AddMarkupContent(127, "<span class=\"db-src\">Teams</span>");
            // The "Shifts" source chip is omitted when the roster is unread, because the staff
            // list is said to come from the roster and none is shown.
            if (!Dash.RosterIsUnread)
            {
                __builder2.AddMarkupContent(128, "<span class=\"db-src\">Shifts</span>");
            }
        }));
        __builder.AddAttribute(129, "Actions", (RenderFragment)(__builder2 =>
        {
            if (Access.OpensTeams)
            {
                __builder2.OpenElement(130, "button");
                __builder2.AddAttribute(131, "class", "slink");
                __builder2.AddAttribute(132, "type", "button");
                __builder2.AddAttribute(133, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenTeams));
                __builder2.AddContent(134, "Open Teams");
                __builder2.CloseElement();
            }
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(135, "\r\n                    ");
        __builder.OpenElement(136, "div");
        __builder.AddAttribute(137, "class", "db-body");
        __builder.AddAttribute(138, "style", "gap:6px");
        // The coordinator row needs a non-empty name. Initials builds the avatar letters from that
        // name.
        if (Dash.Coordinator is { Length: > 0 } coordinator)
        {
            __builder.OpenElement(139, "div");
            __builder.AddAttribute(140, "class", "pp");
            __builder.OpenElement(141, "span");
            __builder.AddAttribute(142, "class", "pav");
            __builder.AddContent(143, Initials(coordinator));
            __builder.CloseElement();
            __builder.AddMarkupContent(144, "\r\n                                ");
            __builder.OpenElement(145, "span");
            __builder.AddAttribute(146, "class", "pt");
            __builder.OpenElement(147, "b");
            __builder.AddContent(148, coordinator);
            __builder.CloseElement();
            __builder.AddMarkupContent(149, "\r\n                                    ");
            __builder.AddMarkupContent(150, "<span>Coordinator · primary team leader</span>");
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The first support staff entry is labelled with "Most shifts" and its Shifts count. Any
        // further entries follow under "Also" in list order, so the order Dash gives is what the
        // viewer sees.
        if (Dash.SupportStaff.Count > 0)
        {
            var most = Dash.SupportStaff[0];
            __builder.OpenElement(151, "div");
            __builder.AddAttribute(152, "class", "pp");
            __builder.OpenElement(153, "span");
            __builder.AddAttribute(154, "class", "pav");
            __builder.AddContent(155, Initials(most.Name));
            __builder.CloseElement();
            __builder.AddMarkupContent(156, "\r\n                                ");
            __builder.OpenElement(157, "span");
            __builder.AddAttribute(158, "class", "pt");
            __builder.OpenElement(159, "b");
            __builder.AddContent(160, most.Name);
            __builder.CloseElement();
            __builder.AddMarkupContent(161, "\r\n                                    ");
            __builder.OpenElement(162, "span");
            __builder.AddMarkupContent(163, "Most shifts · ");
            __builder.AddContent(164, most.Shifts);
            __builder.AddContent(165, " in the last six weeks");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            if (Dash.SupportStaff.Count > 1)
            {
                __builder.OpenElement(166, "span");
                __builder.AddAttribute(167, "class", "ppl");
                __builder.AddMarkupContent(168, "<b>Also</b>");
                foreach (var other in Dash.SupportStaff.Skip(1))
                {
                    __builder.OpenElement(169, "span");
                    __builder.AddContent(170, other.Name);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
        }
        else if (Dash.Coordinator is null && !Dash.RosterIsUnread)
        {
            __builder.OpenElement(171, "span");
            __builder.AddAttribute(172, "class", "pempty");
            __builder.AddContent(173, "Nobody is recorded as supporting ");
            __builder.AddContent(174, OwnRecord ? "you" : Pronoun);
            __builder.AddContent(175, ".");
            __builder.CloseElement();
        }
        // Explains an unread roster with one of two reasons taken from Dash.RosterWithheld.
        if (Dash.RosterIsUnread)
        {
            __builder.OpenElement(176, "span");
            __builder.AddAttribute(177, "class", "pempty");
            __builder.AddMarkupContent(178, "\r\n                                Who has been turning up comes from the roster, which ");
            __builder.AddContent(179, Dash.RosterWithheld ? "is not open to you" : "is not on this app yet");
            __builder.AddMarkupContent(180, ".\r\n                            ");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();

        // the client's goals, or the support network for a worker
        if (ForTheClient)
        {
            __builder.AddContent(181, GoalsCard);
        }
        else if (LockedOf("information") is { Count: > 0 } lockedInformation)
        {
            __builder.AddContent(182, LockCard(lockedInformation, "Contacts", "Information"));
        }
        else if (Shows("information") && !Absent.Contains("contact"))
        {
            if (LockedOf("contact") is { Count: > 0 } lockedContact)
            {
                __builder.AddContent(183, LockCard(lockedContact, "Contacts", "Information"));
            }
            else if (User.ContactWithheld)
            {
                __builder.OpenElement(184, "section");
                __builder.AddAttribute(185, "class", "db-card");
                __builder.OpenComponent<DsCardHead>(186);
                __builder.AddComponentParameter(187, "Title", "Contacts");
                __builder.AddComponentParameter(188, "Size", "body");
                __builder.AddComponentParameter(189, "Rule", true);
                __builder.AddComponentParameter(190, "Class", "db-h");
                __builder.AddAttribute(191, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.AddMarkupContent(192, "<span class=\"db-src\">Information</span>");
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(193, "\r\n                            ");
                __builder.AddMarkupContent(194, "<div class=\"db-body\"><span class=\"pempty\">Their support network is not open to you.</span></div>");
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(195, "section");
                __builder.AddAttribute(196, "class", "db-card");
                __builder.OpenComponent<DsCardHead>(197);
                __builder.AddComponentParameter(198, "Title", "Contacts");
                __builder.AddComponentParameter(199, "Size", "body");
                __builder.AddComponentParameter(200, "Rule", true);
                __builder.AddComponentParameter(201, "Class", "db-h");
                __builder.AddAttribute(202, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.AddMarkupContent(203, "<span class=\"db-src\">Information</span>");
                }));
                __builder.AddAttribute(204, "Actions", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenElement(205, "button");
                    __builder2.AddAttribute(206, "class", "slink");
                    __builder2.AddAttribute(207, "type", "button");
                    // The link opens the information tab through GoTab; the parent acts on the
                    // key.
                    __builder2.AddAttribute(208, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTab("information")));
                    __builder2.AddMarkupContent(209, "\r\n                                    Support network ");
                    __builder2.OpenElement(210, "span");
                    __builder2.AddAttribute(211, "style", "color:var(--text-label)");
                    // The count beside the link is taken from User.Contacts, while the rows below
                    // come from Dash.Contacts.
                    __builder2.AddContent(212, ContactCount);
                    __builder2.CloseElement();
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(213, "\r\n                        ");
                __builder.OpenElement(214, "div");
                __builder.AddAttribute(215, "class", "db-body");
                __builder.AddAttribute(216, "style", "gap:6px");
                if (Dash.Contacts.Count == 0)
                {
                    __builder.AddMarkupContent(217, "<span class=\"pempty\">No support-network contact is recorded.</span>");
                }
                else
                {
                    foreach (var contact in Dash.Contacts)
                    {
                        __builder.OpenElement(218, "div");
                        __builder.AddAttribute(219, "class", "pp");
                        __builder.OpenElement(220, "span");
                        __builder.AddAttribute(221, "class", "pav");
                        __builder.AddContent(222, Initials(contact.Name));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(223, "\r\n                                        ");
                        __builder.OpenElement(224, "span");
                        __builder.AddAttribute(225, "class", "pt");
                        __builder.OpenElement(226, "b");
                        __builder.AddContent(227, contact.Name);
                        __builder.CloseElement();
                        // Relationship, chips and phone are each written only when present and
                        // non-empty, so a contact can render as a name alone.
                        if (contact.Relationship is { Length: > 0 } relationship)
                        {
                            __builder.OpenElement(228, "span");
                            __builder.AddContent(229, relationship);
                            __builder.CloseElement();
                        }
                        if (contact.Chips.Count > 0)
                        {
                            __builder.OpenElement(230, "span");
                            __builder.AddAttribute(231, "class", "chips");
                            foreach (var chip in contact.Chips)
                            {
                                __builder.OpenElement(232, "span");
                                __builder.AddAttribute(233, "class", "oc");
                                __builder.AddContent(234, chip);
                                __builder.CloseElement();
                            }
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                        if (contact.Phone is { Length: > 0 } phone)
                        {
                            __builder.OpenElement(235, "span");
                            __builder.AddAttribute(236, "class", "pn");
                            __builder.AddContent(237, phone);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
        }
        __builder.CloseElement();

        // life domains
        if (LockedOf("plans") is { Count: > 0 } lockedDomains)
        {
            __builder.AddContent(238, LockCard(lockedDomains, "Life domains", "Plan"));
        }
        else if (Shows("plans"))
        {
            __builder.OpenElement(239, "div");
            __builder.AddAttribute(240, "class", "db-card db-dom");
            __builder.OpenComponent<DsCardHead>(241);
            __builder.AddComponentParameter(242, "Title", "Life domains");
            __builder.AddComponentParameter(243, "Size", "body");
            __builder.AddComponentParameter(244, "Rule", true);
            __builder.AddComponentParameter(245, "Class", "db-h");
            // DomainsCaption is passed as the head's count wording.
            __builder.AddComponentParameter(246, "CountWords", Dash.DomainsCaption);
            __builder.AddAttribute(247, "ChildContent", (RenderFragment)(__builder2 =>
            {
                if (ShowsDraft)
                {
                    __builder2.AddMarkupContent(248, "<span class=\"sw\" data-s=\"warn\">Draft assessment</span>");
                }
            }));
            __builder.AddAttribute(249, "Actions", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(250, "button");
                __builder2.AddAttribute(251, "class", "slink");
                __builder2.AddAttribute(252, "type", "button");
                __builder2.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPlan(null)));
                __builder2.AddContent(254, "Open the plan");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            // One of three bodies is drawn. Ratings give DashBloom, whose domain click opens the
            // plan at that domain id. A pending assessment gives a status panel. Otherwise an
            // empty ring graphic carries either the draft panel or the no-assessment panel.
            if (Dash.HasRatings)
            {
                __builder.OpenComponent<DashBloom>(255);
                __builder.AddComponentParameter(256, "Leaves", Dash.Leaves);
                __builder.AddComponentParameter(257, "OnOpen", EventCallback.Factory.Create<int>(this, id => OpenPlan(id)));
                __builder.CloseComponent();
            }
            else if (Data.PendingAssessmentStatus is { } pending)
            {
                __builder.OpenElement(258, "div");
                __builder.AddAttribute(259, "class", "db-empty");
                __builder.OpenElement(260, "b");
                // Only the exact text "Approved" reads as approved; any other pending status is
                // shown as awaiting approval, with matching explanatory text at 575.
                __builder.AddContent(261, pending == "Approved" ? "Assessment approved" : "Assessment awaiting approval");
                __builder.CloseElement();
                __builder.AddMarkupContent(262, "\r\n                            ");
                __builder.OpenElement(263, "span");
                // The submission date is optional. Without it the sentence starts straight at the
                // explanation, because an empty string is added in its place.
                __builder.AddContent(264, Data.PendingAssessmentDate is { } submitted ? "Submitted " + submitted.ToStamp("d MMM yyyy") + ". " : "");
                __builder.AddContent(265, pending == "Approved" ? "The ratings are applied when the changes are made live." : "Nothing in it is in the plan until it is approved.");
                __builder.CloseElement();
                __builder.AddMarkupContent(266, "\r\n                            ");
                __builder.OpenElement(267, "button");
                __builder.AddAttribute(268, "class", "db-btn");
                __builder.AddAttribute(269, "type", "button");
                __builder.AddAttribute(270, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPlan(null)));
                __builder.AddContent(271, "Open the plan");
                __builder.CloseElement();
                __builder.CloseElement();
            }
            else
            {
                __builder.OpenElement(272, "div");
                __builder.AddAttribute(273, "class", "db-void");
                // Purely decorative concentric rings, hidden from assistive technology with
                // aria-hidden.
                __builder.AddMarkupContent(274, "<svg class=\"db-vr\" viewBox=\"0 0 380 380\" aria-hidden=\"true\"><circle cx=\"190\" cy=\"190\" r=\"35\"></circle><circle cx=\"190\" cy=\"190\" r=\"70\"></circle>\r\n                                <circle cx=\"190\" cy=\"190\" r=\"105\"></circle><circle cx=\"190\" cy=\"190\" r=\"140\"></circle>\r\n                                <circle cx=\"190\" cy=\"190\" r=\"175\"></circle><circle class=\"hf\" cx=\"190\" cy=\"190\" r=\"128\"></circle></svg>");
                // The pattern binds the non-null Draft to a local. ShowsDraft has already required
                // it to be non-null, so only the binding matters here.
                if (ShowsDraft && Draft is { } draft)
                {
                    __builder.OpenElement(275, "div");
                    __builder.AddAttribute(276, "class", "db-vt");
                    __builder.AddMarkupContent(277, "<span class=\"db-vk\">Assessment in progress</span>\r\n                                    ");
                    __builder.OpenElement(278, "b");
                    __builder.AddContent(279, draft.TypeDisplay);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(280, "\r\n                                    ");
                    __builder.OpenElement(281, "span");
                    __builder.AddMarkupContent(282, "\r\n                                        Started ");
                    __builder.AddContent(283, draft.StartedDate.ToStamp("d MMM yyyy"));
                    __builder.AddContent(284, draft.AuthorName is { Length: > 0 } author ? " by " + author : string.Empty);
                    __builder.AddMarkupContent(285, ".\r\n                                        ");
                    // The possessive switches between "Your" and the client's first name with
                    // "'s", matching the rest of the tab's own-record wording.
                    __builder.AddContent(286, OwnRecord ? "Your" : FirstName + "'s");
                    __builder.AddMarkupContent(287, " domains are rated when it is finalised.\r\n                                    ");
                    __builder.CloseElement();
                    if (Access.WritesAssessments)
                    {
                        __builder.OpenElement(288, "button");
                        __builder.AddAttribute(289, "class", "db-btn");
                        __builder.AddAttribute(290, "type", "button");
                        __builder.AddAttribute(291, "data-p", "1");
                        // Continuing and starting both navigate to the same assessment route with
                        // new=1. They differ only in the Access flag that allows the button:
                        // WritesAssessments here and StartsAssessments at 629.
                        __builder.AddAttribute(292, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo($"/people/{Data.ClientId}/assessment?new=1")));
                        __builder.AddContent(293, "Continue assessment");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                else
                {
                    __builder.OpenElement(294, "div");
                    __builder.AddAttribute(295, "class", "db-vt");
                    __builder.AddMarkupContent(296, "<b>No assessment yet</b>\r\n                                    ");
                    __builder.OpenElement(297, "span");
                    __builder.AddContent(298, OwnRecord ? "Your domains are rated at an assessment, with you present." : FirstName + "'s domains are rated at an assessment, with them present.");
                    __builder.AddMarkupContent(299, "\r\n                                        None has been recorded.\r\n                                    ");
                    __builder.CloseElement();
                    if (Access.StartsAssessments)
                    {
                        __builder.OpenElement(300, "button");
                        __builder.AddAttribute(301, "class", "db-btn");
                        __builder.AddAttribute(302, "type", "button");
                        __builder.AddAttribute(303, "data-p", "1");
                        __builder.AddAttribute(304, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo($"/people/{Data.ClientId}/assessment?new=1")));
                        __builder.AddContent(305, "New assessment");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();

        // The services and routines row exists only for worker viewers; a client sees services in
        // the rail instead.
        if (!ForTheClient)
        {
            __builder.OpenElement(306, "div");
            __builder.AddAttribute(307, "class", "db-two");
            __builder.AddAttribute(308, "data-w", "svc");

            // services and funding
            if (LockedOf("services", "funding") is { Count: > 0 } lockedServices)
            {
                __builder.AddContent(309, LockCard(lockedServices, "Services and funding", "Services", "Funding"));
            }
            else if (Shows("services", "funding"))
            {
                __builder.OpenElement(310, "section");
                __builder.AddAttribute(311, "class", "db-card");
                __builder.OpenComponent<DsCardHead>(312);
                __builder.AddComponentParameter(313, "Title", "Services and funding");
                __builder.AddComponentParameter(314, "Size", "body");
                __builder.AddComponentParameter(315, "Rule", true);
                __builder.AddComponentParameter(316, "Class", "db-h");
                // LineCount is blank when services are unread; otherwise it words the number of
                // current lines, including the extra ones Dash counts.
                __builder.AddComponentParameter(317, "CountWords", LineCount);
                __builder.AddAttribute(318, "Actions", (RenderFragment)(__builder2 =>
                {
                    // Each link appears only when the parent's Tabs list has that tab key, so a
                    // viewer without the tab gets no dead link.
                    if (OpensServices)
                    {
                        __builder2.OpenElement(319, "button");
                        __builder2.AddAttribute(320, "class", "slink");
                        __builder2.AddAttribute(321, "type", "button");
                        __builder2.AddAttribute(322, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTab("services")));
                        __builder2.AddContent(323, "Open Services");
                        __builder2.CloseElement();
                    }
                    if (OpensFunding)
                    {
                        __builder2.OpenElement(324, "button");
                        __builder2.AddAttribute(325, "class", "slink");
                        __builder2.AddAttribute(326, "type", "button");
                        __builder2.AddAttribute(327, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTab("funding")));
                        __builder2.AddContent(328, "Open Funding");
                        __builder2.CloseElement();
                    }
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(329, "\r\n                    ");
                __builder.OpenElement(330, "div");
                __builder.AddAttribute(331, "class", "db-body");
                // The unread message and the empty message are alternatives, but the line loop
                // below runs in either case over whatever Dash.Lines holds.
                if (Dash.ServicesUnread)
                {
                    __builder.OpenElement(332, "span");
                    __builder.AddAttribute(333, "class", "pempty");
                    __builder.AddContent(334, Dash.ServicesNotShown(OwnRecord));
                    __builder.CloseElement();
                }
                else if (Dash.Lines.Count == 0)
                {
                    __builder.AddMarkupContent(335, "<span class=\"pempty\">No current service line.</span>");
                }
                foreach (var line in Dash.Lines)
                {
                    __builder.OpenElement(336, "div");
                    __builder.AddAttribute(337, "class", "db-line");
                    __builder.OpenElement(338, "span");
                    __builder.AddAttribute(339, "class", "db-lh");
                    if (line.Rank is { Length: > 0 } rank)
                    {
                        __builder.OpenElement(340, "span");
                        __builder.AddAttribute(341, "class", "db-rank");
                        __builder.AddContent(342, rank);
                        __builder.CloseElement();
                    }
                    __builder.OpenElement(343, "span");
                    __builder.AddAttribute(344, "class", "db-ln");
                    __builder.AddContent(345, line.Service);
                    __builder.AddContent(346, " ");
                    __builder.OpenElement(347, "span");
                    __builder.AddAttribute(348, "class", "db-lc");
                    __builder.AddMarkupContent(349, "· ");
                    __builder.AddContent(350, line.Code);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(351, "\r\n                                    ");
                    __builder.OpenElement(352, "span");
                    __builder.AddAttribute(353, "class", "sw");
                    __builder.AddAttribute(354, "data-s", Tone(line.StatusTone));
                    __builder.AddContent(355, line.Status);
                    __builder.CloseElement();
                    __builder.AddMarkupContent(356, "\r\n                                    <span style=\"flex:1;min-width:8px\"></span>\r\n                                    ");
                    __builder.OpenElement(357, "span");
                    __builder.AddAttribute(358, "class", "db-lf");
                    __builder.AddContent(359, line.Term);
                    __builder.CloseElement();
                    // OffersClaim has already checked that CurrentDocumentId is not null, so
                    // .Value holds. It is copied into a local so each button's lambda passes its
                    // own line's document.
                    if (OffersClaim(line))
                    {
                        var claimDocument = line.CurrentDocumentId!.Value;
                        __builder.OpenElement(360, "button");
                        __builder.AddAttribute(361, "class", "slink");
                        __builder.AddAttribute(362, "type", "button");
                        __builder.AddAttribute(363, "title", "Add a claim against the current " + line.Service + " service authorisation");
                        __builder.AddAttribute(364, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddClaim(claimDocument)));
                        __builder.OpenComponent<DsStrokeIcon>(365);
                        __builder.AddComponentParameter(366, "Kind", "plus");
                        __builder.AddComponentParameter(367, "Size", "13px");
                        __builder.CloseComponent();
                        __builder.AddMarkupContent(368, "Add claim\r\n                                        ");
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                    // A money load failure replaces the bar with its message. A funded line
                    // otherwise gets a bar of three segments whose widths come from Pct; for
                    // example, SpentPercent 42.5 becomes "width:42.5%".
                    if (line.LoadFailure is { Length: > 0 } failure)
                    {
                        __builder.OpenElement(369, "span");
                        __builder.AddAttribute(370, "class", "db-lf");
                        __builder.AddContent(371, failure);
                        __builder.CloseElement();
                    }
                    else if (line.IsFunded)
                    {
                        __builder.OpenElement(372, "span");
                        __builder.AddAttribute(373, "class", "db-bar");
                        __builder.OpenElement(374, "i");
                        __builder.AddAttribute(375, "data-k", "spent");
                        __builder.AddAttribute(376, "style", "width:" + Pct(line.SpentPercent));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(377, "\r\n                                        ");
                        __builder.OpenElement(378, "i");
                        __builder.AddAttribute(379, "data-k", "pending");
                        __builder.AddAttribute(380, "style", "width:" + Pct(line.PendingPercent));
                        __builder.CloseElement();
                        __builder.AddMarkupContent(381, "\r\n                                ");
                        __builder.OpenElement(382, "i");
                        __builder.AddAttribute(383, "data-k", "projected");
                        __builder.AddAttribute(384, "style", "width:" + Pct(line.ProjectedPercent));
                        __builder.CloseElement();
                        __builder.CloseElement();
                    }
                    // The between text is written for any line that loaded, funded or not. The
                    // compact client view also requires IsFunded.
                    if (line.LoadFailure is null && line.Between is { Length: > 0 } between)
                    {
                        __builder.OpenElement(389, "span");
                        __builder.AddAttribute(390, "class", "db-lf");
                        __builder.AddContent(391, between);
                        __builder.CloseElement();
                    }
                    if (line.Facts.Count > 0)
                    {
                        __builder.OpenElement(392, "div");
                        __builder.AddAttribute(393, "class", "db-facts");
                        foreach (var fact in line.Facts)
                        {
                            __builder.OpenElement(394, "span");
                            __builder.AddAttribute(395, "class", "fk");
                            __builder.OpenElement(396, "span");
                            __builder.AddContent(397, fact.Label);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(398, "\r\n                                                ");
                            __builder.OpenElement(399, "b");
                            // FactTone maps "bad", "warn" and "ok" to CSS classes. Any other tone
                            // gives null, and the class attribute is then left off.
                            __builder.AddAttribute(400, "class", FactTone(fact.Tone));
                            __builder.AddContent(401, fact.Value);
                            __builder.CloseElement();
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
                // The extra-line note is marked with the warn tone; the earlier-line note below
                // carries no tone.
                if (Dash.ExtraLineNote is { Length: > 0 } extraNote)
                {
                    __builder.OpenElement(402, "span");
                    __builder.AddAttribute(403, "class", "db-earlier");
                    __builder.AddAttribute(404, "data-t", "warn");
                    __builder.AddContent(405, extraNote);
                    __builder.CloseElement();
                }
                if (Dash.EarlierLineNote is { Length: > 0 } earlierNote)
                {
                    __builder.OpenElement(406, "span");
                    __builder.AddAttribute(407, "class", "db-earlier");
                    __builder.AddContent(408, earlierNote);
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }

            // routines
            if (LockedOf("plans") is { Count: > 0 } lockedRoutines)
            {
                __builder.AddContent(409, LockCard(lockedRoutines, "Routines", "Plan"));
            }
            else if (Shows("plans"))
            {
                __builder.OpenElement(410, "section");
                __builder.AddAttribute(411, "class", "db-card");
                __builder.OpenComponent<DsCardHead>(412);
                __builder.AddComponentParameter(413, "Title", "Routines");
                __builder.AddComponentParameter(414, "Size", "body");
                __builder.AddComponentParameter(415, "Rule", true);
                __builder.AddComponentParameter(416, "Class", "db-h");
                __builder.AddComponentParameter(417, "Count", (int?)Dash.RoutineCount);
                __builder.AddAttribute(418, "ChildContent", (RenderFragment)(__builder2 =>
                {
                    __builder2.AddMarkupContent(419, "<span class=\"db-src\">Plan</span>");
                }));
                __builder.AddAttribute(420, "Actions", (RenderFragment)(__builder2 =>
                {
                    __builder2.OpenElement(421, "button");
                    __builder2.AddAttribute(422, "class", "slink");
                    __builder2.AddAttribute(423, "type", "button");
                    __builder2.AddAttribute(424, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPlan(null)));
                    __builder2.AddContent(425, "Open the plan");
                    __builder2.CloseElement();
                }));
                __builder.CloseComponent();
                __builder.AddMarkupContent(426, "\r\n                    ");
                __builder.OpenElement(427, "div");
                __builder.AddAttribute(428, "class", "db-body");
                __builder.AddAttribute(429, "style", "gap:0;padding-top:4px;display:flex;flex-direction:column;justify-content:space-between");
                // As with shifts, the empty message is followed by a loop that simply does nothing
                // when there are no routines.
                if (Dash.Routines.Count == 0)
                {
                    __builder.AddMarkupContent(430, "<span class=\"pempty\">No routine is recorded.</span>");
                }
                foreach (var routine in Dash.Routines)
                {
                    __builder.OpenElement(431, "div");
                    __builder.AddAttribute(432, "class", "rt");
                    __builder.OpenElement(433, "b");
                    // The task name passes through ProfileFormat.Text, and the days and time are
                    // joined with JoinMeta.
                    __builder.AddContent(434, ProfileFormat.Text(routine.TaskName));
                    __builder.CloseElement();
                    __builder.AddMarkupContent(435, "\r\n                                ");
                    __builder.OpenElement(436, "span");
                    __builder.AddContent(437, ProfileFormat.JoinMeta(new[] { routine.DaysDisplay, routine.TimeDisplay }));
                    __builder.CloseElement();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.AddMarkupContent(438, "\r\n\r\n    ");

        // The right-hand rail holds the feed and then either the attention card or the client's
        // compact services.
        __builder.OpenElement(439, "div");
        __builder.AddAttribute(440, "class", "db-rail");

        // the notes and journals feed
        if (LockedOf("notes") is { Count: > 0 } lockedNotes)
        {
            __builder.AddContent(441, LockCard(lockedNotes, "Notes", "Notes"));
        }
        else if (Shows("notes") || !NotesInFeed && JournalsInFeed)
        {
            __builder.OpenComponent<DsKindStrip>(442);
            __builder.AddComponentParameter(443, "Class", "db-feedtabs");
            // The segment strip offers only the kinds present in the feed. Picking one calls
            // PickFeed, which stores the key that ShowJournals reads on the next render.
            __builder.AddComponentParameter(444, "Segments", FeedSegments);
            __builder.AddComponentParameter(445, "Value", FeedKey);
            __builder.AddComponentParameter(446, "ValueChanged", EventCallback.Factory.Create<string>(this, PickFeed));
            __builder.AddComponentParameter(447, "AriaLabel", "Feed");
            __builder.CloseComponent();
            __builder.AddMarkupContent(448, "\r\n            ");
            __builder.OpenElement(449, "section");
            __builder.AddAttribute(450, "class", "db-card db-feed");
            __builder.AddAttribute(451, "data-tour", "profile-dash-feed");
            __builder.OpenComponent<DsCardHead>(452);
            // Title, source chip and actions all follow ShowJournals, so the card switches as a
            // whole between notes and journals.
            __builder.AddComponentParameter(453, "Title", ShowJournals ? "Journals" : "Notes");
            __builder.AddComponentParameter(454, "Size", "body");
            __builder.AddComponentParameter(455, "Rule", true);
            __builder.AddComponentParameter(456, "Class", "db-h");
            __builder.AddAttribute(457, "ChildContent", (RenderFragment)(__builder2 =>
            {
                if (ShowJournals)
                {
                    __builder2.AddMarkupContent(458, "<span class=\"db-src\">Plan</span>");
                }
            }));
            __builder.AddAttribute(459, "Actions", (RenderFragment)(__builder2 =>
            {
                // In the notes view, adding a note needs Access.CanAddNotes. "See all" needs
                // HasNotesTab, which also counts a locked notes tab, and jumps to the notes tab.
                if (!ShowJournals && Access.CanAddNotes)
                {
                    __builder2.OpenElement(460, "button");
                    __builder2.AddAttribute(461, "class", "slink");
                    __builder2.AddAttribute(462, "type", "button");
                    __builder2.AddAttribute(463, "title", OwnRecord ? "Add a note to your record" : "Add a note to " + FirstName + "'s record");
                    __builder2.AddAttribute(464, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddNote));
                    __builder2.OpenComponent<DsStrokeIcon>(465);
                    __builder2.AddComponentParameter(466, "Kind", "plus");
                    __builder2.AddComponentParameter(467, "Size", "13px");
                    __builder2.CloseComponent();
                    __builder2.AddMarkupContent(468, "Note\r\n                            ");
                    __builder2.CloseElement();
                }
                if (!ShowJournals && HasNotesTab)
                {
                    __builder2.OpenElement(469, "button");
                    __builder2.AddAttribute(470, "class", "slink");
                    __builder2.AddAttribute(471, "type", "button");
                    __builder2.AddAttribute(472, "title", OwnRecord ? "Open your Notes tab" : "Open " + FirstName + "'s Notes tab");
                    __builder2.AddAttribute(473, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTab("notes")));
                    __builder2.AddContent(474, "See all");
                    __builder2.CloseElement();
                }
                // In the journals view, the action toggles paged reading. "See all" starts it by
                // creating _all, and "Newest only" closes it and drops back to Dash.Journals.
                if (ShowJournals)
                {
                    if (_all is null)
                    {
                        __builder2.OpenElement(475, "button");
                        __builder2.AddAttribute(476, "class", "slink");
                        __builder2.AddAttribute(477, "type", "button");
                        __builder2.AddAttribute(478, "title", OwnRecord ? "Read all of your journal entries" : "Read all of " + FirstName + "'s journal entries");
                        __builder2.AddAttribute(479, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OpenAllJournalsAsync));
                        __builder2.AddContent(480, "See all");
                        __builder2.CloseElement();
                    }
                    else
                    {
                        __builder2.OpenElement(481, "button");
                        __builder2.AddAttribute(482, "class", "slink");
                        __builder2.AddAttribute(483, "type", "button");
                        __builder2.AddAttribute(484, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAllJournals));
                        __builder2.AddContent(485, "Newest only");
                        __builder2.CloseElement();
                    }
                }
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(486, "\r\n                ");
            __builder.OpenElement(487, "div");
            __builder.AddAttribute(488, "class", "db-body");
            // Journals come from the paged reader while it is open, falling back to Dash.Journals
            // if it has no entries list; notes always come from Dash.Notes.
            IReadOnlyList<FeedEntryDto> entries = ShowJournals ? _all?.Entries ?? Dash.Journals : Dash.Notes;
            // A note about reviewed-only entries is asked of ProfileJournals only while paged
            // reading is open, and written only when it returns text.
            if (ShowJournals && _all is not null && ProfileJournals.AllReviewedOnlyNote(_all.ReviewedOnly, ReadsOwnJournal) is { } reviewedNote)
            {
                __builder.OpenElement(489, "span");
                __builder.AddAttribute(490, "class", "pempty");
                __builder.AddContent(491, reviewedNote);
                __builder.CloseElement();
            }
            if (entries.Count == 0)
            {
                __builder.OpenElement(492, "span");
                __builder.AddAttribute(493, "class", "pempty");
                __builder.AddContent(494, ShowJournals ? "No journal entry yet." : "No note yet.");
                __builder.CloseElement();
            }
            foreach (var entry in entries)
            {
                // Highlighting applies only in the journals view. Only there does each row get the
                // db-feed-{id} element id that the scroll in OnAfterRenderAsync looks for.
                bool picked = ShowJournals && SelectedEntry == entry.Id;
                __builder.OpenElement(495, "div");
                __builder.AddAttribute(496, "class", "db-rec");
                __builder.AddAttribute(497, "id", ShowJournals ? $"db-feed-{entry.Id}" : null);
                __builder.AddAttribute(498, "data-on", picked ? "1" : null);
                __builder.AddAttribute(499, "aria-current", picked ? "true" : null);
                __builder.OpenElement(500, "span");
                __builder.AddAttribute(501, "class", "db-tx");
                __builder.AddContent(502, ProfileFormat.Text(entry.Text));
                __builder.CloseElement();
                __builder.AddMarkupContent(503, "\r\n                            ");
                __builder.OpenElement(504, "span");
                __builder.AddAttribute(505, "class", "db-meta");
                __builder.OpenElement(506, "span");
                __builder.AddContent(507, ProfileFormat.Text(entry.AuthorName));
                __builder.CloseElement();
                __builder.AddMarkupContent(508, "\r\n                                ");
                __builder.OpenElement(509, "span");
                __builder.AddContent(510, entry.Date.ToStamp("d MMM yyyy"));
                __builder.CloseElement();
                if (entry.Against is { Length: > 0 } against)
                {
                    __builder.OpenElement(511, "span");
                    __builder.AddAttribute(512, "class", "ag");
                    __builder.AddContent(513, against);
                    __builder.CloseElement();
                }
                // Per-entry status is available only from the paged reader, so it is absent in the
                // newest-only view.
                if (ShowJournals && _all?.StatusOf(entry.Id) is { } status)
                {
                    __builder.OpenElement(514, "span");
                    __builder.AddContent(515, status);
                    __builder.CloseElement();
                }
                if (ShowJournals)
                {
                    __builder.OpenComponent<JournalPhotos>(516);
                    __builder.AddComponentParameter(517, "PhotoIds", entry.PhotoIds);
                    // The photos' description uses the client's first name even on the viewer's
                    // own record.
                    __builder.AddComponentParameter(518, "About", FirstName + "'s journal entry of " + entry.Date.ToStamp("d MMM yyyy"));
                    __builder.CloseComponent();
                }
                // The rewrite offer depends on the paged reader, the viewer id and the
                // journal-writing flag. "== true" turns a null result, when the reader is closed,
                // into false. The entry id is copied to a local for the click lambda.
                if (ShowJournals && _all?.OffersRewrite(entry.Id, Access.ViewerUserId, Access.WritesJournals) == true)
                {
                    int rewriteId = entry.Id;
                    __builder.OpenElement(519, "button");
                    __builder.AddAttribute(520, "class", "slink");
                    __builder.AddAttribute(521, "type", "button");
                    __builder.AddAttribute(522, "title", "Rewrite your returned entry with the reviewer's notes");
                    __builder.AddAttribute(523, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo(ToDoListRows.JournalReturnedRoute(Data.ClientId, rewriteId))));
                    __builder.AddContent(524, "Rewrite");
                    __builder.CloseElement();
                }
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Failure, loading and "Show older entries" controls exist only while paged reading is
            // open. Busy takes precedence over More, so an older-page button never shows during a
            // load.
            if (ShowJournals && _all is not null)
            {
                if (_allFailure is { } allFailure)
                {
                    __builder.OpenElement(525, "span");
                    __builder.AddAttribute(526, "class", "pempty");
                    __builder.AddAttribute(527, "role", "alert");
                    __builder.AddContent(528, allFailure);
                    __builder.CloseElement();
                }
                if (_all.Busy)
                {
                    __builder.AddMarkupContent(529, "<span class=\"pempty\" role=\"status\">Loading the journal entries…</span>");
                }
                else if (_all.More)
                {
                    __builder.OpenElement(530, "button");
                    __builder.AddAttribute(531, "class", "slink");
                    __builder.AddAttribute(532, "type", "button");
                    __builder.AddAttribute(533, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadOlderJournalsAsync));
                    __builder.AddContent(534, "Show older entries");
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }

        // the client's services, or what needs a worker's attention
        if (ForTheClient)
        {
            __builder.AddContent(535, CompactServices);
        }
        else if (LockedOf("plans", "incidents") is { Count: > 0 } lockedAttention)
        {
            __builder.AddContent(536, LockCard(lockedAttention, "Attention", "Risks", "Incidents"));
        }
        else if (Shows("plans", "incidents"))
        {
            __builder.OpenElement(537, "section");
            __builder.AddAttribute(538, "class", "db-card");
            __builder.AddAttribute(539, "data-tour", "profile-dash-attention");
            __builder.OpenComponent<DsCardHead>(540);
            __builder.AddComponentParameter(541, "Title", "Attention");
            __builder.AddComponentParameter(542, "Size", "body");
            __builder.AddComponentParameter(543, "Rule", true);
            __builder.AddComponentParameter(544, "Class", "db-h");
            // AttentionCount words the counts of open risks and open incidents for the head.
            __builder.AddComponentParameter(545, "CountWords", AttentionCount);
            __builder.AddAttribute(546, "ChildContent", (RenderFragment)(__builder2 =>
            {
                __builder2.AddMarkupContent(547, "<span class=\"db-src\">Risks</span>\r\n                        ");
                __builder2.AddMarkupContent(548, "<span class=\"db-src\">Incidents</span>");
            }));
            __builder.AddAttribute(549, "Actions", (RenderFragment)(__builder2 =>
            {
                __builder2.OpenElement(550, "button");
                __builder2.AddAttribute(551, "class", "slink");
                __builder2.AddAttribute(552, "type", "button");
                __builder2.AddAttribute(553, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPlan(null)));
                __builder2.AddContent(554, "All risks");
                __builder2.CloseElement();
            }));
            __builder.CloseComponent();
            __builder.AddMarkupContent(555, "\r\n                ");
            __builder.OpenElement(556, "div");
            __builder.AddAttribute(557, "class", "db-body");
            __builder.AddAttribute(558, "style", "gap:6px");
            // As with shifts and routines, the empty message is followed by a loop that runs no
            // times.
            if (Dash.Risks.Count == 0)
            {
                __builder.AddMarkupContent(559, "<span class=\"pempty\">No unresolved risk.</span>");
            }
            foreach (var risk in Dash.Risks)
            {
                __builder.OpenElement(560, "div");
                __builder.AddAttribute(561, "class", "att");
                __builder.OpenElement(562, "span");
                __builder.AddAttribute(563, "class", "ah");
                __builder.OpenElement(564, "b");
                __builder.AddContent(565, ProfileFormat.Text(risk.Summary));
                __builder.CloseElement();
                __builder.AddMarkupContent(566, "\r\n                                ");
                __builder.OpenElement(567, "span");
                __builder.AddAttribute(568, "class", "sw");
                __builder.AddAttribute(569, "data-s", Tone(risk.Tone));
                __builder.AddContent(570, risk.Level);
                __builder.CloseElement();
                __builder.CloseElement();
                __builder.AddMarkupContent(571, "\r\n                            ");
                __builder.OpenElement(572, "span");
                __builder.AddAttribute(573, "class", "ai");
                // Domain, probability and the lower-cased severity are joined by JoinMeta into one
                // meta line.
                __builder.AddContent(574, ProfileFormat.JoinMeta(new[] { risk.DomainName, risk.ProbabilityDisplay, risk.SeverityDisplay.ToLowerInvariant() }));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The incidents subheading and list appear only when Dash has at least one incident.
            if (Dash.Incidents.Count > 0)
            {
                __builder.AddMarkupContent(575, "<span class=\"db-sub\">Incidents</span>");
                foreach (var incident in Dash.Incidents)
                {
                    // Expansion state lives in _openIncidents, keyed by incident id, so it
                    // survives re-renders. detailId ties the button's aria-controls to the id of
                    // the detail list.
                    bool expanded = _openIncidents.Contains(incident.Id);
                    string detailId = $"db-inc-{incident.Id}";
                    __builder.OpenElement(576, "div");
                    __builder.AddAttribute(577, "class", "att");
                    __builder.OpenElement(578, "button");
                    __builder.AddAttribute(579, "type", "button");
                    __builder.AddAttribute(580, "class", "att-tog");
                    __builder.AddAttribute(581, "aria-expanded", expanded ? "true" : "false");
                    __builder.AddAttribute(582, "aria-controls", detailId);
                    __builder.AddAttribute(583, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleIncident(incident.Id)));
                    __builder.OpenElement(584, "span");
                    __builder.AddAttribute(585, "class", "ai");
                    __builder.OpenElement(586, "b");
                    __builder.AddContent(587, incident.TypeDisplay);
                    __builder.AddContent(588, ", ");
                    __builder.AddContent(589, incident.IncidentDate.ToStamp("d MMM"));
                    __builder.CloseElement();
                    // A collapsed incident shows a one-line preview of at most 120 characters from
                    // Trim. An expanded one drops the preview and shows the full IncidentDetail
                    // list below.
                    if (!expanded && incident.Description is { Length: > 0 } description)
                    {
                        __builder.AddContent(590, " — " + Trim(description) + " ");
                    }
                    __builder.OpenElement(591, "span");
                    // Open incidents get the warn class on their status; closed ones get an empty
                    // class value.
                    __builder.AddAttribute(592, "class", incident.IsOpen ? "db-warn" : "");
                    __builder.AddContent(593, incident.StatusDisplay);
                    __builder.CloseElement();
                    __builder.CloseElement();
                    __builder.AddMarkupContent(594, "\r\n                                    ");
                    __builder.OpenComponent<DsStrokeIcon>(595);
                    __builder.AddComponentParameter(596, "Kind", expanded ? "chev-up" : "chev-down");
                    __builder.AddComponentParameter(597, "Size", "13px");
                    __builder.CloseComponent();
                    __builder.CloseElement();
                    if (expanded)
                    {
                        __builder.OpenElement(598, "dl");
                        __builder.AddAttribute(599, "class", "att-full");
                        __builder.AddAttribute(600, "id", detailId);
                        foreach (var (label, value) in IncidentDetail(incident))
                        {
                            __builder.OpenElement(601, "dt");
                            __builder.AddContent(602, label);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(603, "\r\n                                            ");
                            __builder.OpenElement(604, "dd");
                            __builder.AddContent(605, value);
                            __builder.CloseElement();
                        }
                        __builder.CloseElement();
                    }
                    __builder.CloseElement();
                }
            }
            __builder.CloseElement();
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    }

    // The client's own goals, five at most, with how far along each is.
    private RenderFragment GoalsCard => __builder =>
    {
        if (LockedOf("plans") is { Count: > 0 } locked)
        {
            __builder.AddContent(0, LockCard(locked, "My goals", "Plan"));
            return;
        }
        if (!Shows("plans"))
        {
            return;
        }
        IReadOnlyList<ClientGoals.Row> rows = Plan is null ? Array.Empty<ClientGoals.Row>() : ClientGoals.Rows(Plan);
        __builder.OpenElement(606, "section");
        __builder.AddAttribute(607, "class", "db-card");
        __builder.AddAttribute(608, "data-tour", "profile-dash-goals");
        __builder.OpenComponent<DsCardHead>(609);
        __builder.AddComponentParameter(610, "Title", "My goals");
        __builder.AddComponentParameter(611, "Size", "body");
        __builder.AddComponentParameter(612, "Rule", true);
        __builder.AddComponentParameter(613, "Class", "db-h");
        // The caption is left null when there are no rows, so the head shows no count wording.
        __builder.AddComponentParameter(614, "CountWords", rows.Count > 0 ? ClientGoals.Caption(rows) : null);
        __builder.AddAttribute(615, "Actions", (RenderFragment)(__builder2 =>
        {
            __builder2.OpenElement(616, "button");
            __builder2.AddAttribute(617, "class", "slink");
            __builder2.AddAttribute(618, "type", "button");
            __builder2.AddAttribute(619, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenPlan(null)));
            __builder2.AddContent(620, "Open the plan");
            __builder2.CloseElement();
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(621, "\r\n            ");
        __builder.OpenElement(622, "div");
        __builder.AddAttribute(623, "class", "db-body");
        __builder.AddAttribute(624, "style", "gap:6px");
        if (rows.Count == 0)
        {
            __builder.AddMarkupContent(625, "<span class=\"pempty\">No goal is on the plan yet.</span>");
        }
        // At most five rows are drawn, with the rest summarised below. For example, 8 rows show 5
        // and then "3 more on the plan."
        foreach (var row in rows.Take(5))
        {
            __builder.OpenElement(626, "div");
            __builder.AddAttribute(627, "class", "db-line");
            __builder.OpenElement(628, "span");
            __builder.AddAttribute(629, "class", "db-lh");
            __builder.OpenElement(630, "span");
            __builder.AddAttribute(631, "class", "db-ln");
            __builder.AddContent(632, row.Statement);
            if (row.DomainName is { } domain)
            {
                __builder.OpenElement(633, "span");
                __builder.AddAttribute(634, "class", "db-lc");
                __builder.AddMarkupContent(635, " · ");
                __builder.AddContent(636, domain);
                __builder.CloseElement();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(637, "\r\n                            ");
            __builder.OpenElement(638, "span");
            __builder.AddAttribute(639, "class", "sw");
            __builder.AddAttribute(640, "data-s", Tone(row.State.Tone));
            __builder.AddContent(641, row.State.Label);
            __builder.CloseElement();
            // The steps tally is written only when the goal has at least one step. The spacer
            // before it pushes the tally to the far end.
            if (row.Steps > 0)
            {
                __builder.AddMarkupContent(642, "<span style=\"flex:1;min-width:8px\"></span>\r\n                                ");
                __builder.OpenElement(643, "span");
                __builder.AddAttribute(644, "class", "db-lf");
                __builder.AddContent(645, row.StepsDone);
                __builder.AddContent(646, " of ");
                __builder.AddContent(647, row.Steps);
                __builder.AddContent(648, " steps");
                __builder.CloseElement();
            }
            __builder.CloseElement();
            // The bar needs HasBar and a non-null Fraction. The fraction is a 0 to 1 value scaled
            // by 100, so 0.4 becomes "width:40%", with the Progress words as its accessible label.
            if (row.Progress is { HasBar: true, Fraction: { } fraction })
            {
                __builder.OpenElement(649, "span");
                __builder.AddAttribute(650, "class", "db-bar");
                __builder.AddAttribute(651, "role", "img");
                __builder.AddAttribute(652, "aria-label", row.Progress.Words);
                __builder.OpenElement(653, "i");
                __builder.AddAttribute(654, "data-k", "spent");
                __builder.AddAttribute(655, "style", "width:" + Pct(fraction * 100d));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        if (rows.Count > 5)
        {
            __builder.OpenElement(656, "span");
            __builder.AddAttribute(657, "class", "db-earlier");
            __builder.AddContent(658, rows.Count - 5);
            __builder.AddContent(659, " more on the plan.");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    // The client's services in brief; funding is named only where something is funded.
    private RenderFragment CompactServices => __builder =>
    {
        if (LockedOf("services", "funding") is { Count: > 0 } locked)
        {
            __builder.AddContent(0, LockCard(locked, "Services and funding", "Services", "Funding"));
            return;
        }
        if (!Shows("services", "funding"))
        {
            return;
        }
        // Read once so the title, link target and link text all agree within this render.
        bool funded = AnyFunded;
        __builder.OpenElement(660, "section");
        __builder.AddAttribute(661, "class", "db-card");
        __builder.AddAttribute(662, "data-tour", "profile-dash-services");
        __builder.OpenComponent<DsCardHead>(663);
        __builder.AddComponentParameter(664, "Title", funded ? "Services and funding" : "My services");
        __builder.AddComponentParameter(665, "Size", "body");
        __builder.AddComponentParameter(666, "Rule", true);
        __builder.AddComponentParameter(667, "Class", "db-h");
        __builder.AddAttribute(668, "Actions", (RenderFragment)(__builder2 =>
        {
            // This reads as (funded && OpensFunding) || OpensServices. For example, an unfunded
            // client with a funding tab but no services tab gets no link, and a funded client with
            // both tabs gets "Open Funding".
            if (funded && OpensFunding || OpensServices)
            {
                __builder2.OpenElement(669, "button");
                __builder2.AddAttribute(670, "class", "slink");
                __builder2.AddAttribute(671, "type", "button");
                __builder2.AddAttribute(672, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => GoTab(funded && OpensFunding ? "funding" : "services")));
                __builder2.AddContent(673, funded && OpensFunding ? "Open Funding" : "Open Services");
                __builder2.CloseElement();
            }
        }));
        __builder.CloseComponent();
        __builder.AddMarkupContent(674, "\r\n            ");
        __builder.OpenElement(675, "div");
        __builder.AddAttribute(676, "class", "db-body");
        __builder.AddAttribute(677, "style", "gap:10px");
        if (Dash.ServicesUnread)
        {
            __builder.OpenElement(678, "span");
            __builder.AddAttribute(679, "class", "pempty");
            __builder.AddContent(680, Dash.ServicesNotShown(OwnRecord));
            __builder.CloseElement();
        }
        else if (Dash.Lines.Count == 0)
        {
            __builder.AddMarkupContent(681, "<span class=\"pempty\">No current service line.</span>");
        }
        foreach (var line in Dash.Lines)
        {
            __builder.OpenElement(682, "div");
            __builder.AddAttribute(683, "class", "db-line");
            __builder.AddAttribute(684, "style", "gap:6px");
            __builder.OpenElement(685, "span");
            __builder.AddAttribute(686, "class", "db-lh");
            __builder.OpenElement(687, "span");
            __builder.AddAttribute(688, "class", "db-ln");
            __builder.AddContent(689, line.Service);
            __builder.CloseElement();
            __builder.AddMarkupContent(690, "\r\n                            ");
            __builder.OpenElement(691, "span");
            __builder.AddAttribute(692, "class", "sw");
            __builder.AddAttribute(693, "data-s", Tone(line.StatusTone));
            __builder.AddContent(694, line.Status);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(695, "\r\n                        ");
            __builder.OpenElement(696, "span");
            __builder.AddAttribute(697, "class", "db-lf");
            __builder.AddContent(698, line.Term);
            __builder.CloseElement();
            // A load failure replaces the bar. Unlike the worker card, the client bar has only the
            // spent and pending segments.
            if (line.LoadFailure is { Length: > 0 } failure)
            {
                __builder.OpenElement(699, "span");
                __builder.AddAttribute(700, "class", "db-lf");
                __builder.AddContent(701, failure);
                __builder.CloseElement();
            }
            else if (line.IsFunded)
            {
                __builder.OpenElement(702, "span");
                __builder.AddAttribute(703, "class", "db-bar");
                __builder.OpenElement(704, "i");
                __builder.AddAttribute(705, "data-k", "spent");
                __builder.AddAttribute(706, "style", "width:" + Pct(line.SpentPercent));
                __builder.CloseElement();
                __builder.AddMarkupContent(707, "\r\n                                ");
                __builder.OpenElement(708, "i");
                __builder.AddAttribute(709, "data-k", "pending");
                __builder.AddAttribute(710, "style", "width:" + Pct(line.PendingPercent));
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Here the between text also needs the line to be funded; unfunded lines show no
            // between text.
            if (line.LoadFailure is null && line.IsFunded && line.Between is { Length: > 0 } between)
            {
                __builder.OpenElement(711, "span");
                __builder.AddAttribute(712, "class", "db-lf");
                __builder.AddContent(713, between);
                __builder.CloseElement();
            }
            // For an unfunded line, the fact labelled exactly "Allocation" is dropped and all
            // other facts stay.
            IEnumerable<FundingFact> facts = line.IsFunded ? line.Facts : line.Facts.Where(f => f.Label != "Allocation");
            foreach (var fact in facts)
            {
                __builder.OpenElement(714, "div");
                __builder.AddAttribute(715, "class", "rt");
                __builder.OpenElement(716, "b");
                __builder.AddContent(717, fact.Label);
                __builder.CloseElement();
                __builder.OpenElement(718, "span");
                __builder.AddAttribute(719, "class", FactTone(fact.Tone));
                __builder.AddContent(720, fact.Value);
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // The claim button needs a funded line on top of every OffersClaim condition;
            // OffersClaim has already checked CurrentDocumentId is not null.
            if (line.IsFunded && OffersClaim(line))
            {
                var claimDocument = line.CurrentDocumentId!.Value;
                __builder.OpenElement(721, "button");
                __builder.AddAttribute(722, "class", "slink");
                __builder.AddAttribute(723, "type", "button");
                __builder.AddAttribute(724, "style", "justify-self:start");
                __builder.AddAttribute(725, "title", "Add a claim against the current " + line.Service + " service authorisation");
                __builder.AddAttribute(726, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddClaim(claimDocument)));
                __builder.OpenComponent<DsStrokeIcon>(727);
                __builder.AddComponentParameter(728, "Kind", "plus");
                __builder.AddComponentParameter(729, "Size", "13px");
                __builder.CloseComponent();
                __builder.AddMarkupContent(730, "Add claim\r\n                            ");
                __builder.CloseElement();
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
    };

    /// <summary>
    /// Incident ids currently expanded in the attention card; ToggleIncident is the only writer.
    /// </summary>
    private readonly HashSet<int> _openIncidents = new();

    /// <summary>
    /// Remove returns false when the id was not present, so one call opens a closed incident and
    /// the next closes it again.
    /// </summary>
    private void ToggleIncident(int id)
    {
        if (!_openIncidents.Remove(id))
        {
            _openIncidents.Add(id);
        }
    }

    /// <summary>
    /// Everything worth reading on an incident: when, the seriousness, what led up to it, what happened, who else is in it, the action taken,
    /// whether something more is needed, who filed it, and where it stands.
    /// </summary>
    private static IEnumerable<(string Label, string Value)> IncidentDetail(IncidentSummaryDto incident)
    {
        // The time is added only when the start has a time. The end is added only when it also has
        // a time and differs from the start, giving the date, the start clock and then "to" with
        // the end clock. An equal end adds nothing.
        string when = incident.IncidentDate.Date.ToStamp("d MMM yyyy");
        if (incident.StartTime is { } start && NzStamp.HasTime(start))
        {
            when = $"{when}, {NzStamp.Clock(start)}";
            if (incident.EndTime is { } end && NzStamp.HasTime(end) && end != start)
            {
                when = $"{when} to {NzStamp.Clock(end)}";
            }
        }
        yield return ("When", when);
        // Each optional row passes through Text, so null, empty or whitespace-only fields are left
        // out rather than shown blank.
        if (Text(incident.SeverityDisplay) is { } severity)
        {
            yield return ("Seriousness", severity);
        }
        if (Text(incident.EventsBeforeIncident) is { } before)
        {
            yield return ("Leading up to it", before);
        }
        if (Text(incident.Description) is { } description)
        {
            yield return ("What happened", description);
        }
        if (Text(incident.OtherPeopleInvolved) is { } others)
        {
            yield return ("Others involved", others);
        }
        if (Text(incident.ActionsTaken) is { } action)
        {
            yield return ("Action taken", action);
        }
        // The further-action row appears when more action is required, showing the comments or
        // "Needed", or when the incident is no longer open, showing "None needed". An open
        // incident with nothing further required gets no row.
        if (incident.FurtherActionRequired || !incident.IsOpen)
        {
            yield return ("Further action", incident.FurtherActionRequired
                ? Text(incident.FurtherActionComments) ?? "Needed"
                : "None needed");
        }
        // The filer's name is needed for this row, and the filing date is appended only when
        // present.
        if (incident.FiledByName is { Length: > 0 } filedBy)
        {
            yield return ("Filed by", incident.DateFiled is { } filed
                ? $"{filedBy}, {filed.ToStamp("d MMM yyyy")}"
                : filedBy);
        }
        // A closing date takes over the status row; otherwise the incident's own StatusDisplay is
        // shown.
        yield return ("Status", incident.DateClosed is { } closed
            ? $"Closed {closed.ToStamp("d MMM yyyy")}"
            : incident.StatusDisplay);
    }

    /// <summary>The text trimmed, or null where it is blank.</summary>
    private static string? Text(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();

    /// <summary>The text on one line, cut to 120 characters with an ellipsis.</summary>
    private static string Trim(string text)
    {
        // Line breaks become spaces first, so a multi-line description previews on one line.
        // Anything over 120 characters keeps its first 119, trims trailing spaces and adds "…".
        // For example, 200 characters give at most 120, and exactly 120 stay whole.
        string line = text.ReplaceLineEndings(" ").Trim();
        return line.Length <= 120 ? line : line[..119].TrimEnd() + "…";
    }

    /// <summary>
    /// Js drives the scroll to a picked journal entry, Nav handles assessment and rewrite routes,
    /// and Api loads feedback asks, journal pages and line money.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// Raised with a section key when a locked tile's ask button is pressed.
    /// </summary>
    [Parameter] public EventCallback<string> OnAsk { get; set; }

    /// <summary>
    /// Cascaded profile context giving the access requests, the viewing role, the person's first
    /// name and the send and withdraw handlers. When it is null, lock cards render nothing.
    /// </summary>
    [CascadingParameter] public ProfileContext? Ctx { get; set; }

    /// <summary>
    /// False when any named section is on request or absent. For example, Shows("services",
    /// "funding") with "funding" on request is false.
    /// </summary>
    private bool Shows(params string[] sections) => !sections.Any(s => OnRequest.Contains(s) || Absent.Contains(s));

    /// <summary>
    /// Delegates to SectionLockRules.Locked with OnRequest alone; Absent plays no part in locking.
    /// </summary>
    private IReadOnlyList<string> LockedOf(params string[] sections) => SectionLockRules.Locked(OnRequest, sections);

    /// <summary>
    /// Builds the lock card lazily as a fragment. If Ctx or its requests are missing it emits
    /// nothing, so a locked section can vanish entirely instead of showing a card.
    /// </summary>
    private RenderFragment LockCard(IReadOnlyList<string> sectionKeys, string title, params string[] sources) => __builder =>
    {
        if (Ctx?.Requests() is not { } requests)
        {
            return;
        }
        __builder.OpenComponent<SectionLock>(731);
        __builder.AddComponentParameter(732, "Card", true);
        __builder.AddComponentParameter(733, "Dashboard", true);
        __builder.AddComponentParameter(734, "SectionKeys", sectionKeys);
        __builder.AddComponentParameter(735, "Label", title);
        __builder.AddComponentParameter(736, "Sources", sources);
        __builder.AddComponentParameter(737, "Requests", requests);
        __builder.AddComponentParameter(738, "PersonFirst", Ctx.PersonFirst());
        __builder.AddComponentParameter(739, "ViewingAs", Ctx.ViewingAs());
        // The send and withdraw handlers come from the context, not from this component's
        // parameters.
        __builder.AddComponentParameter(740, "OnSend", Ctx.SendRequest);
        __builder.AddComponentParameter(741, "OnWithdraw", Ctx.WithdrawRequest);
        __builder.CloseComponent();
    };

    /// <summary>
    /// Maps a tile's Source text to the section key used by LockedOf.
    /// </summary>
    private static string TileSection(string source) => SectionLockRules.TileSection(source);

    /// <summary>
    /// Callbacks handed to the parent: OnTab takes a tab key, OnPlan a domain id or null for the
    /// plan's start, and OnAddClaim a document id.
    /// </summary>
    [Parameter] public EventCallback<string> OnTab { get; set; }
    [Parameter] public EventCallback<int?> OnPlan { get; set; }
    [Parameter] public EventCallback OnAddNote { get; set; }
    [Parameter] public EventCallback<int> OnAddClaim { get; set; }

    [Parameter] public EventCallback OnOpenTeams { get; set; }

    [Parameter] public EventCallback<AgreementOpen> OnAgreement { get; set; }

    /// <summary>
    /// A feed kind asked for by the route. Only "journals" and "notes" are honoured, in
    /// OnParametersSet.
    /// </summary>
    [Parameter] public string? OpenFeed { get; set; }

    /// <summary>
    /// The journal entry to highlight; OnAfterRenderAsync scrolls to it once per new value.
    /// </summary>
    [Parameter] public int? SelectedEntry { get; set; }

    /// <summary>
    /// The last entry scrolled to, so a repeated render with the same SelectedEntry does not scroll
    /// again.
    /// </summary>
    private int? _scrolledTo;

    /// <summary>
    /// Uses the first word of FirstName, falling back to FullName when FirstWord gives null.
    /// </summary>
    private string FirstName => ProfileFormat.FirstWord(User.FirstName) ?? User.FullName;
    /// <summary>
    /// The feed kind the viewer picked. Empty means no pick yet, and ShowJournals then falls back
    /// to Dash.JournalsOpenFirst.
    /// </summary>
    private string _feed = string.Empty;
    /// <summary>
    /// The route value last applied. A user pick therefore survives later parameter sets that carry
    /// the same OpenFeed; only a change of OpenFeed overrides it.
    /// </summary>
    private string? _feedFromRoute;
    /// <summary>
    /// A placeholder until OnParametersSet builds the real dashboard. Blazor calls OnParametersSet
    /// before the first render, so rendering sees a built one.
    /// </summary>
    private ProfileDashboard Dash = ProfileDashboard.Failed(0, string.Empty);
    /// <summary>
    /// Money per service line id, kept across parameter sets and fed into every
    /// ProfileDashboard.Build call.
    /// </summary>
    private readonly Dictionary<int, DashboardLineMoney> _money = new();
    /// <summary>
    /// The client id whose money has been loaded. It starts at -1 so the first client seen triggers
    /// a load.
    /// </summary>
    private int _loadedFor = -1;
    private ApptFeedbackAskDto? _feedbackAsk;

    /// <summary>
    /// Keeps the first ask not yet given whose rating or no-show window is open. It re-renders only
    /// when one is found, because OnAfterRenderAsync does not re-render by itself. Any exception is
    /// swallowed and the ask stays null.
    /// </summary>
    private async Task LoadFeedbackAskAsync()
    {
        try
        {
            var asks = await Api.GetFeedbackAsksAsync();
            _feedbackAsk = asks.FirstOrDefault(a => a.Given is null && (a.RatingOpen || a.NoShowOpen));
            if (_feedbackAsk is not null)
            {
                StateHasChanged();
            }
        }
        catch (Exception)
        {
            // An outage here has no user-facing meaning from a background load.
        }
    }

    /// <summary>
    /// Rebuilds the dashboard on every parameter set with the current money cache and today's date,
    /// so a change of client or data shows at once, even before money loads.
    /// </summary>
    protected override void OnParametersSet()
    {
        Dash = ProfileDashboard.Build(Data, User, Services, _money, DateTime.Today);
        // Applies the route's feed kind only when it is a known kind and differs from the last one
        // applied. For example, OpenFeed "journals" twice in a row overrides a user's "notes" pick
        // only the first time.
        if (OpenFeed is "journals" or "notes" && OpenFeed != _feedFromRoute)
        {
            _feedFromRoute = OpenFeed;
            _feed = OpenFeed;
        }
    }

    /// <summary>
    /// Runs three steps in order after each render: a scroll to a newly picked entry, the feedback
    /// ask on the first render only, then the line-money load once per client id.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (SelectedEntry is { } picked && _scrolledTo != picked)
        {
            // Recorded before the await, so a scroll that fails is not retried on later renders.
            _scrolledTo = picked;
            try
            {
                // Looks up the element by the db-feed-{id} id that the feed sets only in the
                // journals view and scrolls it to the centre. If the element is missing, the
                // optional chaining makes it a no-op.
                await Js.InvokeVoidAsync("eval", $"document.getElementById('db-feed-{picked}')?.scrollIntoView({{block:'center'}})");
            }
            catch (Exception)
            {
                // The entry is still on screen; only the scroll refused.
            }
        }
        if (firstRender)
        {
            await LoadFeedbackAskAsync();
        }
        // No services given, or this client already loaded, means nothing more to do.
        if (Services is null || _loadedFor == Data.ClientId)
        {
            return;
        }
        // Set before the awaits below, so a render that happens while lines are loading does not
        // start a second load for the same client.
        _loadedFor = Data.ClientId;
        // A snapshot of the live lines, so the loop below works on a fixed list.
        var lines = Services.LiveLines.ToList();
        // With no live lines the load ends here, without rebuilding or re-rendering.
        if (lines.Count == 0)
        {
            return;
        }
        // Lines load one after another. A line that throws is stored as a failed entry with a user
        // message instead of stopping the loop, so the remaining lines still load.
        foreach (var line in lines)
        {
            try
            {
                _money[line.LineId] = await DashboardLineMoney.LoadAsync(Api, line.LineId, DateTime.Today);
            }
            catch (Exception ex)
            {
                _money[line.LineId] = DashboardLineMoney.Failed(line.LineId, ex.ToUserMessage());
            }
        }
        // Rebuilds once all lines are in, then asks for a render, since this method's changes are
        // not otherwise shown.
        Dash = ProfileDashboard.Build(Data, User, Services, _money, DateTime.Today);
        StateHasChanged();
    }

    /// <summary>
    /// Stores the segment key picked in the strip, which ShowJournals reads on the next render.
    /// </summary>
    private void PickFeed(string key) => _feed = key;
    /// <summary>
    /// True only when the record being read is the viewer's <b>own</b>; a viewer id that did not load proves nothing.
    /// </summary>
    private bool ReadsOwnJournal => Access.ViewerUserId == Data.ClientId;

    /// <summary>
    /// Same comparison as ReadsOwnJournal; it decides "you/your" versus "them" or the first name
    /// throughout the wording.
    /// </summary>
    private bool OwnRecord => Access.ViewerUserId == Data.ClientId;

    /// <summary>The journal entries read past the first page, and what that reading has found there.</summary>
    private ProfileJournals.AllJournal? _all;
    /// <summary>
    /// The message for the last failed page read. It is cleared on open, on close and at the start
    /// of each read.
    /// </summary>
    private string? _allFailure;

    /// <summary>
    /// The whole journal record of the page's client, read page by page and appended as it comes. A page that will not read says so, and the entries
    /// already on screen stay.
    /// </summary>
    private async Task OpenAllJournalsAsync()
    {
        _all?.Close();
        _all = new();
        _allFailure = null;
        await ReadOlderJournalsAsync();
    }

    /// <summary>
    /// Closes and drops the reader, returning the feed to Dash.Journals.
    /// </summary>
    private void CloseAllJournals()
    {
        _all?.Close();
        _all = null;
        _allFailure = null;
    }

    /// <summary>
    /// Does nothing when paged reading is closed or the reader's Ask gives no query. Otherwise the
    /// fetched page is handed to Take.
    /// </summary>
    private async Task ReadOlderJournalsAsync()
    {
        if (_all is not { } all || all.Ask() is not { } query)
        {
            return;
        }
        _allFailure = null;
        try
        {
            all.Take(await Api.GetClientJournalsAsync(Data.ClientId, query));
        }
        catch (Exception ex)
        {
            // The reader is told of the failure either way. The message is set only if it is still
            // open, so closing during the await leaves no stray error.
            all.Failed();
            if (!all.Closed)
            {
                _allFailure = "The journal entries did not load. " + ex.ToUserMessage();
            }
        }
    }

    /// <summary>
    /// The feed kinds present on this record, read from Absent only; OnRequest plays no part here.
    /// </summary>
    private bool JournalsInFeed => !Absent.Contains("journals");
    private bool NotesInFeed => !Absent.Contains("notes");

    /// <summary>
    /// Journals show when present and either notes are absent or the viewer's pick says journals;
    /// with no pick, Dash.JournalsOpenFirst decides. For example, both present with _feed "notes"
    /// gives false, and notes absent gives true regardless of _feed.
    /// </summary>
    private bool ShowJournals => JournalsInFeed && (!NotesInFeed || (_feed.Length > 0 ? _feed == "journals" : Dash.JournalsOpenFirst));

    /// <summary>
    /// The key handed to the segment strip as its current value, kept in step with ShowJournals.
    /// </summary>
    private string FeedKey => ShowJournals ? "journals" : "notes";

    /// <summary>
    /// Builds the feed's segment list in a fixed order, journals before notes, including only the
    /// kinds present on the record.
    /// </summary>
    private IReadOnlyList<DsSegmentScope.Segment> FeedSegments
    {
        get
        {
            var segments = new List<DsSegmentScope.Segment>();
            if (JournalsInFeed)
            {
                // The journal segment shows its 30-day count, with the "in 30 days" suffix only
                // when that count is above zero; the notes segment has no suffix.
                segments.Add(new("journals", "Journals", Dash.JournalsLast30, Dash.JournalsLast30 > 0 ? "in 30 days" : null, null, null, null));
            }
            if (NotesInFeed)
            {
                segments.Add(new("notes", "Notes", Dash.NotesLast30, null, null, null, null));
            }
            return segments;
        }
    }
    /// <summary>The service lines that are open, counted - <em>1 current line</em>, not "1 current line(s)".</summary>
    private string LineCount => Dash.ServicesUnread ? string.Empty : (Dash.Lines.Count + Dash.ExtraLineCount) switch
    {
        0 => "No current line",
        1 => "1 current line",
        var count => $"{count} current lines",
    };

    /// <summary>
    /// Risks are always counted, so zero reads "0 risks". Open incidents contribute null when there
    /// are none, one open incident reads "1 open incident", and a null join result becomes an empty
    /// string.
    /// </summary>
    private string AttentionCount => ProfileFormat.JoinMeta(new[]
    {
        Dash.OpenRiskCount == 1 ? "1 risk" : $"{Dash.OpenRiskCount} risks",
        Dash.OpenIncidentCount > 0 ? Dash.OpenIncidentCount == 1 ? "1 open incident" : $"{Dash.OpenIncidentCount} open incidents" : null,
    }) ?? string.Empty;

    /// <summary>
    /// Passes a tab key to the parent through OnTab; this component does no navigation of its own
    /// for tabs.
    /// </summary>
    private Task GoTab(string tab) => OnTab.InvokeAsync(tab);
    private Task OpenTeams() => OnOpenTeams.InvokeAsync();

    /// <summary>How many support-network contacts are held, beside their tab's link.</summary>
    private int ContactCount => User.Contacts.Count;

    /// <summary>
    /// Opens the plan at that domain, or at its start when none is given.
    /// </summary>
    private Task OpenPlan(int? domainId) => OnPlan.InvokeAsync(domainId);

    /// <summary>Whether the worker holds notes in either state, open or locked.</summary>
    private bool HasNotesTab => Access.NotesAccess || Access.IsLocked("notes");

    /// <summary>
    /// Handled by the parent; this component only raises OnAddNote.
    /// </summary>
    private Task AddNote() => OnAddNote.InvokeAsync();

    /// <summary>
    /// True when the parent's Tabs list has a tab with the key "funding"; OpensServices does the
    /// same for "services".
    /// </summary>
    private bool OpensFunding => Tabs.Any(t => t.Key == "funding");

    private bool OpensServices => Tabs.Any(t => t.Key == "services");

    /// <summary>
    /// Every condition must hold: the line allows claims and has a current document, the viewer may
    /// add claims, funding is not locked, and the parent wired OnAddClaim.
    /// </summary>
    private bool OffersClaim(DashboardLine line) =>
        line.CanAddClaims && line.CurrentDocumentId is not null && Access.CanAddClaims && !Access.IsLocked("funding") && OnAddClaim.HasDelegate;

    private Task AddClaim(int documentId) => OnAddClaim.InvokeAsync(documentId);

    /// <summary>
    /// Empty, null or "neutral" tones become null, which removes the data-s attribute; other tones
    /// are used as given.
    /// </summary>
    private static string? Tone(string tone) => tone is null or { Length: 0 } or "neutral" ? null : tone;
    private static string? FactTone(string tone) => tone switch { "bad" => "db-bad", "warn" => "db-warn", "ok" => "db-ok", _ => null };
    /// <summary>
    /// Formats with at most two decimals and the invariant culture, so CSS always gets a dot. For
    /// example, 33.333 gives "33.33%" and 50 gives "50%".
    /// </summary>
    private static string Pct(double value) => Num(value) + "%";
    private static string Num(double value) => value.ToString("0.##", CultureInfo.InvariantCulture);

    /// <summary>
    /// Takes the first letter of the first and last words, upper-cased. For example, "x y z" gives
    /// "XZ" and a single word gives its first letter. An empty or all-space name gives "?".
    /// </summary>
    private static string Initials(string name)
    {
        var parts = name.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        return parts.Length == 0 ? "?" : parts.Length == 1 ? parts[0][..1].ToUpperInvariant() : (parts[0][..1] + parts[^1][..1]).ToUpperInvariant();
    }

    /// <summary>
    /// Relative day words for visits. A visit today gives "Today" and tomorrow gives "Tomorrow".
    /// Two to six days ahead gives the short weekday in the current culture, so on a Monday a
    /// Thursday visit is 3 days ahead and reads "Thu". Past dates and dates a week or more ahead
    /// use "d MMM".
    /// </summary>
    private static string When(DateTime start) => start.Date == DateTime.Today ? "Today"
        : start.Date == DateTime.Today.AddDays(1) ? "Tomorrow"
        : (start.Date - DateTime.Today).Days is > 1 and < 7 ? start.ToString("ddd")
        : start.ToString("d MMM");
}
