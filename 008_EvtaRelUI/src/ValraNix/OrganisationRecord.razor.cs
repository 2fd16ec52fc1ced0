/*
 * Shows one organisation's module record to the platform operator and lets them switch modules on
 * or off through a drawer that asks for a reason. OnParametersSetAsync resets the view whenever
 * TenantId changes, reads the organisation through LoadAsync, then reads the first history page
 * through ReadHistoryAgainAsync; the cascading freshness tracker calls RefreshForPillAsync to
 * repeat both reads. A toggle drawn in BuildRenderTree goes to Ask, which sets _target for
 * OrganisationSwitchDrawer; the drawer's OnSwitched lands in SwitchedAsync, which posts the
 * outcome, reads everything again and tells the parent. Each async read captures the tenant or a
 * history version before awaiting and drops its answer if that value has moved on, so a slow reply
 * cannot overwrite a newer one.
 */
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.PlatformAdmin;
using Raldalio.Client;
using Raldalio.Client.ValraNix;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.ValraNix;

/// <summary>
/// Builds its markup by hand in BuildRenderTree, and unregisters from the freshness tracker in
/// Dispose.
/// </summary>
public class OrganisationRecord : ComponentBase, IDisposable
{
    /// <summary>
    /// Every read here goes through this client: the organisation, its clients and the history
    /// pages.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// Only a new value triggers reads, because OnParametersSetAsync compares it against _readFor.
    /// </summary>
    [Parameter, EditorRequired] public Guid TenantId { get; set; }

    /// <summary>
    /// Raised by the back button in the head, which renders even while the organisation is loading
    /// or has failed.
    /// </summary>
    [Parameter, EditorRequired] public EventCallback OnBack { get; set; }
    /// <summary>
    /// Raised only after a switch, once the record and history have been read again.
    /// </summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>The app's freshness register: the organisation can
    /// change under the platform operator (the cadence, the introduction, another
    /// operator's switch) - so the record is watched.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// Registered once in OnParametersSetAsync with RefreshForPillAsync as its callback, told
    /// Loaded after each successful organisation read, and disposed with the component; stays null
    /// when no tracker cascades.
    /// </summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>The organisation read; null while the first read runs.</summary>
    private OrganisationModulesDto? _org;

    /// <summary>Which organisation the reads belong to.</summary>
    private Guid _readFor;

    // The health read: not a module the operator switches, so a quiet
    // amber note rather than a chip. The organisation found serving no clients,
    // empty until the read reports so.
    private Guid _noClientsFor;

    // The six switches on the shared switch grammar.
    private bool _loading;
    /// <summary>
    /// Set by a failed LoadAsync. With no record it replaces the modules section with an error and
    /// Try again; with an older record still held it shows as an alert above the switches instead.
    /// </summary>
    private string? _failure;
    /// <summary>
    /// Outcome message built in SwitchedAsync; cleared when a new toggle is asked or the
    /// organisation changes.
    /// </summary>
    private string? _done;

    /// <summary>The toggled module, held until the operator decides the reason
    /// and whether to notify - the comms drawer.</summary>
    private OrganisationSwitchDrawer.SwitchTarget? _target;

    // The history: newest first, one page at a time, the shared grid.
    private int _historyVersion;
    /// <summary>
    /// Last page number the server returned; 0 means nothing read yet, so the next request is for
    /// page 1.
    /// </summary>
    private int _historyPage;
    /// <summary>
    /// The server's HasMore for the last page; while true the grid offers more and the head count
    /// stays hidden.
    /// </summary>
    private bool _historyMore;
    /// <summary>
    /// True while a page read runs; MoreHistoryAsync refuses to start another meanwhile.
    /// </summary>
    private bool _historyLoading;
    /// <summary>
    /// Message of the last failed page read, shown through HistoryFailure.
    /// </summary>
    private string? _historyFailure;
    /// <summary>
    /// The server's text when the history is not set up; it replaces the grid's default empty note.
    /// </summary>
    private string? _historyNotSetUp;

