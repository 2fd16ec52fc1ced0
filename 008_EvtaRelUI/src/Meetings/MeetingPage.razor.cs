/*
 * Loads one meeting by its route Id and draws its page by hand in BuildRenderTree: a centre
 * header, a strip of tabs, and a body that shows an error, a loading state, a setup pane, or the
 * facts column beside the pane of the current tab. OnInitializedAsync sends signed-out users home,
 * registers with the cascaded freshness tracker and turns the permission read into _viewer.
 * OnParametersSetAsync then picks the tab and reloads when the Id changes. LoadAsync chooses its
 * read from the viewer: the full meeting for those who may run it, otherwise the invitee's copy,
 * and the roster facts when that copy comes back null. Panes report edits through OnChanged, which
 * reloads, and tab clicks go through SetTab, which keeps the address in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Meetings;
using Raldalio.Client;
using Raldalio.Client.Meetings;
using Raldalio.Client.Modules;
using Raldalio.Core.Enums;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Meetings;

/// <summary>
/// One meeting's page: a strip of the meeting's tabs below the centre's header, and the pane of the tab in hand.
/// Setup shows the facts of the meeting (for the host, the overview; for an invitee, their own part). Someone
/// who reads the meeting only through its roster gets the facts and who is affected, and nothing more.
/// </summary>
[Layout(typeof(Shell.AppLayout))]
[Route("/meetings/{Id:int}")]
public class MeetingPage : ComponentBase, IDisposable
{
    /// <summary>The shell's freshness tracker; its pill reloads this page.</summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    /// <summary>
    /// Compared with _loadedId on every parameter set, so only a change of meeting clears the page
    /// and reloads it; a change of the tab query alone does not.
    /// </summary>
    [Parameter] public int Id { get; set; }

    /// <summary>The tab as the address carries it; the page opens on the tab it names.</summary>
    [SupplyParameterFromQuery(Name = "tab")]
    public string? TabQuery { get; set; }

    /// <summary>
    /// Used only to hand to NavigationTracker.TabShown when the tab changes.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private NavigationManager Nav { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private AuthFlow Auth { get; set; } = null!;

    /// <summary>
    /// Registration with the tracker. It is made once in OnInitializedAsync, told Loaded after each
    /// successful read, and disposed with the page; it stays null when no tracker is cascaded, and
    /// then those calls do nothing.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>The viewer, read once, before the call that needs to know whether this is the host's page or an invitee's notice.</summary>
    private MeetingsViewer _viewer = new(true, false);

    /// <summary>
    /// The full meeting, for a viewer who may run it or an invitee's own copy. It is cleared on a
    /// change of Id and on a not-found reply; Row prefers it over _rosterOnly.
    /// </summary>
    private MeetingDetailDto? _meeting;

    /// <summary>When the meeting is read only through its roster, its facts and nothing more.</summary>
    private MeetingRowDto? _rosterOnly;

    /// <summary>
    /// Message of a failed load. It is set only while nothing is on screen, so a failed reload over
    /// loaded data keeps the old data and shows no error.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Message of a not-found reply; RenderBody checks it before _failure and before the loading
    /// state.
    /// </summary>
    private string? _gone;
    /// <summary>
    /// Holds until PickTab replaces it, so a render during the awaited permission read still uses
    /// "programme".
    /// </summary>
    private string _tab = "programme";
    /// <summary>
    /// Opens the edit drawer, which BuildRenderTree draws only while _meeting is set; OnClose and
    /// SavedAsync clear it.
    /// </summary>
    private bool _editing;
    /// <summary>
    /// Starts at 0 and is set before the load, so the load it starts is not repeated by another
    /// parameter set for the same Id.
    /// </summary>
    private int _loadedId;

    /// <summary>The signed-in person, for the panes that act as them.</summary>
    private int _me;

    /// <summary>
    /// Captured when the runner's programme pane renders; the header's Add button and SetTab's
    /// leave check use it, and it is null until that pane has rendered.
    /// </summary>
    private MeetingProgrammePane? _programme;
    /// <summary>
    /// Captured from the non-runner's agenda pane for the header's Propose button; null until that
    /// pane has rendered.
    /// </summary>
    private MeetingAgendaPane? _agenda;

    /// <summary>
    /// The ?? needs the detail type to serve as a row, which the cast in RenderMain also relies on;
    /// null only before anything has loaded.
    /// </summary>
    private MeetingRowDto? Row => _meeting ?? _rosterOnly;

    /// <summary>
    /// Builds the header's subtitle from the when text and the place. With a place of "Hall B" it
    /// reads "&lt;when&gt; · Hall B"; with no place it is just the when text, and with nothing
    /// loaded it is empty.
    /// </summary>
    private string MetaLine
    {
        get
        {
            var row = Row;
            if (row is null)
            {
                return "";
            }
            var when = MeetingsCentreRules.When(row.StartsAt, row.EndsAt);
            var place = row.Place;
            return when + (place is not null ? " · " + place : "");
        }
    }

    /// <summary>The facts of the meeting run across the page, where the roster column used to sit.</summary>
    private bool ShowsFacts => _tab == "setup" || _meeting is null;

    /// <summary>The facts alone, where nothing below them would be worth reading.</summary>
    private bool FactsAlone => _tab == "setup" && _meeting is not null;

    /// <summary>
    /// Adds a count to each tab from the loaded meeting. For a runner with 12 items and 3 proposals
    /// in the Proposed state the programme tab reads "12 · 3 proposed"; with no proposals pending
    /// it falls to the plain "12". People shows only when above zero, and teams counts tables.
    /// Before the meeting loads every count is null. Presenter is locked only for a loaded meeting
    /// the viewer cannot run, since a null meeting makes the comparison false.
    /// </summary>
    private IReadOnlyList<DsTabBar.Tab> Tabs => MeetingsCentreRules.TabsFor(_viewer, _meeting)
        .Select(t => new DsTabBar.Tab(t.Key, t.Label, Count: t.Key switch
        {
            "programme" when _meeting is { CanRun: true } m && m.Proposals.Count(p => p.State == MeetingProposalState.Proposed) is int proposed and > 0
                => $"{m.Items.Count:N0} · {proposed} proposed",
            "programme" => _meeting?.Items.Count.ToString("N0"),
            "people" when _meeting is { PeopleCount: > 0 } p => p.PeopleCount.ToString("N0"),
            "teams" => _meeting?.Tables.Count.ToString("N0"),
            _ => null,
        }, Locked: t.Key == "presenter" && _meeting?.CanRun == false))
        .ToList();

    /// <summary>
    /// Each helper opens a region at its own sequence number, so its inner numbering can restart at
    /// 0 without clashing with the numbers here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre dhost mt");
        RenderHeader(builder, 2);
        RenderStrip(builder, 3);
        RenderBody(builder, 4);
        if (_editing && _meeting is { } editing)
        {
            builder.OpenComponent<MeetingDrawer>(5);
            builder.AddComponentParameter(6, "Meeting", editing);
            // The callback is created against this component, so after the flag is cleared the
            // page re-renders and the drawer drops out.
            builder.AddComponentParameter(7, "OnClose", EventCallback.Factory.Create(this, () => { _editing = false; }));
            builder.AddComponentParameter(8, "OnSaved", EventCallback.Factory.Create<MeetingDetailDto>(this, SavedAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// While nothing is loaded the title falls back to "Meeting", the state is null and the tone is
    /// "neutral". Lead, Actions and About are passed as render fragments made from this class's
    /// methods.
    /// </summary>
    private void RenderHeader(RenderTreeBuilder builder, int seq)
    {
        var row = Row;
        builder.OpenRegion(seq);
        builder.OpenComponent<DsCentreHeader>(0);
        builder.AddComponentParameter(1, "Icon", "meet");
        builder.AddComponentParameter(2, "Title", row?.Title ?? "Meeting");
        builder.AddComponentParameter(3, "Meta", MetaLine);
        builder.AddComponentParameter(4, "AboutKicker", "How it runs");
        builder.AddComponentParameter(5, "AboutTitle", "A meeting");
        // The status word is judged against the local date on each render.
        builder.AddComponentParameter(6, "State", row is not null ? MeetingsCentreRules.StatusWord(row, DateTime.Today) : null);
        builder.AddComponentParameter(7, "StateTone", row is not null ? MeetingsCentreRules.StatusTone(row) : "neutral");
        builder.AddAttribute(8, "Lead", (RenderFragment)RenderBackButton);
        builder.AddAttribute(9, "Actions", (RenderFragment)RenderActions);
        builder.AddAttribute(10, "About", (RenderFragment)RenderAbout);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    private void RenderBackButton(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "button");
        builder.AddAttribute(1, "type", "button");
        builder.AddAttribute(2, "class", "ds-back");
        builder.AddAttribute(3, "title", "Every meeting (Alt+←)");
        // Goes back to the meeting list; the Alt+← named in the title is not handled in this
        // class.
        builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Nav.NavigateTo("/meetings")));
        builder.AddMarkupContent(5, "<span aria-hidden=\"true\">‹</span> All meetings");
        builder.CloseElement();
    }

    /// <summary>The header's one action for the tab in hand: edit the setup, add to the programme, or propose an item.</summary>
    private void RenderActions(RenderTreeBuilder builder)
    {
        // The export menu is drawn first and takes no parameters. After it comes at most one
        // button, tested in order: Edit on setup for a runner, Add on the programme for a runner
        // while the meeting is not finished, Propose on the programme for a non-runner who may
        // propose. A runner on the programme tab of a finished meeting gets no button.
        builder.OpenComponent<DsExportMenu>(0);
        builder.CloseComponent();
        if (_tab == "setup" && _meeting is { CanRun: true })
        {
            AddBandButton(builder, 1, "Edit", EventCallback.Factory.Create(this, () => { _editing = true; }));
        }
        else if (_tab == "programme" && _meeting is { CanRun: true } hosted && hosted.Status != MeetingStatus.Finished)
        {
            // Before the programme pane has rendered, _programme is null and the click completes
            // at once without doing anything.
            AddBandButton(builder, 2, "Add to the programme",
                EventCallback.Factory.Create(this, () => _programme?.StartAddAsync() ?? Task.CompletedTask));
        }
        else if (_tab == "programme" && _meeting is { CanRun: false, MayPropose: true })
        {
            // Likewise does nothing until the agenda pane has been captured.
            AddBandButton(builder, 3, "Propose an item", EventCallback.Factory.Create(this, () => { _agenda?.StartProposing(); }));
        }
    }

    /// <summary>
    /// Wraps the button in a region so each call can reuse the inner numbers 0 to 3.
    /// </summary>
    private static void AddBandButton(RenderTreeBuilder builder, int seq, string label, EventCallback onClick)
    {
        builder.OpenRegion(seq);
        builder.OpenComponent<DsButtonPrimary>(0);
        builder.AddComponentParameter(1, "Size", "band");
        builder.AddComponentParameter(2, "Label", label);
        builder.AddComponentParameter(3, "OnClick", onClick);
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static help text; it does not change with the meeting or the viewer.
    /// </summary>
    private static void RenderAbout(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(0, "<p>On the day, open <b>Presenter</b>: it opens the room, shows the code, and opens the projector in its own window. Staff press <b>Join the meeting</b> on their phone and scan the card on their table, which is their attendance; guests use the link. You press <b>Next</b> through the programme; the questions time themselves.</p>");
        builder.AddMarkupContent(1, "<p>A compulsory meeting goes on people's rosters from <b>People</b>: choose who it is for, and the clear people are put on the roster when you press the button. A shift in the way of it goes to <b>Who is affected</b> for the manager's call.</p>");
    }

    /// <summary>
    /// ValueChanged goes to SetTab rather than setting _tab directly, so SetTab can refuse a click,
    /// such as a locked presenter tab or a programme pane that will not let go.
    /// </summary>
    private void RenderStrip(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre-strip");
        builder.OpenComponent<DsTabBar>(2);
        builder.AddComponentParameter(3, "Label", "This meeting");
        builder.AddComponentParameter(4, "Tabs", Tabs);
        builder.AddComponentParameter(5, "Value", _tab);
        builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, SetTab));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The body's states are tried in order: not found, failed load, still loading, the two setup
    /// panes, and then the split. A not-found reply therefore hides any error message.
    /// </summary>
    private void RenderBody(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "centre-body");
        if (_gone is { } gone)
        {
            builder.OpenComponent<DsStateEmpty>(2);
            builder.AddComponentParameter(3, "Text", gone);
            builder.CloseComponent();
        }
        else if (_failure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(4);
            builder.AddComponentParameter(5, "Title", "The meeting did not load");
            builder.AddComponentParameter(6, "Message", failure);
            builder.AddAttribute(7, "ChildContent", (RenderFragment)(retry =>
            {
                retry.OpenElement(0, "button");
                retry.AddAttribute(1, "class", "pctl");
                retry.AddAttribute(2, "type", "button");
                // The retry runs LoadAsync again, which clears the error before reading.
                retry.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                retry.AddContent(4, "Try again");
                retry.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_meeting is null && _rosterOnly is null)
        {
            builder.OpenComponent<DsStateLoading>(8);
            builder.AddComponentParameter(9, "Label", "Loading the meeting");
            builder.CloseComponent();
        }
        else if (FactsAlone && _meeting is { CanRun: false } invited)
        {
            builder.OpenComponent<MeetingInviteePane>(10);
            builder.AddComponentParameter(11, "Meeting", invited);
            builder.AddComponentParameter(12, "Me", _me);
            builder.AddComponentParameter(13, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.AddComponentParameter(14, "OnTab", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
        }
        else if (FactsAlone && _meeting is { } overview)
        {
            builder.OpenComponent<MeetingOverviewPane>(15);
            builder.AddComponentParameter(16, "Meeting", overview);
            builder.AddComponentParameter(17, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.AddComponentParameter(18, "OnTab", EventCallback.Factory.Create<string>(this, SetTab));
            builder.CloseComponent();
        }
        else
        {
            // Everything else, including every tab for a roster-only reader, since ShowsFacts is
            // true whenever _meeting is null.
            RenderSplit(builder, 19);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A roster-only reader gets the facts column beside the main pane, and the split is not marked
    /// wide. With a full meeting on any tab other than setup, ShowsFacts is false, so only the main
    /// pane is drawn and the split is marked wide.
    /// </summary>
    private void RenderSplit(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-split");
        builder.AddAttribute(2, "data-wide", ShowsFacts && !FactsAlone ? null : "1");
        builder.AddAttribute(3, "data-facts", FactsAlone ? "1" : null);
        if (ShowsFacts)
        {
            RenderFacts(builder, 4);
        }
        if (!FactsAlone)
        {
            RenderMain(builder, 5);
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>The side column: the meeting's facts, then how it runs on the day (or, for a roster reader, their part).</summary>
    private void RenderFacts(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "aside");
        builder.AddAttribute(1, "class", "mt-side");
        builder.AddAttribute(2, "aria-label", "The meeting");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "mt-side-body");
        builder.OpenElement(5, "div");
        builder.AddAttribute(6, "class", "mt-side-sec");
        builder.AddAttribute(7, "data-first", "1");
        builder.OpenElement(8, "dl");
        builder.AddAttribute(9, "class", "mt-kv");
        // The full meeting's facts carry suffixes that appear only when there is something to add.
        // The address is added only when it differs from the place name. A place with no PlaceId
        // notes that no drive is measured. The head count shows only when InvitedCount has a
        // value, and co-hosts show only when there are runners. A place "Hall" with a different
        // address and a PlaceId reads "Hall · " followed by the address.
        if (_meeting is { } meeting)
        {
            var address = meeting.PlaceAddress is { } placeAddress && placeAddress != meeting.Place ? " · " + placeAddress : "";
            var unmeasured = meeting.PlaceId is null ? " · not an address, so no drive is measured" : "";
            var invitedCount = meeting.InvitedCount is int count ? $" · {count} people" : "";
            var coHosts = meeting.Runners.Count > 0 ? " · co-hosts: " + string.Join(", ", meeting.Runners.Select(r => r.Name)) : "";
            AddFact(builder, 10, "When", MeetingsCentreRules.When(meeting.StartsAt, meeting.EndsAt));
            AddFact(builder, 11, "Where", (meeting.Place ?? "Not said") + address + unmeasured);
            AddFact(builder, 12, "Who", (meeting.Audience ?? "Not said") + invitedCount);
            AddFact(builder, 13, "Host", meeting.HostName + coHosts);
            AddFact(builder, 14, "Teams", $"{MeetingsCentreRules.TeamsByWord(meeting.TeamsBy)} · {meeting.Tables.Count} tables");
            AddFact(builder, 15, "Room code", MeetingsCentreRules.ShowCode(meeting.RoomCode), "mt-mono");
        }
        else if (_rosterOnly is { } roster)
        {
            AddFact(builder, 16, "When", MeetingsCentreRules.When(roster.StartsAt, roster.EndsAt));
            AddFact(builder, 17, "Where", roster.Place ?? "Not said");
            AddFact(builder, 18, "Host", roster.HostName);
        }
        // Closes the list and then the first section.
        builder.CloseElement();
        builder.CloseElement();
        // The on-the-day switches need the full meeting; a roster reader gets the text about their
        // part instead.
        if (_meeting is { } day)
        {
            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "mt-side-sec");
            builder.AddMarkupContent(21, "<span class=\"mt-side-h\">On the day</span>");
            builder.OpenElement(22, "dl");
            builder.AddAttribute(23, "class", "mt-day");
            AddSwitch(builder, 24, "Guests may join by the link", day.GuestsMayJoin);
            AddSwitch(builder, 25, "More time on request", day.MoreTimeOnRequest);
            AddSwitch(builder, 26, "Late joiners", day.LateJoin);
            // Only the Shown value counts as on; every other value of OwnScore reads Off.
            AddSwitch(builder, 27, "Own score on the phone", day.OwnScore == MeetingOwnScore.Shown);
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(28, "<div class=\"mt-side-sec\"><span class=\"mt-side-h\">Your part</span><p>The meeting's host has put your people on it. <b>Who is affected</b> lists each of their shifts in the way of the meeting and the drive to it, for you to settle with the client one call at a time: cancel and put up for cover, move, shorten, or keep the shift and excuse the staff member.</p></div>");
        }
        // Closes the side body and then the aside.
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// A null textClass leaves the dd without a class attribute, and a null text leaves it empty;
    /// the region lets every call reuse the numbers 0 to 4.
    /// </summary>
    private static void AddFact(RenderTreeBuilder builder, int seq, string term, string? text, string? textClass = null)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "dt");
        builder.AddContent(1, term);
        builder.CloseElement();
        builder.OpenElement(2, "dd");
        builder.AddAttribute(3, "class", textClass);
        builder.AddContent(4, text);
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Each switch is a chip reading On in the good tone or Off in the muted tone.
    /// </summary>
    private static void AddSwitch(RenderTreeBuilder builder, int seq, string term, bool on)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "dt");
        builder.AddContent(1, term);
        builder.CloseElement();
        builder.OpenElement(2, "dd");
        builder.OpenComponent<DsChip>(3);
        builder.AddComponentParameter(4, "Label", on ? "On" : "Off");
        builder.AddComponentParameter(5, "Tone", on ? "good" : "muted");
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>The pane of the tab in hand.</summary>
    private void RenderMain(RenderTreeBuilder builder, int seq)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-main");
        // The people, programme, affected, minutes and now tabs mark the column bare; the other
        // tabs leave the attribute off.
        builder.AddAttribute(2, "data-bare", _tab is "people" or "programme" or "affected" or "minutes" or "now" ? "1" : null);
        // A roster-only reader has a pane only on the affected tab, and that pane is given no
        // OnChanged; every other tab shows a hint pointing to it.
        if (_meeting is null && _rosterOnly is { } rosterRow)
        {
            if (_tab == "affected")
            {
                RenderPane(builder, 3, true, pane =>
                {
                    pane.OpenComponent<MeetingAffectedPane>(0);
                    pane.AddComponentParameter(1, "Meeting", rosterRow);
                    pane.CloseComponent();
                });
            }
            else
            {
                builder.AddMarkupContent(4, "<div class=\"mt-pane\"><p class=\"dhint\">Who the meeting is for, and whether they are placed, is the host's to see. <b>Who is affected</b> lists your own people's shifts in the way of it.</p></div>");
            }
        }
        else if (_meeting is { } meeting)
        {
            // A tab key that matches no case draws the main column empty.
            switch (_tab)
            {
                case "people":
                    RenderPane(builder, 5, true, pane =>
                    {
                        pane.OpenComponent<MeetingRosterCard>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.CloseComponent();
                    });
                    break;
                case "affected":
                    RenderPane(builder, 6, true, pane =>
                    {
                        pane.OpenComponent<MeetingAffectedPane>(0);
                        // The pane takes a row, the same type the roster-only branch passes, so
                        // the detail is passed to it as a row.
                        pane.AddComponentParameter(1, "Meeting", (MeetingRowDto)meeting);
                        pane.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.CloseComponent();
                    });
                    break;
                // This guarded case must come before the plain programme case. Non-runners get the
                // agenda pane, captured for the Propose button, and runners get the programme
                // pane, captured for the Add button and for SetTab's leave check.
                case "programme" when !meeting.CanRun:
                    RenderPane(builder, 7, true, pane =>
                    {
                        pane.OpenComponent<MeetingAgendaPane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "Me", _me);
                        pane.AddComponentParameter(3, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.AddComponentReferenceCapture(4, value => _agenda = (MeetingAgendaPane)value);
                        pane.CloseComponent();
                    });
                    break;
                case "programme":
                    RenderPane(builder, 8, true, pane =>
                    {
                        pane.OpenComponent<MeetingProgrammePane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.AddComponentReferenceCapture(3, value => _programme = (MeetingProgrammePane)value);
                        pane.CloseComponent();
                    });
                    break;
                case "minutes":
                    RenderPane(builder, 9, true, pane =>
                    {
                        pane.OpenComponent<MeetingMinutesPane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.CloseComponent();
                    });
                    break;
                // The live pane gets the signed-in person but no OnChanged, so nothing it does
                // reloads the page.
                case "now":
                    RenderPane(builder, 10, true, pane =>
                    {
                        pane.OpenComponent<MeetingNowPane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "Me", _me);
                        pane.CloseComponent();
                    });
                    break;
                // Teams, presenter and results are drawn with fill off, so their frame keeps its
                // padding.
                case "teams":
                    RenderPane(builder, 11, false, pane =>
                    {
                        pane.OpenComponent<MeetingTeamsPane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.CloseComponent();
                    });
                    break;
                case "presenter":
                    RenderPane(builder, 12, false, pane =>
                    {
                        pane.OpenComponent<MeetingPresenterPane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.AddComponentParameter(2, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
                        pane.CloseComponent();
                    });
                    break;
                case "results":
                    RenderPane(builder, 13, false, pane =>
                    {
                        pane.OpenComponent<MeetingResultsPane>(0);
                        pane.AddComponentParameter(1, "Meeting", meeting);
                        pane.CloseComponent();
                    });
                    break;
            }
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>A pane's frame; a filling pane runs to the edges and carries no padding of its own.</summary>
    private static void RenderPane(RenderTreeBuilder builder, int seq, bool fill, RenderFragment pane)
    {
        builder.OpenRegion(seq);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "mt-pane");
        builder.AddAttribute(2, "data-fill", fill ? "1" : null);
        builder.AddAttribute(3, "data-bare", fill ? "1" : null);
        // The pane's fragment is drawn inside the frame; fill sets both data attributes together.
        builder.AddContent(4, pane);
        builder.CloseElement();
        builder.CloseRegion();
    }

    protected override async Task OnInitializedAsync()
    {
        // A signed-out visitor is sent home before any tracker registration or permission read.
        if (Auth.UserAccountId is null)
        {
            Nav.NavigateTo("/", forceLoad: false);
            return;
        }
        // The ??= keeps a second run from registering the pill callback twice.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        try
        {
            var perm = await Api.GetCurrentUserPermissionsAsync();
            // The viewer built here decides LoadAsync's branch. OnParametersSetAsync runs only
            // after this method completes, so the first load already sees it.
            _viewer = MeetingsViewer.For(perm.IsAdministrator, perm.HasPermission, ModuleSurfaces.SetOf(perm));
            // The person id the invitee, agenda and live panes act as; it stays 0 if the
            // permission read fails.
            _me = perm.UserId;
        }
        catch
        {
            // An unreadable permission set leaves the default viewer in place; the page still loads.
        }
    }

    protected override async Task OnParametersSetAsync()
    {
        // Runs on every parameter set, including the one that follows SetTab's change of address.
        // For a runner it is the only place the tab is chosen, and it runs before the meeting
        // arrives; LoadAsync picks again for other viewers once it knows what it holds.
        _tab = MeetingsCentreRules.PickTab(TabQuery, _viewer, _meeting);
        if (_loadedId != Id)
        {
            _loadedId = Id;
            // Both rows are cleared first so the previous meeting is not shown under the new Id
            // while it loads.
            _meeting = null;
            _rosterOnly = null;
            await LoadAsync();
        }
    }

    /// <summary>Reloads the meeting when the top bar's freshness pill asks.</summary>
    private async Task RefreshForPillAsync()
    {
        // The pill's reload goes through the same path as a retry, so errors and freshness are
        // handled the same way.
        await LoadAsync();
        // The extra render is sent through InvokeAsync, which runs it on the component's
        // dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        // Clearing both messages first lets a retry fall back to the loading state or the data.
        _failure = null;
        _gone = null;
        try
        {
            if (_viewer.CanRun)
            {
                _meeting = await MeetingsApi.GetMeetingAsync(Api, Id);
            }
            else
            {
                // For a non-runner the invitee read comes first; only a null result leads to the
                // roster read.
                var mine = await InvitedReadAsync();
                if (mine is not null)
                {
                    _meeting = mine;
                    // The tab is picked again now that the meeting is known, so a tab that depends
                    // on it can be chosen.
                    _tab = MeetingsCentreRules.PickTab(TabQuery, _viewer, _meeting);
                }
                else
                {
                    var roster = await MeetingsApi.GetMeetingRosterAsync(Api, Id);
                    // Only these fields are copied into the row, so the facts column and header
                    // work from these alone.
                    _rosterOnly = new MeetingRowDto
                    {
                        Id = roster.MeetingId, Title = roster.Title, StartsAt = roster.StartsAt, EndsAt = roster.EndsAt,
                        Place = roster.Place, HostName = roster.HostName, Status = roster.Status, RoomCode = roster.RoomCode,
                    };
                    _tab = MeetingsCentreRules.PickTab(TabQuery, _viewer);
                }
            }
            // The tracker hears of a load only when a read succeeded; it is not told after a
            // failure.
            _freshnessSource?.Loaded();
        }
        catch (ApiException e) when (e.StatusCode == HttpStatusCode.NotFound)
        {
            // A not-found reply clears both rows, so the page shows only the gone message.
            _meeting = null;
            _rosterOnly = null;
            _gone = e.Message;
        }
        catch (Exception e)
        {
            // A failure while data is already on screen leaves that data in place and sets no
            // message.
            if (Row is null)
            {
                _failure = e.ToUserMessage();
            }
        }
        // Called here, at the end, so that callers from events, the pill and OnParametersSetAsync
        // all see the outcome.
        StateHasChanged();
    }

    /// <summary>
    /// The whole meeting as the signed-in person holds it, where they may not run it. Where the read fails for
    /// someone who works rosters, null, which falls back to the facts read through the roster.
    /// </summary>
    private async Task<MeetingDetailDto?> InvitedReadAsync()
    {
        try
        {
            // A failed read is swallowed into null only when the viewer works rosters; for anyone
            // else the exception reaches LoadAsync, where a 404 shows the gone message and any
            // other error the failure message.
            return await MeetingsProperApi.GetMyMeetingAsync(Api, Id);
        }
        catch when (_viewer.WorksRosters)
        {
            return null;
        }
    }

    /// <summary>A tab click; the address follows in place, so a refresh lands where the page is.</summary>
    private async Task SetTab(string key)
    {
        // Matches the lock on the presenter tab in Tabs: a loaded meeting the viewer cannot run
        // refuses the click, and before it loads the click goes through.
        if (key == "presenter" && _meeting is { CanRun: false })
        {
            return;
        }
        // The programme is the one pane that can be in the middle of writing something down: step away from
        // it and the pane asks about what is half-typed before the page moves on, so a note is not lost by
        // clicking Setup first.
        if (_tab == "programme" && key != _tab && _programme is not null && !await _programme.LeaveAsync())
        {
            return;
        }
        // Named for the activity graph, against the tab the page came from.
        NavigationTracker.TabShown(Provider, "/meetings", _tab, key);
        // The tab is set before navigating, so the next render already shows it even before the
        // parameters arrive.
        _tab = key;
        // The replace option changes the address without adding a history entry for each tab
        // click.
        Nav.NavigateTo(MeetingsCentreRules.MeetingRoute(Id, key), replace: true);
    }

    /// <summary>
    /// Takes the drawer's saved copy as the page's meeting without a fresh read; the callback's
    /// re-render then shows it.
    /// </summary>
    private Task SavedAsync(MeetingDetailDto saved)
    {
        _editing = false;
        // Keeps the open page's own copy to match what was saved.
        _meeting = saved;
        return Task.CompletedTask;
    }

    /// <summary>
    /// Ends the registration with the freshness tracker; nothing happens when the page never
    /// registered.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();
}
