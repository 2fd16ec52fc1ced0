/*
 * Renders one person's notes as a hand-built Blazor render tree: a category bar with counts, a
 * card head with search, filter and sort menus, a status strip on records that aren't a client's,
 * and the notes grouped by month and shown in pages of 150. On a client's record whose viewer
 * reads journals, a notes/journals switch sits on top, and the journal component replaces the
 * notes when Feed is "journals". OnParametersSetAsync calls LoadAsync whenever the (UserId,
 * Revision) pair changes, and clears every filter when the person changes. LoadAsync wraps the API
 * result in a ProfileNoteFeed. Each filter handler changes its state field and calls Apply, which
 * recomputes _shown and hands the cascaded ProfileContext an export request for what is on screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Notes;
using Raldalio.Client;
using EvtaRel.UI.Components;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile;

/// <summary>
/// Implements IDisposable so that the freshness registration made in OnParametersSetAsync is
/// released when the component is removed.
/// </summary>
public class ProfileNotesTab : ComponentBase, IDisposable
{
    /// <summary>
    /// Stays null until Kept is first read.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad _kept;

    /// <summary>
    /// Built from the injected service provider on first use, then reused for every later load by
    /// this component.
    /// </summary>
    private EvtaRel.UI.Services.KeptLoad Kept => _kept ??= EvtaRel.UI.Services.KeptLoad.For(Provider);

    /// <summary>
    /// UserId and Revision together form the key that OnParametersSetAsync compares to decide
    /// whether to reload.
    /// </summary>
    [Parameter, EditorRequired] public int UserId { get; set; }
    [Parameter] public bool IsClient { get; set; }

    [Parameter] public string LeaderName { get; set; }

    [Parameter] public bool CanRequest { get; set; }

    [Parameter] public DateTime? PendingSince { get; set; }

    /// <summary>
    /// Passed through untouched to ProfileNoteFeed.StaffStrip when the Strip property builds the
    /// strip.
    /// </summary>
    [Parameter] public ProfileNoteFeed.Approval Approval { get; set; }

    /// <summary>
    /// The strip's ask button is rendered only when this callback has a delegate and the strip
    /// allows asking.
    /// </summary>
    [Parameter] public EventCallback OnRequest { get; set; }

    /// <summary>The strip shown above the notes on a record that isn't a
    /// client's — <c>null</c> before the notes have loaded. Built here
    /// because it needs both these parameters and the loaded feed.</summary>
    private ProfileNoteFeed.Strip Strip =>
        _feed == null ? null
            : ProfileNoteFeed.StaffStrip(_feed.Source.OwnOnly, Approval, PendingSince,
                _feed.Source.Declined is { } d
                    ? new ProfileNoteFeed.Decline(d.ByName, Raldalio.Core.Time.NzClock.ToNz(d.On), d.Reason)
                    : null,
                CanRequest, PersonFirst, LeaderName, _feed.Source.OpensTo);

    /// <summary>
    /// A new value reloads the notes for the same person without clearing the filters. The same
    /// value is also handed to the journal component.
    /// </summary>
    [Parameter] public int Revision { get; set; }

    [Parameter] public bool ReadsJournals { get; set; }
    /// <summary>
    /// Nothing here assigns Feed. The kind strip's choice is forwarded through this callback, so
    /// the view switches only when the parent passes a new Feed back in.
    /// </summary>
    [Parameter] public EventCallback<string> FeedChanged { get; set; }
    [Parameter] public EventCallback OnJournalRefused { get; set; }
    [Parameter] public int? ViewerUserId { get; set; }
    /// <summary>
    /// False whenever ViewerUserId is null, because a lifted comparison with a null side is false.
    /// It only shapes the empty-state note and the footer wording.
    /// </summary>
    private bool IsSelf => ViewerUserId == UserId;

    /// <summary>Whether this viewer can file journals.</summary>
    [Parameter] public bool WritesJournals { get; set; }

    /// <summary>Whether the journals feed is on — a client's, and one this
    /// viewer is entitled to read.</summary>
    private bool ShowsJournal => IsClient && ReadsJournals && Feed == "journals";

    [Parameter] public string PersonName { get; set; } = string.Empty;

    /// <summary>The person's first name — what the journal addresses them by.</summary>
    [Parameter] public string PersonFirst { get; set; } = string.Empty;

    /// <summary>Which feed is open — <c>"notes"</c> or <c>"journals"</c>.
    /// Only a client's record reads journals.</summary>
    [Parameter] public string Feed { get; set; } = "notes";

    /// <summary>
    /// BuildRow and LoadAsync read members of Ctx without checking Ctx itself for null, so this
    /// component expects a ProfileContext cascaded from above.
    /// </summary>
    [CascadingParameter] public ProfileContext Ctx { get; set; }
    /// <summary>
    /// Optional. When no tracker is cascaded, _freshnessSource stays null and every call on it
    /// below is skipped.
    /// </summary>
    [CascadingParameter] public EvtaRel.UI.Services.FreshnessTracker Freshness { get; set; }
    private EvtaRel.UI.Services.FreshnessSource _freshnessSource;

    /// <summary>
    /// Releases the freshness registration, if one was made.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
    }
    [Inject] private EvtaRel.UI.Services.IRecordPopout Popout { get; set; }
    [Inject] private Raldalio.Client.IRaldalioApiClient Api { get; set; }
    [Inject] private IServiceProvider Provider { get; set; }

    /// <summary>
    /// Null both before the first load and after a failed one. The renderer tells the two cases
    /// apart by whether _failure is set.
    /// </summary>
    private ProfileNoteFeed _feed;
    /// <summary>
    /// The notes that survive the current query, category, authors and order. It holds all of them;
    /// the render takes only the first _limit.
    /// </summary>
    private IReadOnlyList<PersonNoteDto> _shown = Array.Empty<PersonNoteDto>();
    /// <summary>
    /// The message from the most recent failed load, shown in the inline error. A successful load
    /// sets it back to null.
    /// </summary>
    private string _failure;
    private string _query = string.Empty;
    /// <summary>
    /// Null means no category is picked, so every category is shown.
    /// </summary>
    private int? _category;
    /// <summary>
    /// The ticked author names. An empty list means any author, which lights up the "Any author"
    /// option.
    /// </summary>
    private readonly List<string> _authors = new();
    /// <summary>
    /// Either empty, "filter" or "sort", so at most one menu can be open at a time.
    /// </summary>
    private string _panel = string.Empty;
    /// <summary>
    /// False means newest first, which is the default and is restored when the person changes.
    /// </summary>
    private bool _oldestFirst;

    /// <summary>The notes expanded in place.</summary>
    private readonly HashSet<int> _open = new();

    /// <summary>
    /// The page size for the feed. For example, with 400 matching notes the first render shows 150
    /// with "250 more", then 300 with "100 more", and after a third click none remain hidden.
    /// </summary>
    private const int PageSize = 150;

    /// <summary>
    /// Grows by PageSize on each "Show older" click. Every handler that changes which notes match
    /// resets it to PageSize.
    /// </summary>
    private int _limit = PageSize;
    /// <summary>
    /// The (UserId, Revision) pair of the last load started, or null before the first one.
    /// </summary>
    private (int userId, int revision)? _loadedFor;

    /// <summary>
    /// Sequence numbers are fixed to each source position so that Blazor's diff can match frames
    /// from one render to the next. Numbers 40–136 belong to BuildActions and 182–249 to BuildRow,
    /// both of which emit into this tree.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nfeed-wrap");
        // The switch needs the same two flags that ShowsJournal checks, but not Feed, so it stays
        // visible while either view is open.
        if (IsClient && ReadsJournals)
        {
            builder.OpenComponent<DsKindStrip>(2);
            builder.AddComponentParameter(3, "Class", "nfeed-kinds");
            builder.AddComponentParameter(4, "Segments", ProfileJournals.NotesFeedSegments);
            builder.AddComponentParameter(5, "Value", Feed);
            builder.AddComponentParameter(6, "ValueChanged", EventCallback.Factory.Create<string>(this, FeedChanged));
            builder.AddComponentParameter(7, "AriaLabel", "Notes or journals");
            builder.CloseComponent();
        }

        // While journals are showing, the notes card is not rendered. OnParametersSetAsync still
        // loads the notes, so their state is ready when the view switches back.
        if (ShowsJournal)
        {
            builder.OpenComponent<ProfileClientJournal>(8);
            builder.AddComponentParameter(9, "ClientId", UserId);
            builder.AddComponentParameter(10, "PersonFirst", PersonFirst);
            builder.AddComponentParameter(11, "ViewerUserId", ViewerUserId);
            builder.AddComponentParameter(12, "WritesJournals", WritesJournals);
            builder.AddComponentParameter(13, "Revision", Revision);
            builder.AddComponentParameter(14, "OnRefused", EventCallback.Factory.Create(this, OnJournalRefused));
            builder.CloseComponent();
        }
        else
        {
            // Stats appear only once a load has succeeded, and then only if the feed allows them
            // for this kind of record.
            if (_feed != null && _failure == null && _feed.ShowsStats(IsClient))
            {
                builder.OpenElement(15, "div");
                builder.AddAttribute(16, "class", "nfeed-stats");
                builder.AddAttribute(17, "role", "group");
                builder.AddAttribute(18, "aria-label", "Filter by category");
                var first = true;
                // The counts are computed from the query and the ticked authors but not from
                // _category, so picking a category leaves every count unchanged.
                foreach (var stat in _feed.Stats(_query, _authors))
                {
                    var picked = stat.CategoryId == _category;
                    // The separator goes before every button except the first, so it only ever
                    // falls between two buttons.
                    if (!first)
                    {
                        builder.AddMarkupContent(19, "<span class=\"nfeed-stat-sep\" aria-hidden=\"true\"></span>");
                    }
                    first = false;
                    builder.OpenElement(20, "button");
                    builder.AddAttribute(21, "type", "button");
                    builder.AddAttribute(22, "class", "nfeed-stat");
                    builder.AddAttribute(23, "data-on", picked ? "1" : "0");
                    builder.AddAttribute(24, "aria-pressed", picked ? "true" : "false");
                    // Each click passes the id of the stat that was clicked. Clicking the already
                    // picked stat sets the same id again; nothing here toggles it off.
                    builder.AddAttribute(25, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PickCategory(stat.CategoryId)));
                    builder.OpenElement(26, "span");
                    builder.AddAttribute(27, "class", "nfeed-stat-n");
                    builder.AddContent(28, stat.Count);
                    builder.CloseElement();
                    builder.OpenElement(29, "span");
                    builder.AddAttribute(30, "class", "nfeed-stat-l");
                    builder.AddContent(31, stat.Label);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }

            builder.OpenElement(32, "section");
            builder.AddAttribute(33, "class", "pcard nfeed");
            builder.AddAttribute(34, "aria-label", "Notes");
            builder.OpenComponent<DsCardHead>(35);
            builder.AddComponentParameter(36, "Title", "Notes");
            builder.AddComponentParameter(37, "Class", "nfeed-head");
            // Left null while loading or after a failure, when _feed is null.
            builder.AddComponentParameter(38, "CountWords", _feed != null ? ProfileNoteFeed.CountLabel(_shown.Count, _feed.Total) : null);
            // Passed as a RenderFragment, so BuildActions runs whenever DsCardHead renders and
            // reads this component's current state at that moment.
            builder.AddAttribute(39, "Actions", (RenderFragment)BuildActions);
            builder.CloseComponent();

            // Checked before _feed == null because a failed load also leaves _feed null. In the
            // other order the card would show the loading block instead of the error.
            if (_failure != null)
            {
                builder.OpenComponent<DsStateInlineError>(137);
                builder.AddComponentParameter(138, "Title", "The notes did not load");
                builder.AddComponentParameter(139, "Message", _failure);
                builder.CloseComponent();
            }
            else if (_feed == null)
            {
                builder.OpenComponent<DsStateLoading>(140);
                builder.AddComponentParameter(141, "Variant", "block");
                builder.AddComponentParameter(142, "Height", (int?)200);
                builder.AddComponentParameter(143, "Label", "Loading the notes");
                builder.CloseComponent();
            }
            else
            {
                // Strip is read once into a local here. Since _feed is already set at this point,
                // the strip is missing only when StaffStrip itself returns null.
                if (!IsClient && Strip is { } strip)
                {
                    builder.OpenElement(144, "div");
                    builder.AddAttribute(145, "class", "nfeed-strip");
                    builder.AddAttribute(146, "role", "status");
                    builder.OpenComponent<DsStrokeIcon>(147);
                    builder.AddComponentParameter(148, "Kind", "lock");
                    builder.AddComponentParameter(149, "Size", "var(--icon-size-small)");
                    builder.CloseComponent();
                    builder.AddMarkupContent(150, " ");
                    builder.OpenElement(151, "span");
                    builder.AddAttribute(152, "class", "nfeed-strip-t");
                    builder.OpenElement(153, "span");
                    builder.AddAttribute(154, "class", "nfeed-strip-h");
                    builder.AddContent(155, strip.Title);
                    builder.CloseElement();
                    if (strip.Line.Length > 0)
                    {
                        builder.OpenElement(156, "span");
                        builder.AddAttribute(157, "class", "nfeed-strip-l");
                        builder.AddContent(158, strip.Line);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    // The button needs both the strip's permission and a handler from the parent.
                    if (strip.CanAsk && OnRequest.HasDelegate)
                    {
                        builder.OpenElement(159, "button");
                        builder.AddAttribute(160, "type", "button");
                        builder.AddAttribute(161, "class", "nfeed-strip-ask");
                        builder.AddAttribute(162, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnRequest));
                        builder.AddContent(163, strip.AskLabel);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                }

                // _shown can be empty because the record has no notes or because the filters
                // exclude every note. That is why both helpers also receive the unfiltered total.
                if (_shown.Count == 0)
                {
                    builder.OpenElement(164, "div");
                    builder.AddAttribute(165, "class", "nfeed-empty");
                    builder.OpenElement(166, "span");
                    builder.AddAttribute(167, "class", "nfeed-empty-t");
                    builder.AddContent(168, ProfileNoteFeed.EmptyTitle(_feed.Total, _feed.Source.OwnOnly, PersonFirst));
                    builder.CloseElement();
                    builder.AddMarkupContent(169, " ");
                    builder.OpenElement(170, "span");
                    builder.AddAttribute(171, "class", "nfeed-empty-n");
                    builder.AddContent(172, ProfileNoteFeed.EmptyNote(_feed.Total, _feed.Source.CanAdd, IsSelf));
                    builder.CloseElement();
                    builder.CloseElement();
                }
                else
                {
                    builder.OpenElement(173, "div");
                    builder.AddAttribute(174, "class", "nfeed-feed");
                    // Only the first _limit notes are grouped into months. A month cut by the
                    // limit therefore shows the count of its visible notes, not its full count.
                    foreach (var month in ProfileNoteFeed.ByMonth(_shown.Take(_limit)))
                    {
                        builder.OpenElement(175, "div");
                        builder.AddAttribute(176, "class", "nfeed-month");
                        builder.AddContent(177, month.Label);
                        builder.AddContent(178, " ");
                        builder.OpenElement(179, "span");
                        builder.AddAttribute(180, "class", "nfeed-month-n");
                        builder.AddContent(181, month.Notes.Count);
                        builder.CloseElement();
                        builder.CloseElement();
                        foreach (var note in month.Notes)
                        {
                            BuildRow(builder, note);
                        }
                    }
                    // The label counts the notes still hidden. For example, 180 shown against a
                    // limit of 150 gives "Show older · 30 more".
                    if (_shown.Count > _limit)
                    {
                        builder.OpenElement(250, "button");
                        builder.AddAttribute(251, "type", "button");
                        builder.AddAttribute(252, "class", "nfeed-older");
                        builder.AddAttribute(253, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ShowOlder));
                        builder.AddMarkupContent(254, "Show older · ");
                        builder.AddContent(255, _shown.Count - _limit);
                        builder.AddMarkupContent(256, " more");
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    builder.AddMarkupContent(257, " ");
                    builder.OpenElement(258, "div");
                    builder.AddAttribute(259, "class", "nfeed-foot");
                    // The footer receives the full filter state so it can describe the current
                    // view in words.
                    builder.AddContent(260, ProfileNoteFeed.Footer(_shown.Count, _feed.Total, CategoryName, _query, IsClient, _authors, _oldestFirst, IsSelf));
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>The card head's search box and its filter and sort menus.</summary>
    private void BuildActions(RenderTreeBuilder builder)
    {
        // The search box is rendered even before the notes load, so a query typed early is applied
        // by Apply once the feed arrives.
        builder.OpenElement(40, "label");
        builder.AddAttribute(41, "class", "dsg-srch nfeed-srch");
        builder.OpenElement(42, "span");
        builder.OpenComponent<DsStrokeIcon>(43);
        builder.AddComponentParameter(44, "Kind", "search");
        builder.AddComponentParameter(45, "Size", "var(--icon-size-small)");
        builder.CloseComponent();
        builder.CloseElement();
        builder.AddMarkupContent(46, " ");
        builder.OpenElement(47, "input");
        builder.AddAttribute(48, "type", "search");
        builder.AddAttribute(49, "placeholder", "Search these notes");
        builder.AddAttribute(50, "aria-label", "Search these notes");
        builder.AddAttribute(51, "value", _query);
        // Runs on every keystroke. A null value becomes an empty query in SetQuery.
        builder.AddAttribute(52, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetQuery(e.Value?.ToString())));
        builder.CloseElement();
        builder.CloseElement();

        // The filter and sort menus depend on the loaded feed, so they are left out until it
        // exists.
        if (_feed == null)
        {
            return;
        }

        // A catch layer is drawn only while a menu is open; a click on it closes the menu.
        if (_panel.Length > 0)
        {
            builder.OpenElement(53, "div");
            builder.AddAttribute(54, "class", "nfeed-catch");
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePanel));
            builder.CloseElement();
        }

        builder.OpenElement(56, "span");
        builder.AddAttribute(57, "class", "dsg-fw");
        builder.OpenElement(58, "button");
        builder.AddAttribute(59, "class", "dsg-btn");
        builder.AddAttribute(60, "type", "button");
        builder.AddAttribute(61, "title", "Filter notes");
        // A null value makes Blazor leave the attribute off, so the marker appears only while at
        // least one author is ticked.
        builder.AddAttribute(62, "data-on", _authors.Count > 0 ? "1" : null);
        builder.AddAttribute(63, "aria-expanded", _panel == "filter" ? "true" : "false");
        builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleFilter));
        builder.AddMarkupContent(65, "<span style=\"display:grid;place-items:center\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M2.4 3.6h11.2\"></path><path d=\"M4.6 8h6.8\"></path><path d=\"M6.8 12.4h2.4\"></path></svg></span> ");
        builder.AddMarkupContent(66, "<span class=\"dsg-bl\">Filter</span>");
        if (_authors.Count > 0)
        {
            builder.OpenElement(67, "span");
            builder.AddAttribute(68, "class", "dsg-bn");
            builder.AddContent(69, _authors.Count);
            builder.CloseElement();
        }
        builder.CloseElement();
        if (_panel == "filter")
        {
            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "dsg-pop");
            builder.AddAttribute(72, "role", "group");
            builder.AddAttribute(73, "aria-label", "Filter notes");
            builder.OpenElement(74, "div");
            builder.AddAttribute(75, "class", "dsg-fs");
            builder.AddMarkupContent(76, "<span class=\"dsg-fl\"><span>Written by</span></span> ");
            builder.OpenElement(77, "div");
            builder.AddAttribute(78, "class", "dsg-fv");
            builder.OpenElement(79, "button");
            builder.AddAttribute(80, "class", "dsg-fo");
            builder.AddAttribute(81, "type", "button");
            // "Any author" counts as chosen exactly when no author is ticked, and clicking it
            // clears the list.
            builder.AddAttribute(82, "data-on", _authors.Count == 0 ? "1" : null);
            builder.AddAttribute(83, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearAuthors));
            builder.OpenElement(84, "span");
            builder.AddAttribute(85, "class", "dsg-mark");
            builder.AddAttribute(86, "data-shape", "round");
            builder.AddContent(87, _authors.Count == 0 ? "●" : "");
            builder.CloseElement();
            builder.AddMarkupContent(88, " ");
            builder.AddMarkupContent(89, "<span>Any author</span>");
            builder.CloseElement();
            // The author list and its counts come from the query, the category and the ticked
            // authors, so the menu follows the other filters.
            foreach (var author in _feed.Authors(_query, _category, _authors))
            {
                var ticked = _authors.Contains(author.Name);
                builder.OpenElement(90, "button");
                builder.AddAttribute(91, "class", "dsg-fo");
                builder.AddAttribute(92, "type", "button");
                builder.AddAttribute(93, "data-on", ticked ? "1" : null);
                builder.AddAttribute(94, "aria-pressed", ticked ? "true" : "false");
                // Toggling an author leaves the menu open, so several authors can be ticked in
                // turn.
                builder.AddAttribute(95, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleAuthor(author.Name)));
                builder.OpenElement(96, "span");
                builder.AddAttribute(97, "class", "dsg-mark");
                builder.AddContent(98, ticked ? "✓" : "");
                builder.CloseElement();
                builder.AddMarkupContent(99, " ");
                builder.OpenElement(100, "span");
                builder.AddContent(101, author.Name);
                builder.CloseElement();
                builder.AddMarkupContent(102, " ");
                builder.OpenElement(103, "b");
                builder.AddContent(104, author.Count);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(105, " ");

        builder.OpenElement(106, "span");
        builder.AddAttribute(107, "class", "dsg-fw");
        builder.OpenElement(108, "button");
        builder.AddAttribute(109, "class", "dsg-btn");
        builder.AddAttribute(110, "type", "button");
        builder.AddAttribute(111, "title", "Sort notes");
        builder.AddAttribute(112, "aria-expanded", _panel == "sort" ? "true" : "false");
        builder.AddAttribute(113, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleSort));
        builder.AddMarkupContent(114, "<span style=\"display:grid;place-items:center\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.6\" stroke-linecap=\"round\" stroke-linejoin=\"round\" aria-hidden=\"true\"><path d=\"M4.3 2.8v10.4\"></path><path d=\"M1.9 10.8 4.3 13.2 6.7 10.8\"></path>\r\n                            <path d=\"M11.7 13.2V2.8\"></path><path d=\"M9.3 5.2 11.7 2.8 14.1 5.2\"></path></svg></span> ");
        builder.AddMarkupContent(115, "<span class=\"dsg-bl\">Sort</span>");
        builder.CloseElement();
        if (_panel == "sort")
        {
            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "dsg-pop");
            builder.AddAttribute(118, "role", "group");
            builder.AddAttribute(119, "aria-label", "Sort notes");
            builder.OpenElement(120, "div");
            builder.AddAttribute(121, "class", "dsg-fs");
            builder.AddMarkupContent(122, "<span class=\"dsg-fl\"><span>Sort by date written</span></span> ");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "dsg-fv");
            // SortOptions holds exactly two entries, and the chosen one is whichever matches
            // _oldestFirst.
            foreach (var (oldest, label) in SortOptions)
            {
                var chosen = _oldestFirst == oldest;
                builder.OpenElement(125, "button");
                builder.AddAttribute(126, "class", "dsg-fo");
                builder.AddAttribute(127, "type", "button");
                builder.AddAttribute(128, "data-on", chosen ? "1" : null);
                // Picking an order also closes the menu; see SetOrder.
                builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetOrder(oldest)));
                builder.OpenElement(130, "span");
                builder.AddAttribute(131, "class", "dsg-mark");
                builder.AddAttribute(132, "data-shape", "round");
                builder.AddContent(133, chosen ? "●" : "");
                builder.CloseElement();
                builder.AddMarkupContent(134, " ");
                builder.OpenElement(135, "span");
                builder.AddContent(136, label);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>One note in the feed, with its actions.</summary>
    private void BuildRow(RenderTreeBuilder builder, PersonNoteDto note)
    {
        // A row is expanded when its id is in _open. That set is cleared only when the person
        // changes, so expansions survive filtering and reloads.
        var expanded = _open.Contains(note.Id);
        builder.OpenElement(182, "div");
        builder.AddAttribute(183, "class", "nfeed-row");
        builder.OpenElement(184, "button");
        builder.AddAttribute(185, "type", "button");
        builder.AddAttribute(186, "class", "nfeed-read");
        builder.AddAttribute(187, "title", "Read this note");
        // A shift-click asks Read to pop the note out rather than open it in place.
        builder.AddAttribute(188, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, e => Read(note, e.ShiftKey)));
        builder.OpenElement(189, "span");
        builder.AddAttribute(190, "class", "nfeed-line");
        builder.OpenElement(191, "span");
        builder.AddAttribute(192, "class", "nfeed-name");
        builder.AddContent(193, note.Title);
        builder.CloseElement();
        builder.AddMarkupContent(194, " ");
        builder.OpenElement(195, "span");
        builder.AddAttribute(196, "class", "nfeed-cat");
        builder.AddContent(197, note.CategoryName);
        builder.CloseElement();
        // The lock and tier name are shown only for notes that are not at the widest tier; the
        // tooltip text comes from TierTitle.
        if (!note.IsWidest)
        {
            builder.OpenElement(198, "span");
            builder.AddAttribute(199, "class", "nfeed-tier");
            builder.AddAttribute(200, "title", ProfileNoteFeed.TierTitle(note));
            builder.OpenComponent<DsStrokeIcon>(201);
            builder.AddComponentParameter(202, "Kind", "lock");
            builder.AddComponentParameter(203, "Size", "calc(var(--icon-size-small) * 0.8)");
            builder.CloseComponent();
            builder.AddContent(204, note.TierName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(205, " ");
        builder.OpenElement(206, "span");
        builder.AddAttribute(207, "class", "nfeed-body");
        // The clamp attribute is dropped while the row is expanded, because a null value removes
        // it.
        builder.AddAttribute(208, "data-clamp", expanded ? null : "1");
        builder.AddContent(209, ProfileNoteFeed.Body(note.Body));
        builder.CloseElement();
        builder.AddMarkupContent(210, " ");
        builder.OpenElement(211, "span");
        builder.AddAttribute(212, "class", "nfeed-meta");
        builder.AddContent(213, ProfileNoteFeed.Meta(note));
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(214, " ");

        builder.OpenElement(215, "span");
        builder.AddAttribute(216, "class", "nfeed-acts");
        // Only long notes get the "Read more" toggle. Short notes never need unclamping.
        if (ProfileNoteFeed.IsLong(note))
        {
            builder.OpenElement(217, "button");
            builder.AddAttribute(218, "type", "button");
            builder.AddAttribute(219, "class", "nfeed-more");
            builder.AddAttribute(220, "aria-expanded", expanded ? "true" : "false");
            builder.AddAttribute(221, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle(note.Id)));
            builder.AddContent(222, expanded ? "Less" : "Read more");
            builder.CloseElement();
        }
        // The export button depends on the page having supplied an export handler through Ctx.
        if (Ctx.Export != null)
        {
            builder.OpenElement(223, "button");
            builder.AddAttribute(224, "type", "button");
            builder.AddAttribute(225, "class", "nfeed-ic");
            builder.AddAttribute(226, "title", "Print or export this note");
            builder.AddAttribute(227, "aria-label", "Print or export " + note.Title);
            builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ExportOne(note)));
            builder.OpenComponent<DsStrokeIcon>(229);
            builder.AddComponentParameter(230, "Kind", "download");
            builder.AddComponentParameter(231, "Size", "var(--icon-size-small)");
            builder.CloseComponent();
            builder.CloseElement();
        }
        // The pop-out button appears only when the popout service reports that it can open
        // windows.
        if (Popout.CanPopOut)
        {
            builder.OpenElement(232, "button");
            builder.AddAttribute(233, "type", "button");
            builder.AddAttribute(234, "class", "nfeed-ic");
            builder.AddAttribute(235, "title", "Open this note in its own window");
            builder.AddAttribute(236, "aria-label", "Open " + note.Title + " in its own window");
            builder.AddAttribute(237, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PopOut(note)));
            builder.OpenComponent<DsStrokeIcon>(238);
            builder.AddComponentParameter(239, "Kind", "popout");
            builder.AddComponentParameter(240, "Size", "var(--icon-size-small)");
            builder.CloseComponent();
            builder.CloseElement();
        }
        // NoteEditRules decides per note whether an edit button is offered at all.
        if (NoteEditRules.Offers(note))
        {
            builder.OpenElement(241, "button");
            builder.AddAttribute(242, "type", "button");
            builder.AddAttribute(243, "class", "nfeed-ic");
            builder.AddAttribute(244, "title", "Edit this note");
            builder.AddAttribute(245, "aria-label", "Edit " + note.Title);
            // Edit passes the bare "note:{id}" scope, while Read adds a "view:" prefix to the same
            // scope.
            builder.AddAttribute(246, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Ctx.Edit(NoteScope(note))));
            builder.OpenComponent<DsStrokeIcon>(247);
            builder.AddComponentParameter(248, "Kind", "pencil");
            builder.AddComponentParameter(249, "Size", "var(--icon-size-small)");
            builder.CloseComponent();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnParametersSetAsync()
    {
        // With ??=, registration happens once. If no tracker was cascaded, Register is never
        // reached and the result stays null, so each later parameter set tries again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

        // Reload only when the person or the revision changes.
        if (_loadedFor is ({ } loadedFor, { } loadedRevision)
            && loadedFor == UserId && loadedRevision == Revision)
        {
            // For example, moving from (5, 2) to (5, 3) skips this return and reloads while
            // keeping the filters, whereas moving from (5, 3) to (7, 3) also runs the reset below.
            return;
        }
        // A different person starts with a clean feed and clean filters.
        if (!(_loadedFor is ({ } clearedFor, _) && clearedFor == UserId))
        {
            // Setting _feed to null shows the loading state instead of the previous person's notes
            // while the new load runs.
            _feed = null;
            _query = string.Empty;
            _category = null;
            _authors.Clear();
            _oldestFirst = false;
            _panel = string.Empty;
            _open.Clear();
            _limit = PageSize;
        }
        // Recorded before the await, so a parameter set that arrives during the load with the same
        // pair returns early instead of starting a second load.
        _loadedFor = (UserId, Revision);
        await LoadAsync();
    }

    /// <summary>Reloads the notes when the freshness pill asks.</summary>
    private async Task RefreshForPillAsync()
    {
        // This runs from the freshness pill's callback rather than from a Blazor event, so the
        // re-render is requested explicitly through InvokeAsync.
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    private async Task LoadAsync()
    {
        try
        {
            // The key joins the person's kept key with "notes". The third argument is what runs
            // with the loaded notes, and StateHasChanged is handed over alongside it.
            await Kept.RunAsync(
                EvtaRel.UI.Services.KeptKeys.Person(UserId) + "notes",
                () => Api.GetPersonNotesAsync(UserId),
                notes =>
                {
                    // Tells the freshness source that the load finished, then clears any earlier
                    // failure before rebuilding the feed.
                    _freshnessSource?.Loaded();
                    _failure = null;
                    _feed = new ProfileNoteFeed(notes);
                    // A category no loaded note holds is no longer picked.
                    if (_category is { } picked && notes.Notes.All(n => n.CategoryId != picked))
                    {
                        // For example, if the picked category's last note was deleted, the filter
                        // falls back to all categories instead of showing an empty feed.
                        _category = null;
                    }
                    // Apply runs before NotesLoaded, so Ctx.Shown receives the filtered list
                    // before the page hears about the raw notes.
                    Apply();

                    Ctx.NotesLoaded?.Invoke(notes);
                },
                StateHasChanged,
                null);
        }
        catch (Exception ex)
        {
            // The exception becomes a user-facing message, and the feed and the shown list are
            // emptied so the card shows the error.
            _failure = ex.ToUserMessage();
            _feed = null;
            _shown = Array.Empty<PersonNoteDto>();
            // The page is told that nothing is on screen, so an export after a failure carries no
            // notes.
            Ctx.Shown?.Invoke(Export(RecordExportKind.Notes, _shown));
        }
    }

    private void Apply()
    {
        // Falls back to an empty array while no feed is loaded, so _shown is never null.
        _shown = _feed?.Shown(_query, _category, _authors, _oldestFirst) ?? Array.Empty<PersonNoteDto>();
        // Every filter change and every load reaches the page through this call, so the page's
        // export matches what is displayed.
        Ctx.Shown?.Invoke(Export(RecordExportKind.Notes, _shown));
    }

    /// <summary>Hand the page what's on screen, with the applied filters
    /// sent as words for the printout.</summary>
    private RecordExportRequest Export(RecordExportKind kind, IReadOnlyList<PersonNoteDto> notes) =>
        new(kind)
        {
            Notes = notes,
            Applied = kind == RecordExportKind.Notes
                ? RecordExportRules.NotesApplied(CategoryName, _authors, _query, _oldestFirst)
                : string.Empty,
            TierOrder = _feed?.Source.WritableTiers.Select(t => t.Name).ToList() ?? new(),
        };

    /// <summary>
    /// A single-note request. Its kind is Note, so Export leaves Applied empty.
    /// </summary>
    private void ExportOne(PersonNoteDto note) =>
        Ctx.Export?.Invoke(Export(RecordExportKind.Note, [note]));

    /// <summary>
    /// Clicking the open menu's button closes it. Clicking the other menu's button switches to that
    /// menu directly.
    /// </summary>
    private void ToggleFilter() => _panel = _panel == "filter" ? string.Empty : "filter";
    private void ToggleSort() => _panel = _panel == "sort" ? string.Empty : "sort";
    private void ClosePanel() => _panel = string.Empty;

    private void ToggleAuthor(string name)
    {
        // Remove returns false when the name isn't ticked, and only then is the name added. Each
        // click therefore flips one author.
        if (!_authors.Remove(name))
        {
            _authors.Add(name);
        }
        // The list is back at its first page, because the matching notes may have changed.
        _limit = PageSize;
        Apply();
    }

    private void ClearAuthors()
    {
        // Clears every ticked author, which turns the filter back to any author.
        _authors.Clear();
        _limit = PageSize;
        Apply();
    }

    private void SetOrder(bool oldestFirst)
    {
        // _limit is left as it is, so the same number of notes stay visible while their order
        // flips.
        _oldestFirst = oldestFirst;
        _panel = string.Empty;
        Apply();
    }

    /// <summary>
    /// Newest first comes before oldest first, which is the order the sort menu lists them.
    /// </summary>
    private static readonly (bool Oldest, string Label)[] SortOptions =
        { (false, "Newest first"), (true, "Oldest first") };

    /// <summary>
    /// The name is taken from the first loaded note in that category. It is null when no category
    /// is picked, before the feed loads, or when no note holds the id.
    /// </summary>
    private string CategoryName => _category is { } id
        ? _feed?.All.FirstOrDefault(n => n.CategoryId == id)?.CategoryName : null;

    private void SetQuery(string query)
    {
        // A null query becomes an empty string, which Apply passes on as the query.
        _query = query ?? string.Empty;
        _limit = PageSize;
        Apply();
    }

    private void PickCategory(int? id)
    {
        // Sets the category without checking it. LoadAsync drops it on reload if no note still
        // holds it.
        _category = id;
        _limit = PageSize;
        Apply();
    }

    private void Toggle(int id)
    {
        // Only changes local state, with no call to Apply, since expanding a note doesn't change
        // which notes match.
        if (!_open.Remove(id))
        {
            _open.Add(id);
        }
    }

    /// <summary>
    /// Adds one page per click. The limit is not capped, so it can grow past the number of notes;
    /// the button then hides itself.
    /// </summary>
    private void ShowOlder() => _limit += PageSize;

    /// <summary>
    /// For example, note 42 gives "note:42", and Read turns it into "view:note:42".
    /// </summary>
    private static string NoteScope(PersonNoteDto note) => $"note:{note.Id}";

    /// <summary>Open one note in place — the note screen, on the person it's
    /// filed for — plain, and pop it out with shift.</summary>
    private void Read(PersonNoteDto note, bool shift)
    {
        // A shift-click without pop-out support falls through and opens the note in place.
        if (shift && Popout.CanPopOut)
        {
            PopOut(note);
            return;
        }

        Ctx.Edit("view:" + NoteScope(note));
    }

    /// <summary>A note out of this page, in a window of its own.</summary>
    private void PopOut(PersonNoteDto note)
    {
        // The window title joins the note's title and the person's name with a middle dot, and the
        // record carries the note together with the person's id, name and client flag.
        Popout.Open(new EvtaRel.UI.Services.RecordHandle(
            "note", note.Id, $"{note.Title} · {PersonName}",
            new NoteWindowRecord(note, UserId, PersonName, IsClient)));
    }
}