    /// <summary>
    /// Starts the grid on the column whose Key is "when", newest first; static, so shared by every
    /// instance.
    /// </summary>
    private static readonly GridSort _historySort = new("when", Descending: true);

    /// <summary>
    /// Static grid columns. Filter marks the four filterable columns, and FilterSection gathers
    /// them under What or Who.
    /// </summary>
    private static readonly IReadOnlyList<GridColumn<OrganisationHistoryRow>> _historyColumns =
    [
        // No tone word: the dot colours the one value it falls beside.
        new() { Key = "when", Label = "When", Width = "minmax(150px,1fr)", Mono = true,
            Value = r => r.When, SortValue = r => r.At, SortLabels = ("oldest first", "newest first"),
            Noun = "time" },
        new() { Key = "part", FilterSection = "What", Label = "Part", Width = "minmax(130px,0.9fr)",
            Value = r => r.Part, Filter = true, AllLabel = "Any part", Noun = "part" },
        // The one value the dot leads - coloured where it is, not on its own.
        new() { Key = "change", FilterSection = "What", Label = "On or off", Width = "112px",
            Value = r => r.OnOrOff, Filter = true, AllLabel = "On or off", Noun = "change",
            Render = r => b =>
            {
                // These sequence numbers belong to the fragment's own builder, so they need to be
                // unique only inside this fragment.
                b.OpenComponent<DsStatusDot>(160);
                b.AddComponentParameter(161, "Tone", r.Tone);
                b.AddComponentParameter(162, "Label", r.OnOrOff);
                b.CloseComponent();
            } },
        new() { Key = "by", FilterSection = "Who", Label = "By", Width = "minmax(120px,0.9fr)", Tone = "muted",
            Value = r => r.Who, Filter = true, AllLabel = "Anybody", Noun = "person" },
        new() { Key = "reason", Label = "Reason", Width = "minmax(200px,2.4fr)", Tone = "muted",
            Value = r => r.Reason, Noun = "reason" },
        new() { Key = "from", FilterSection = "Who", Label = "From", Width = "minmax(110px,0.8fr)", Tone = "muted",
            Value = r => r.WhereFrom, Filter = true, AllLabel = "Anywhere", Noun = "place" },
    ];

    /// <summary>
    /// Evaluated on each render; null while there is no failure, so the grid gets no failure
    /// content. Its Try again restarts from page 1 rather than retrying the failed page, so rows
    /// already shown are cleared.
    /// </summary>
    private RenderFragment? HistoryFailure => _historyFailure is null ? null : b =>
    {
        b.OpenComponent<DsStateInlineError>(151);
        b.AddComponentParameter(152, "Title", "The history did not load");
        b.AddComponentParameter(153, "Message", _historyFailure);
        b.AddAttribute(154, "ChildContent", (RenderFragment)(b2 =>
        {
            b2.OpenElement(155, "button"); b2.AddAttribute(156, "class", "pctl");
            b2.AddAttribute(157, "type", "button");
            b2.AddAttribute(158, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ReadHistoryAgainAsync));
            b2.AddContent(159, "Try again");
            b2.CloseElement();
        }));
        b.CloseComponent();
    };

    /// <summary>
    /// Replaced by a new list on each page rather than added to in place, so the grid is handed a
    /// fresh reference.
    /// </summary>
    private List<OrganisationHistoryRow> _history = [];

    /// <summary>The record: the head with the organisation's chips, the modules
    /// grouped with their switches, the history grid, and the comms drawer.</summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Hand-written render tree: each sequence number is a fixed constant tied to its position,
        // and numbers repeating inside loops is what the diff expects. A new element needs a new
        // unused number, not a borrowed one.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "adm-rec");
        builder.AddAttribute(2, "data-access", "1");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "adm-rec-head");
        builder.AddAttribute(5, "data-rec", "1");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "tm-btn");
        builder.AddAttribute(9, "title", "Back to the organisations list");
        builder.AddAttribute(10, "aria-label", "Back to the organisations list");
        builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnBack.InvokeAsync()));
        builder.AddMarkupContent(12, "← ");
        builder.AddContent(13, "All organisations");
        builder.CloseElement();
        // Name, chips and headline appear only once a record has been read; before that the head
        // holds just the back button.
        if (_org is { } head)
        {
            builder.OpenElement(14, "span");
            builder.AddAttribute(15, "class", "adm-rec-id");
            builder.OpenElement(16, "span");
            builder.AddAttribute(17, "class", "adm-rec-line");
            builder.OpenElement(18, "span");
            builder.AddAttribute(19, "class", "adm-id-name");
            builder.AddContent(20, head.Name);
            builder.CloseElement();
            foreach (var (label, tone) in OrganisationRecordRules.Chips(head))
            {
                builder.OpenComponent<DsChip>(21);
                builder.AddComponentParameter(22, "Label", label);
                builder.AddComponentParameter(23, "Tone", tone);
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.AddMarkupContent(24, "\r\n                ");
            builder.OpenElement(25, "span");
            builder.AddAttribute(26, "class", "tm-k");
            builder.AddContent(27, OrganisationRecordRules.HeadLine(head));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(28, "\r\n\r\n    ");

        builder.OpenElement(29, "div");
        builder.AddAttribute(30, "class", "adm-rec-body");
        // The loading placeholder replaces the body only while no record is held. A refresh leaves
        // _org in place, so the old record stays on screen during the reread.
        if (_loading && _org is null)
        {
            builder.OpenElement(31, "div");
            builder.AddAttribute(32, "class", "adm-sec");
            builder.AddAttribute(33, "data-first", "1");
            builder.OpenComponent<DsStateLoading>(34);
            builder.AddComponentParameter(35, "Lines", 6);
            builder.AddComponentParameter(36, "Label", "Reading the organisation");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_failure is { } failure && _org is null)
        {
            builder.OpenElement(37, "div");
            builder.AddAttribute(38, "class", "adm-sec");
            builder.AddAttribute(39, "data-first", "1");
            builder.OpenComponent<DsStateInlineError>(40);
            builder.AddComponentParameter(41, "Title", "The organisation did not load");
            builder.AddComponentParameter(42, "Message", failure);
            builder.AddAttribute(43, "ChildContent", (RenderFragment)(b2 =>
            {
                b2.OpenElement(44, "button");
                b2.AddAttribute(45, "class", "pctl");
                b2.AddAttribute(46, "type", "button");
                // Try again reruns LoadAsync alone; the history is not read again here.
                b2.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                b2.AddContent(48, "Try again");
                b2.CloseElement();
            }));
            builder.CloseComponent();
            builder.CloseElement();
        }
        else if (_org is { } o)
        {
            builder.OpenElement(49, "div");
            builder.AddAttribute(50, "class", "adm-sec");
            builder.AddAttribute(51, "data-first", "1");
            builder.OpenComponent<DsCardHead>(52);
            builder.AddComponentParameter(53, "Title", "Modules");
            builder.AddComponentParameter(54, "Level", 3);
            builder.AddComponentParameter(55, "Hint", OrganisationRecordRules.ModulesHint(o.Name));
            builder.AddComponentParameter(56, "Note", OrganisationRecordRules.ModulesNote(o));
            builder.AddComponentParameter(57, "AboutTitle", "About Modules");
            builder.AddAttribute(58, "About", (RenderFragment)(b2 =>
            {
                b2.OpenElement(59, "p");
                b2.AddContent(60, OrganisationRecordRules.ModulesAbout(o.Name));
                b2.CloseElement();
            }));
            builder.CloseComponent();
            // The server's reason switching is unavailable, shown as a status line above the
            // groups.
            if (!string.IsNullOrEmpty(o.CannotSwitch))
            {
                builder.OpenElement(61, "span");
                builder.AddAttribute(62, "class", "adm-cap");
                builder.AddAttribute(63, "role", "status");
                builder.AddContent(64, o.CannotSwitch);
                builder.CloseElement();
            }
            // A failure while a record is held can only come from a reread, such as a refresh: the
            // old record stays and the failure is announced as an alert.
            if (_failure is { } stale)
            {
                builder.OpenElement(65, "span");
                builder.AddAttribute(66, "class", "adm-cap");
                builder.AddAttribute(67, "data-tone", "bad");
                builder.AddAttribute(68, "role", "alert");
                builder.AddContent(69, stale);
                builder.CloseElement();
            }

            builder.OpenElement(70, "div");
            builder.AddAttribute(71, "class", "gg-mods");
            // The no-clients flag holds only when the stored tenant matches this record, so a note
            // read for another organisation cannot leak in; Guid.Empty means no note.
            foreach (var group in OrganisationRecordRules.Groups(o, _noClientsFor == o.TenantId))
            {
                builder.OpenElement(72, "div");
                builder.AddAttribute(73, "class", "stg-g");
                builder.AddContent(74, group.Title);
                if (group.Note is { } note)
                {
                    builder.OpenElement(75, "span");
                    builder.AddAttribute(76, "class", "stg-gn");
                    builder.AddContent(77, note);
                    builder.CloseElement();
                }
                builder.CloseElement();
                foreach (var row in group.Rows)
                {
                    // Ids derived from row.Key let the switch point at its name and caption
                    // through LabelledBy and DescribedBy; keys must differ across rows or the ids
                    // collide.
                    var nameId = "gg-mod-n-" + row.Key;
                    var captionId = "gg-mod-c-" + row.Key;
                    builder.OpenElement(78, "div");
                    builder.AddAttribute(79, "class", "stg-row");
                    builder.OpenElement(80, "span");
                    builder.AddAttribute(81, "class", "stg-nmw");
                    builder.OpenElement(82, "span");
                    builder.AddAttribute(83, "class", "stg-name");
                    builder.OpenElement(84, "span");
                    builder.AddAttribute(85, "class", "stg-nm");
                    builder.AddAttribute(86, "id", nameId);
                    builder.AddContent(87, row.Name);
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(88, "\r\n                                    ");
                    builder.OpenElement(89, "span");
                    builder.AddAttribute(90, "class", "stg-cap");
                    builder.AddAttribute(91, "id", captionId);
                    builder.AddContent(92, row.Line);
                    builder.CloseElement();
                    if (row.Links is { } links)
                    {
                        builder.OpenElement(93, "span");
                        builder.AddAttribute(94, "class", "stg-cap");
                        builder.AddContent(95, links);
                        builder.CloseElement();
                    }
                    if (row.Refusal is { } refusal)
                    {
                        builder.OpenElement(96, "span");
                        builder.AddAttribute(97, "class", "stg-cap");
                        builder.AddContent(98, refusal);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                    if (row.HasSwitch)
                    {
                        builder.OpenComponent<DsSwitch>(99);
                        builder.AddComponentParameter(100, "On", row.IsOn);
                        builder.AddComponentParameter(101, "LabelledBy", nameId);
                        builder.AddComponentParameter(102, "DescribedBy", captionId);
                        // Every switch is disabled while a target waits in the drawer, so only one
                        // change is asked at a time. CanSwitch is told whether the organisation as
                        // a whole allows switching.
                        builder.AddComponentParameter(103, "Disabled", !row.CanSwitch(o.CannotSwitch is null) || _target is not null);
                        builder.AddComponentParameter(104, "Title", row.Refusal);
                        // The toggle only asks: Ask sets the drawer target, and IsOn changes only
                        // when LoadAsync reads the record again after the switch.
                        builder.AddComponentParameter(105, "OnChanged", EventCallback.Factory.Create<bool>(this, on => Ask(row, on)));
                        builder.CloseComponent();
                    }
                    else if (row.StateWords is { } words)
                    {
                        // A row without a switch shows its state as a plain chip; a row with
                        // neither shows nothing on the right.
                        builder.OpenComponent<DsChip>(106);
                        builder.AddComponentParameter(107, "Label", words);
                        builder.CloseComponent();
                    }
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
            if (_done is { } done)
            {
                builder.OpenElement(108, "span");
                builder.AddAttribute(109, "class", "adm-cap");
                builder.AddAttribute(110, "role", "status");
                builder.AddContent(111, done);
                builder.CloseElement();
            }
            builder.OpenElement(112, "span");
            builder.AddAttribute(113, "class", "adm-cap");
            builder.AddContent(114, "Staff see the change within two minutes.");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(115, "div");
            builder.AddAttribute(116, "class", "adm-sec");
            builder.OpenComponent<DsCardHead>(117);
            builder.AddComponentParameter(118, "Title", "History");
            builder.AddComponentParameter(119, "Level", 3);
            // The count is shown only once the last page has been read, since the length of a
            // partial list is not the total.
            builder.AddComponentParameter(120, "Count", _historyMore ? null : (int?)_history.Count);
            builder.AddComponentParameter(121, "Hint", OrganisationRecordRules.HistoryHint(o.Name));
            builder.CloseComponent();
            builder.AddMarkupContent(122, "\r\n                ");
            builder.OpenElement(123, "div");
            builder.AddAttribute(124, "class", "gg-history");
            builder.OpenComponent<DsDataGrid<OrganisationHistoryRow>>(125);
            builder.AddComponentParameter(126, "Excel", false);
            builder.AddComponentParameter(127, "PopOut", false);
            builder.AddComponentParameter(128, "StateKey", "valranix.organisation.history");
            builder.AddComponentParameter(129, "Columns", _historyColumns);
            builder.AddComponentParameter(130, "Rows", (IReadOnlyList<OrganisationHistoryRow>)_history);
            // ChangeId keys the rows, so the grid can tell rows apart as pages are appended.
            builder.AddComponentParameter(131, "RowKey", new Func<OrganisationHistoryRow, object>(r => r.ChangeId));
            builder.AddComponentParameter(132, "SearchPlaceholder", "Search this history");
            builder.AddComponentParameter(133, "InitialSort", _historySort);
            // The full loading state appears only for an empty list; once rows exist, MoreLoading
            // marks the read of further pages instead.
            builder.AddComponentParameter(134, "Loading",
                _historyLoading && _history.Count == 0 ? new GridLoading("Reading the history", null) : null);
            builder.AddComponentParameter(135, "Failure", HistoryFailure);
            // Created with this component as receiver, so it renders again after each page lands.
            builder.AddComponentParameter(136, "OnMore", EventCallback.Factory.Create(this, MoreHistoryAsync));
            builder.AddComponentParameter(137, "HasMore", _historyMore);
            builder.AddComponentParameter(138, "MoreLoading", _historyLoading && _history.Count > 0);
            builder.AddComponentParameter(139, "MoreWords", "Reading earlier changes");
            builder.AddComponentParameter(140, "EndWords", "That is every change");
            builder.AddComponentParameter(141, "CountNoun", new GridCountNoun("change", "changes"));
            builder.AddComponentParameter(142, "EmptyTitle", "No changes");
            builder.AddComponentParameter(143, "EmptyNote", _historyNotSetUp ?? "Nothing has been switched at this organisation yet.");
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(144, "\r\n\r\n");

        // The drawer sits outside the record body and is rendered in every state; the organisation
        // name it gets is empty until the first read.
        builder.OpenComponent<OrganisationSwitchDrawer>(145);
        builder.AddComponentParameter(146, "TenantId", TenantId);
        builder.AddComponentParameter(147, "Organisation", _org?.Name ?? string.Empty);
        builder.AddComponentParameter(148, "Target", _target);
        // Closing without a switch only clears _target, which enables the switches again.
        builder.AddComponentParameter(149, "OnClose", EventCallback.Factory.Create(this, () => { _target = null; }));
        builder.AddComponentParameter(150, "OnSwitched", EventCallback.Factory.Create<ModuleSwitchResultDto>(this, SwitchedAsync));
        builder.CloseComponent();
    }

    /// <summary>
    /// Registers on the first parameter set only, because ??= skips the call once a source is held.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // A fresh read runs while the operator looks here - the cadence,
        // an introduction, another operator's switch all show within the floor.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        // A parent re-render with the same organisation reads nothing.
        if (TenantId == _readFor) return;
        _readFor = TenantId;
        // Clearing _org brings back the loading state instead of the previous organisation's
        // modules during the new read, and drops any pending switch for the previous organisation.
        _org = null; _done = null; _target = null;
        _noClientsFor = Guid.Empty;
        _historyNotSetUp = null;
        // Organisation first, history after, each awaited in turn.
        await LoadAsync();
        await ReadHistoryAgainAsync();
    }

    /// <summary>The organisation and the six modules - the contract's defaults
    /// read back, never resolved here. When the organisation is simply not
    /// serving anybody, also reads the health so the note can say so.</summary>
    private async Task LoadAsync()
    {
        // Captures the tenant this read is for. A read started for organisation A that returns
        // after the operator opened B fails the check below and is dropped, and B's own read keeps
        // the loading flag.
        var reading = TenantId;
        _loading = true; _failure = null;
        try
        {
            var org = await Api.GetOrganisationModulesAsync(reading);
            if (reading != TenantId) return;  // the operator chose another - drop the old one
            _org = org;
            _freshnessSource?.Loaded();
            // Serving clears the note. Not serving starts the client read without awaiting it, so
            // the record shows at once and the note can follow.
            if (org.Services) _noClientsFor = Guid.Empty; else _ = AskClientsAsync(reading);
        }
        catch (Exception ex)
        {
            // A failure for a tenant no longer shown is dropped; the finally likewise leaves
            // _loading to the newer read.
            if (reading != TenantId) return;
            // The exception becomes the user-facing message shown in the body or as the stale
            // alert.
            _failure = ex.ToUserMessage();
        }
        finally { if (reading == TenantId) _loading = false; }
    }

    /// <summary>Asks how the organisation's clients are - a note, not a failure:
    /// a quiet amber line where "Client requests" would have been.</summary>
    private async Task AskClientsAsync(Guid reading)
    {
        // Any exception here is swallowed, so the note simply does not appear.
        try
        {
            var clients = await Api.GetOrganisationClientsAsync(reading);
            // Each condition must still hold when the reply arrives: same tenant, a record loaded
            // for it, and still not serving. Otherwise the note would describe a record no longer
            // shown.
            if (reading != TenantId || _org is null || _org.Services
                || _org.TenantId != reading) return;
            // Set only when the read reported and found no clients; any other answer clears the
            // note.
            _noClientsFor = clients.Read && !clients.HasClients ? reading : Guid.Empty;
            // Started unawaited from LoadAsync, so no event or lifecycle render follows it; it
            // asks for one through the component's dispatcher.
            await InvokeAsync(StateHasChanged);
        }
        catch
        {
            // The note is a kindness - the rows above already say what Client
            // requests is, and nothing depends on this answering.
        }
    }

    /// <summary>One page further back, appended to the rows already read; a read
    /// failure is remembered for the grid to show.</summary>
    private async Task MoreHistoryAsync()
    {
        // Refuses while a read runs, or once pages have been read and the server said there are no
        // more. At page 0 the call proceeds, which is how ReadHistoryAgainAsync starts the first
        // page.
        if (_historyLoading || (_historyPage > 0 && !_historyMore)) return;
        var reading = TenantId;
        // If ReadHistoryAgainAsync runs during the await, this version no longer matches: the
        // reply, its failure and its hold on _historyLoading are all dropped.
        var version = _historyVersion;
        _historyLoading = true;
        _historyFailure = null;
        try
        {
            // Asks for the page after the last one: from 0 it asks for 1, and after a reply with
            // Page 2 the next request is for 3.
            var page = await Api.GetOrganisationModuleHistoryAsync(reading, _historyPage + 1);
            if (version != _historyVersion) return;  // the record changed under the read
            _historyNotSetUp = page.NotSetUp;
            // The page's lines, converted to grid rows, follow the rows already held.
            _history = [.._history, ..page.Lines.Select(OrganisationHistoryRow.From)];
            // Page number and HasMore come from the reply, not from the request.
            _historyPage = page.Page;
            _historyMore = page.HasMore;
        }
        catch (Exception ex)
        {
            if (version != _historyVersion) return;
            _historyFailure = ex.ToUserMessage();
        }
        finally { if (version == _historyVersion) _historyLoading = false; }
    }

    /// <summary>The history from the first page again - after the failure's
    /// Try again, and when this record begins again after a switch. Any read
    /// still running belongs to the old version and is dropped.</summary>
    private async Task ReadHistoryAgainAsync()
    {
        // Bumping the version turns any running read into a stale one whose reply is dropped.
        _historyVersion++;
        // Cleared so that MoreHistoryAsync's guard does not refuse the new first read while the
        // old one is still pending.
        _historyLoading = false;
        _history = [];
        _historyPage = 0;
        _historyMore = false;
        _historyFailure = null;
        // With the page back at 0, this reads page 1.
        await MoreHistoryAsync();
    }

    /// <summary>The app's tracker asks the open organisation to read again - the
    /// pill's union reload or the periodic cadence. Re-reads where
    /// LoadAsync's own guards drop anything a fresher refresh overtook, and the
    /// history reads again from the top.</summary>
    private async Task RefreshForPillAsync()
    {
        // Reads the organisation, then the history from the top, then requests a render itself
        // through InvokeAsync, which runs StateHasChanged on the component's dispatcher.
        await LoadAsync();
        await ReadHistoryAgainAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>The app's freshness register forgets this source when the
    /// operator leaves.</summary>
    public void Dispose() => _freshnessSource?.Dispose();

    /// <summary>A toggle arrives - the comms drawer asks why, through
    /// nothing when the row cannot move.</summary>
    private void Ask(OrganisationRecordRules.Row row, bool on)
    {
        // Checks the row's rule again at the moment of the toggle; with no record, or a row that
        // cannot switch, nothing is asked.
        if (_org is not { } o || !row.CanSwitch(o.CannotSwitch is null)) return;
        // The previous outcome goes, so the message cannot sit beside a new request.
        _done = null;
        // A non-null target opens the request in the drawer and disables every switch until it is
        // cleared.
        _target = new(row.Key, row.Name, row.Line, on);
    }

    /// <summary>The switch happened: say so, read the record again, and read
    /// the history again from the top.</summary>
    private async Task SwitchedAsync(ModuleSwitchResultDto result)
    {
        // Held before clearing, so the target is still known for the fallback message.
        var target = _target;
        _target = null;
        // A blank server message with a known target and record is replaced by a sentence built
        // from the module name, direction and organisation name; otherwise the server's message is
        // used, trimmed.
        var done = string.IsNullOrWhiteSpace(result.Message) && target is not null && _org is { } o
            ? OrganisationSwitchRules.Done(target.Name, target.On, o.Name)
            : result.Message.Trim();
        // Warnings, when present, follow the message after one space: "Switched." with "Two jobs
        // paused." becomes "Switched. Two jobs paused."
        _done = OrganisationSwitchRules.Warnings(result) is { } warnings ? $"{done} {warnings}" : done;
        // Record and history are both read again before the parent hears, so OnChanged fires only
        // once this view reflects the switch.
        await LoadAsync();
        await ReadHistoryAgainAsync();
        await OnChanged.InvokeAsync();
    }
}
