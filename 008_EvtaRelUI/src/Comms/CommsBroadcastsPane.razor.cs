/*
 * Lists the viewer's own staff broadcasts and runs one side drawer that either composes a new
 * broadcast or shows an existing one, with the option to withdraw it. LoadAsync fills the list and
 * the audience (teams, groups, reach) through the cached loader, and the Freshness tracker can
 * trigger the same reload later. The _drawer field picks which of DrawerHead, DrawerBody and
 * DrawerFoot content is built by hand with RenderTreeBuilder. The compose fields are shared state:
 * OpenNew resets them, the inputs write them, CanGo and the preview read them, and SendAsync turns
 * them into a request. After a send or withdraw succeeds, the pane reloads the list and raises
 * OnChanged; _busy stops overlapping requests.
 */
using System.Globalization;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Comms;

public partial class CommsBroadcastsPane : ComponentBase, IDisposable
{
    /// <summary>2.2.p — who this is for.</summary>
    [Parameter, EditorRequired] public CommsViewerDto Viewer { get; set; } = new();

    /// <summary>2.2.p — lets the dashboard recount once you have sent or withdrawn.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>
    /// The unsaved-draft probe registered in OnInitialized goes to this registry.
    /// </summary>
    [Inject] private EditorRegistry Editors { get; set; } = null!;

    /// <summary>2.2.p — arrived from the banner's "Write a broadcast".</summary>
    [Parameter] public bool StartNew { get; set; }

    /// <summary>
    /// Every server call goes through this client: the list, the detail, create and withdraw.
    /// </summary>
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    /// <summary>
    /// Used only to build the cached loader on first use.
    /// </summary>
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    /// <summary>
    /// When present, it receives RefreshForPillAsync as its reload callback in OnInitializedAsync.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private KeptLoad? _kept;
    /// <summary>
    /// Built on first access and then reused; LoadAsync runs under the key "comms.broadcasts".
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>
    /// Set once from Freshness, told Loaded after each list result is applied, and disposed with
    /// the pane.
    /// </summary>
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// Handle from Editors.Track, disposed with the pane.
    /// </summary>
    private IDisposable? _tracked;

    /// <summary>
    /// New is the blank compose form and Record is one existing broadcast; a null _drawer means the
    /// drawer is closed.
    /// </summary>
    private enum Mode { New, Record }

    /// <summary>
    /// Replaced as a whole on each load, never edited in place.
    /// </summary>
    private List<CommsBroadcastRowDto> _mine = new();
    /// <summary>
    /// Stays null until the first load is applied. While it is null, the compose body and footer
    /// render nothing, and All counts as true.
    /// </summary>
    private CommsAudienceDto? _audience;
    /// <summary>
    /// Set at the start so the grid shows a loading message; the success callback, the second
    /// callback and the catch in LoadAsync each clear it.
    /// </summary>
    private GridLoading? _loading = new("Loading your broadcasts", null);
    /// <summary>
    /// _failure holds the list-load error, _action the confirmation shown after a send or withdraw,
    /// and _problem the error shown inside the drawer.
    /// </summary>
    private string? _failure;
    private string? _action;
    private string? _problem;
    private Mode? _drawer;
    /// <summary>
    /// True while a create or withdraw request is in flight; it disables the drawer buttons, and
    /// both methods also return early while it is set.
    /// </summary>
    private bool _busy;

    /// <summary>
    /// The code compares it only with "all", "teams" and "group"; other option values come from
    /// CommsCentreRules.Scopes.
    /// </summary>
    private string _scope = "all";
    /// <summary>
    /// Team ids toggled as chips; they are sent only in the "teams" scope.
    /// </summary>
    private readonly HashSet<int> _teams = new();
    private int? _groupId;
    private string _title = "";
    private string _body = "";
    /// <summary>
    /// Date-only expiry; it becomes null when the field is cleared or does not parse, and CanGo
    /// needs it to be today or later.
    /// </summary>
    private DateTime? _until;
    private bool _confirm;

    /// <summary>
    /// Id of the broadcast open in the Record drawer, its fetched detail, and the message when that
    /// fetch fails or finds nothing.
    /// </summary>
    private int? _recordId;
    private CommsBroadcastDetailDto? _record;
    private string? _recordFailure;

    private string _me => Viewer.Name;

    /// <summary>
    /// Counts rows in the Showing state and formats them with the current culture; for example,
    /// 1234 becomes "1,234" under an English culture.
    /// </summary>
    private string ShowingCount => _mine.Count(m => m.State == BroadcastState.Showing).ToString("N0");

    /// <summary>
    /// Prefers the fetched detail and falls back to the list row with the same id, so the drawer
    /// can show the header and facts before the detail arrives; it is null when neither is
    /// available.
    /// </summary>
    private CommsBroadcastRowDto? RecordRow => _record?.Broadcast ?? _mine.FirstOrDefault(m => m.Id == _recordId);

    /// <summary>
    /// In Record mode this reads as the reference, then " · ", then the state word; it is empty
    /// when there is no row yet.
    /// </summary>
    private string DrawerKicker => _drawer == Mode.New
        ? "New broadcast"
        : RecordRow is { } row ? row.Reference + " · " + CommsCentreRules.StateWord(row.State) : "";

    private string DrawerTitle => _drawer == Mode.New ? "Broadcast to staff" : RecordRow?.Title ?? "Broadcast";

    /// <summary>
    /// Turns the first two items of each scope tuple from CommsCentreRules.Scopes into a segment
    /// option, in the same order.
    /// </summary>
    private static IReadOnlyList<DsSegment.Option> ScopeOptions(CommsAudienceDto audience) =>
        CommsCentreRules.Scopes(audience).Select(s => new DsSegment.Option(s.Item1, s.Item2, null, null, false)).ToList();

    /// <summary>
    /// The probe names "New broadcast" only while the compose drawer is open and something has been
    /// entered: a non-blank heading or message (whitespace alone does not count), a date, a team, a
    /// group, or the confirm switch turned on. Otherwise it returns null. The registration is tied
    /// to the window's Closed token, or to the default token when there is no WindowLifetime.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(() =>
        _drawer == Mode.New && (_title.Trim().Length > 0 || _body.Trim().Length > 0
            || _until is not null || _teams.Count > 0 || _groupId is not null || _confirm) ? "New broadcast" : null, Lifetime?.Closed ?? default);

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Releases both the freshness registration and the draft probe; either may be null if
    /// initialisation did not reach them.
    /// </summary>
    public void Dispose() { _freshnessSource?.Dispose(); _tracked?.Dispose(); }

    protected override async Task OnInitializedAsync()
    {
        // ??= keeps a repeated initialisation from registering a second time.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
        // OpenNew runs after the load so the compose body has _audience to render with, and so its
        // field reset is the last step.
        if (StartNew) OpenNew();
    }

    /// <summary>
    /// Called by the Freshness tracker, outside this component's own event flow; InvokeAsync runs
    /// the re-render on the component's dispatcher.
    /// </summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Clears any earlier list error first, so a successful retry removes the error box.
    /// </summary>
    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            // The first callback applies the result: it swaps in the rows and the audience, clears
            // the loading state, and tells the freshness source.
            await Kept.RunAsync("comms.broadcasts", () => Api.ListCommsBroadcastsAsync(), read =>
            {
                _mine = read.Mine;
                _audience = read.Audience;
                _loading = null;
                _freshnessSource?.Loaded();
            }, () =>
            {
                _loading = null;
                StateHasChanged();
            });
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); _loading = null; }
    }

    /// <summary>
    /// Null when the list loaded. Otherwise it builds an inline error whose "Try again" button
    /// calls LoadAsync again.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null
        ? null
        : (RenderFragment)(builder =>
        {
            builder.OpenComponent<DsStateInlineError>(0);
            builder.AddComponentParameter(1, "Title", "Your broadcasts did not load");
            builder.AddComponentParameter(2, "Message", _failure);
            builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(4, "button");
                content.AddAttribute(5, "type", "button");
                content.AddAttribute(6, "class", "pctl");
                content.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                content.AddContent(8, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        });

    // ── drawers ───────────────────────────────────────────────

    private void OpenNew()
    {
        _drawer = Mode.New;
        _scope = "all";
        _teams.Clear();
        _groupId = null;
        _title = _body = "";
        _until = null;
        _confirm = false;
        _problem = null;
        _action = null;
    }

    /// <summary>
    /// The drawer opens before the fetch, so it shows the list row (or a loading state) while the
    /// detail loads.
    /// </summary>
    private async Task OpenRecordAsync(CommsBroadcastRowDto row)
    {
        _drawer = Mode.Record;
        _problem = null;
        await LoadRecordAsync(row.Id);
    }

    /// <summary>
    /// The old detail is kept only when the same id is loaded again, as on "Try again", so a retry
    /// does not blank the drawer. Any other id drops the stale detail. A null reply counts as
    /// "gone", not as an error.
    /// </summary>
    private async Task LoadRecordAsync(int id)
    {
        if (_recordId != id) _record = null;
        _recordId = id;
        _recordFailure = null;
        try
        {
            _record = await Api.GetCommsBroadcastAsync(id);
            if (_record is null) _recordFailure = "That broadcast is not there any more.";
        }
        catch (Exception ex) { _recordFailure = ex.ToUserMessage(); }
    }

    /// <summary>
    /// Clears the record id and detail along with the mode, so RecordRow is null until another
    /// record is opened.
    /// </summary>
    private void Close()
    {
        _drawer = null;
        _recordId = null;
        _record = null;
        _problem = null;
    }

    /// <summary>
    /// Shows the record id badge only in Record mode; compose mode has no head content.
    /// </summary>
    private void DrawerHead(RenderTreeBuilder builder)
    {
        if (_drawer != Mode.Record) return;
        builder.OpenComponent<DsRecordId>(0);
        builder.AddComponentParameter(1, "Kind", "Broadcast");
        builder.AddComponentParameter(2, "Id", _recordId);
        builder.CloseComponent();
    }

    /// <summary>
    /// Two independent branches: compose needs a loaded audience, and Record needs only _recordId
    /// and whatever has been fetched.
    /// </summary>
    private void DrawerBody(RenderTreeBuilder builder)
    {
        if (_drawer == Mode.New && _audience is { } audience)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "cm-drw-body cm-form");

            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "cm-field");
            builder.AddMarkupContent(4, "<span class=\"cm-lab\">To</span>");
            builder.OpenElement(5, "span");
            builder.AddAttribute(6, "class", "cm-k");
            builder.AddContent(7, CommsCentreRules.LimitLine(audience));
            builder.CloseElement();
            // When the audience does not show scopes, no segment is drawn, and All stays true
            // whatever _scope holds.
            if (CommsCentreRules.ShowsScopes(audience))
            {
                builder.OpenComponent<DsSegment>(8);
                builder.AddComponentParameter(9, "Fill", true);
                builder.AddComponentParameter(10, "Options", ScopeOptions(audience));
                builder.AddComponentParameter(11, "Value", _scope);
                builder.AddComponentParameter(12, "ValueChanged", EventCallback.Factory.Create<string>(this, v => _scope = v));
                builder.AddComponentParameter(13, "AriaLabel", "Who it goes to");
                builder.CloseComponent();
            }
            // Team chips appear only in the "teams" scope; each chip toggles its id in _teams.
            if (CommsCentreRules.ShowsScopes(audience) && _scope == "teams")
            {
                builder.OpenElement(14, "div");
                builder.AddAttribute(15, "class", "ds-chips");
                builder.AddAttribute(16, "data-cols", "3");
                builder.AddAttribute(17, "role", "group");
                builder.AddAttribute(18, "aria-label", "Teams");
                foreach (var team in audience.Teams)
                {
                    // The id is copied into a local so each chip's click handler keeps its own
                    // team.
                    var teamId = team.TeamId;
                    var on = _teams.Contains(teamId);
                    builder.OpenElement(19, "button");
                    builder.AddAttribute(20, "type", "button");
                    builder.AddAttribute(21, "class", "ds-chip");
                    builder.AddAttribute(22, "aria-pressed", on ? "true" : "false");
                    // A null value leaves data-on off the element, so only selected chips carry
                    // it.
                    builder.AddAttribute(23, "data-on", on ? "1" : null);
                    builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleTeam(teamId)));
                    builder.AddContent(25, team.Name);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            // The "group" scope swaps the reach line for a group picker and that group's own reach
            // line.
            if (ByGroup)
            {
                builder.OpenElement(26, "select");
                builder.AddAttribute(27, "class", "cm-in");
                builder.AddAttribute(28, "aria-label", "Group");
                // An empty value matches the blank first option when no group is picked.
                builder.AddAttribute(29, "value", _groupId?.ToString(CultureInfo.InvariantCulture) ?? string.Empty);
                builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, PickGroup));
                builder.OpenElement(31, "option");
                builder.AddAttribute(32, "value");
                builder.AddContent(33, "Pick a fixed list");
                builder.CloseElement();
                foreach (var group in audience.Groups)
                {
                    builder.OpenElement(34, "option");
                    builder.AddAttribute(35, "value", group.GroupId);
                    builder.AddAttribute(36, "selected", group.GroupId == _groupId);
                    builder.AddContent(37, CommsCentreRules.GroupOption(group));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.OpenElement(38, "span");
                builder.AddAttribute(39, "class", "cm-k");
                // PickedGroup is null until a listed group is chosen, and that null is passed on
                // as is.
                builder.AddContent(40, CommsCentreRules.GroupReachLine(PickedGroup(audience)));
                builder.CloseElement();
            }
            else
            {
                builder.OpenElement(41, "span");
                builder.AddAttribute(42, "class", "cm-k");
                // The reach line takes the same All flag and team set that ReachOf uses.
                builder.AddContent(43, CommsCentreRules.ReachLine(audience, All, _teams));
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(44, "label");
            builder.AddAttribute(45, "class", "cm-field");
            builder.AddMarkupContent(46, "<span class=\"cm-lab\">Heading</span>");
            builder.OpenElement(47, "input");
            builder.AddAttribute(48, "class", "cm-in");
            builder.AddAttribute(49, "maxlength", 200);
            builder.AddAttribute(50, "value", BindConverter.FormatValue(_title));
            // Binds on every keystroke rather than on change, so the preview, the draft probe and
            // the enabled state of Send follow each key.
            builder.AddAttribute(51, "oninput", EventCallback.Factory.CreateBinder(this, value => _title = value, _title));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(52, "label");
            builder.AddAttribute(53, "class", "cm-field");
            builder.AddMarkupContent(54, "<span class=\"cm-lab\">Message</span>");
            builder.OpenElement(55, "textarea");
            builder.AddAttribute(56, "class", "cm-in cm-area");
            builder.AddAttribute(57, "rows", "5");
            builder.AddAttribute(58, "maxlength", 4000);
            builder.AddAttribute(59, "value", BindConverter.FormatValue(_body));
            builder.AddAttribute(60, "oninput", EventCallback.Factory.CreateBinder(this, value => _body = value, _body));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            // Receives the raw message text on each render.
            builder.OpenComponent<DsGrammar>(61);
            builder.AddComponentParameter(62, "Value", _body);
            builder.AddComponentParameter(63, "Label", "Message");
            builder.CloseComponent();

            builder.OpenElement(64, "div");
            builder.AddAttribute(65, "class", "cm-two");
            builder.OpenElement(66, "div");
            builder.AddAttribute(67, "class", "cm-field");
            builder.AddMarkupContent(68, "<span class=\"cm-lab\">Show from</span>");
            builder.OpenElement(69, "span");
            builder.AddAttribute(70, "class", "cm-in cm-fixed");
            builder.AddContent(71, "Today, ");
            // The start is always today; the request carries no start date, only UntilDate.
            builder.AddContent(72, CommsCentreRules.Day(Raldalio.Core.Time.NzClock.Today));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(73, "label");
            builder.AddAttribute(74, "class", "cm-field");
            builder.AddMarkupContent(75, "<span class=\"cm-lab\">Show until</span>");
            builder.OpenComponent<DsDateField<string>>(76);
            builder.AddComponentParameter(77, "Class", "cm-in");
            // Min and Value use the same yyyy-MM-dd format that SetUntil parses back.
            builder.AddComponentParameter(78, "Min", Raldalio.Core.Time.NzClock.Today.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddComponentParameter(79, "Value", _until?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture));
            builder.AddComponentParameter(80, "OnChange", EventCallback.Factory.Create<ChangeEventArgs>(this, SetUntil));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(81, "div");
            builder.AddAttribute(82, "class", "cm-switchrow");
            builder.OpenElement(83, "span");
            builder.AddAttribute(84, "class", "cm-switch-t");
            // This id is the one DsSwitch refers to through LabelledBy, so the label names the
            // switch.
            builder.AddMarkupContent(85, "<span class=\"cm-switch-l\" id=\"cm-confirm-l\">Ask people to confirm they have read it</span>");
            builder.OpenElement(86, "span");
            builder.AddAttribute(87, "class", "cm-k");
            builder.AddContent(88, CommsCentreRules.ConfirmLine(_confirm));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenComponent<DsSwitch>(89);
            builder.AddComponentParameter(90, "On", _confirm);
            builder.AddComponentParameter(91, "OnChanged", EventCallback.Factory.Create<bool>(this, v => _confirm = v));
            builder.AddComponentParameter(92, "LabelledBy", "cm-confirm-l");
            builder.CloseComponent();
            builder.CloseElement();

            // Live preview card: the trimmed heading and message, or the placeholders "Heading"
            // and "Message" while they are blank, the viewer's name, and a read button when
            // confirmation is asked.
            builder.OpenElement(93, "div");
            builder.AddAttribute(94, "class", "cm-field");
            builder.AddMarkupContent(95, "<span class=\"cm-lab\">On their dashboard</span>");
            builder.OpenElement(96, "div");
            builder.AddAttribute(97, "class", "cm-bcard");
            builder.OpenElement(98, "span");
            builder.AddAttribute(99, "class", "cm-bcard-t");
            builder.OpenElement(100, "span");
            builder.AddAttribute(101, "class", "cm-bcard-h");
            builder.AddContent(102, string.IsNullOrWhiteSpace(_title) ? "Heading" : _title.Trim());
            builder.CloseElement();
            builder.OpenElement(103, "span");
            builder.AddAttribute(104, "class", "cm-bcard-b");
            builder.AddContent(105, string.IsNullOrWhiteSpace(_body) ? "Message" : _body.Trim());
            builder.CloseElement();
            builder.OpenElement(106, "span");
            builder.AddAttribute(107, "class", "cm-k");
            builder.AddContent(108, _me);
            builder.AddMarkupContent(109, " · today");
            builder.CloseElement();
            builder.CloseElement();
            if (_confirm)
                builder.AddMarkupContent(110, "<span class=\"cm-bcard-ok\" aria-hidden=\"true\">I have read this</span>");
            builder.CloseElement();
            builder.CloseElement();

            // Send failures from SendAsync appear here, inside the still-open form.
            if (_problem is { } problem)
            {
                builder.OpenElement(111, "div");
                builder.AddAttribute(112, "class", "derr");
                builder.AddAttribute(113, "role", "alert");
                builder.AddContent(114, problem);
                builder.CloseElement();
            }
            builder.CloseElement();
            return;
        }

        // Record branch: a failure takes precedence over the loading state, and the loading state
        // over the content.
        if (_drawer != Mode.Record) return;

        var row = RecordRow;
        builder.OpenElement(115, "div");
        builder.AddAttribute(116, "class", "cm-drw-body cm-form");
        if (_recordFailure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(117);
            builder.AddComponentParameter(118, "Title", "The broadcast did not load");
            builder.AddComponentParameter(119, "Message", failure);
            builder.AddComponentParameter(120, "ChildContent", (RenderFragment)(content =>
            {
                content.OpenElement(121, "button");
                content.AddAttribute(122, "type", "button");
                content.AddAttribute(123, "class", "pctl");
                // _recordId is set by LoadRecordAsync before any failure can be recorded, so the
                // retry has an id to use.
                content.AddAttribute(124, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => LoadRecordAsync(_recordId!.Value)));
                content.AddContent(125, "Try again");
                content.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (row is null)
        {
            builder.OpenComponent<DsStateLoading>(126);
            builder.AddComponentParameter(127, "Label", "Loading the broadcast");
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(128, "dl");
            builder.AddAttribute(129, "class", "cm-facts");
            builder.AddMarkupContent(130, "<dt>To</dt>");
            builder.OpenElement(131, "dd");
            builder.AddContent(132, CommsCentreRules.ToLine(row));
            builder.CloseElement();
            builder.AddMarkupContent(133, "<dt>Shows</dt>");
            builder.OpenElement(134, "dd");
            builder.AddContent(135, CommsCentreRules.Shows(row.FromDate, row.UntilDate));
            builder.CloseElement();
            builder.AddMarkupContent(136, "<dt>Confirmed read</dt>");
            builder.OpenElement(137, "dd");
            builder.AddContent(138, CommsCentreRules.ConfirmedWord(row));
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(139, "div");
            builder.AddAttribute(140, "class", "cm-bodytext");
            builder.AddContent(141, row.Body);
            builder.CloseElement();

            // Reader lists exist only for broadcasts that asked for confirmation, and they need
            // the fetched detail. With only the list row, a loading state stands in for them.
            if (row.ConfirmRead)
            {
                if (_record is { } record)
                {
                    builder.OpenComponent<CommsReaderList>(142);
                    builder.AddComponentParameter(143, "Title", "Not confirmed yet");
                    builder.AddComponentParameter(144, "Readers", record.NotConfirmed);
                    builder.AddComponentParameter(145, "Empty", "Everyone has confirmed.");
                    builder.CloseComponent();
                    builder.OpenComponent<CommsReaderList>(146);
                    builder.AddComponentParameter(147, "Title", "Confirmed");
                    builder.AddComponentParameter(148, "Readers", record.Confirmed);
                    builder.AddComponentParameter(149, "Empty", "Nobody has confirmed yet.");
                    builder.CloseComponent();
                }
                else
                {
                    builder.OpenComponent<DsStateLoading>(150);
                    builder.AddComponentParameter(151, "Label", "Loading who has confirmed");
                    builder.CloseComponent();
                }
            }

            // Withdraw failures appear here, below the record content.
            if (_problem is { } problem)
            {
                builder.OpenElement(152, "div");
                builder.AddAttribute(153, "class", "derr");
                builder.AddAttribute(154, "role", "alert");
                builder.AddContent(155, problem);
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Compose mode gets Cancel and Send; Record mode gets Withdraw only for a broadcast still
    /// showing; any other state has no footer.
    /// </summary>
    private void DrawerFoot(RenderTreeBuilder builder)
    {
        if (_drawer == Mode.New && _audience is { } audience)
        {
            builder.OpenElement(0, "div");
            builder.AddAttribute(1, "class", "dfoot");
            builder.OpenElement(2, "div");
            builder.AddAttribute(3, "class", "dfoot-row");
            builder.OpenElement(4, "button");
            builder.AddAttribute(5, "type", "button");
            builder.AddAttribute(6, "class", "dcancel");
            builder.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddContent(8, "Cancel");
            builder.CloseElement();
            builder.OpenElement(9, "button");
            builder.AddAttribute(10, "type", "button");
            builder.AddAttribute(11, "class", "dsave");
            // Send stays disabled until CanGo passes, and while a request is in flight.
            builder.AddAttribute(12, "disabled", !CanGo(audience) || _busy);
            builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
            // The button label is derived from the same reach number that CanGo checks.
            builder.AddContent(14, CommsCentreRules.GoLabel(ReachOf(audience)));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            return;
        }

        // The pattern matches only rows whose state is Showing; captured, the row supplies the id
        // to withdraw.
        if (_drawer == Mode.Record && RecordRow is { State: BroadcastState.Showing } showing)
        {
            builder.OpenElement(15, "div");
            builder.AddAttribute(16, "class", "dfoot");
            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "dfoot-row");
            builder.OpenElement(19, "button");
            builder.AddAttribute(20, "type", "button");
            builder.AddAttribute(21, "class", "dsave");
            builder.AddAttribute(22, "data-danger", "1");
            builder.AddAttribute(23, "disabled", _busy);
            builder.AddAttribute(24, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => WithdrawAsync(showing.Id)));
            builder.AddContent(25, "Withdraw now");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
    }


    // ── send ──────────────────────────────────────────────────

    private bool All => _audience is null || !CommsCentreRules.ShowsScopes(_audience) || _scope == "all";

    /// <summary>
    /// Group mode needs a loaded audience that shows scopes and the "group" scope. All, above, is
    /// true when there is no audience, when scopes are hidden, or when the scope is "all"; in the
    /// "teams" scope both are false.
    /// </summary>
    private bool ByGroup => _audience is not null && CommsCentreRules.ShowsScopes(_audience) && _scope == "group";

    /// <summary>
    /// Null when no group is picked or the id is not in the audience's list.
    /// </summary>
    private CommsAudienceGroupDto? PickedGroup(CommsAudienceDto audience) =>
        audience.Groups.FirstOrDefault(g => g.GroupId == _groupId);

    /// <summary>
    /// In group mode this is the picked group's count, or 0 before a pick, which keeps Send
    /// disabled; otherwise CommsCentreRules.Reach works it out from All and the chosen teams.
    /// </summary>
    private int ReachOf(CommsAudienceDto audience) =>
        ByGroup ? PickedGroup(audience)?.Count ?? 0 : CommsCentreRules.Reach(audience, All, _teams);

    /// <summary>
    /// The blank "Pick a fixed list" option gives an empty value, fails the parse and clears the
    /// selection.
    /// </summary>
    private void PickGroup(ChangeEventArgs e)
        => _groupId = int.TryParse(e.Value?.ToString(), NumberStyles.Integer,
            CultureInfo.InvariantCulture, out var g) ? g : null;

    /// <summary>
    /// Remove returns false when the id is absent, and then the id is added. For example, {3}
    /// becomes {} when 3 is toggled, and {5} when 5 is then toggled.
    /// </summary>
    private void ToggleTeam(int id)
    {
        if (!_teams.Remove(id)) _teams.Add(id);
    }

    /// <summary>
    /// An empty or malformed value sets null rather than keeping the previous date.
    /// </summary>
    private void SetUntil(ChangeEventArgs e)
        => _until = DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd",
            CultureInfo.InvariantCulture, DateTimeStyles.None, out var d) ? d : null;

    /// <summary>
    /// Every condition must hold: someone to reach, a non-blank heading and message, and an until
    /// date no earlier than today. For example, a date of yesterday, or a group scope with no group
    /// picked, makes it false.
    /// </summary>
    private bool CanGo(CommsAudienceDto audience) =>
        ReachOf(audience) > 0 && _title.Trim().Length > 0 && _body.Trim().Length > 0 && _until is DateTime d && d.Date >= Raldalio.Core.Time.NzClock.Today;

    private async Task SendAsync()
    {
        // The guards are checked again here because the button's disabled state comes from the
        // last render.
        var audience = _audience;
        if (audience is null || !CanGo(audience) || _busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // Exactly one targeting mode is filled. In group mode only GroupId is set; when All
            // holds, All is true and TeamIds is empty; in the teams scope with {2,7}, All is
            // false, GroupId is null and TeamIds is [2,7].
            var result = await Api.CreateCommsBroadcastAsync(new NewBroadcastRequest
            {
                All            = !ByGroup && All,
                GroupId        = ByGroup ? _groupId : null,
                TeamIds        = ByGroup || All ? new List<int>() : _teams.ToList(),
                Title          = _title.Trim(),
                Body           = _body.Trim(),
                UntilDate      = _until!.Value.Date,
                ConfirmRead    = _confirm,
            });
            // A refused send keeps the drawer open with the server's problem text; finally still
            // clears _busy.
            if (!result.Ok) { _problem = result.Problem; return; }

            // The confirmation quotes the chosen date; the drawer closes before the reload so the
            // list shows the new row, and OnChanged then lets the dashboard recount.
            _action = "Broadcast sent. It shows on their dashboards until " + CommsCentreRules.Day(_until!.Value) + ".";
            _drawer = null;
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task WithdrawAsync(int id)
    {
        // Shares the _busy guard with SendAsync, so a withdraw cannot start while any request is
        // in flight.
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            var result = await Api.WithdrawCommsBroadcastAsync(id);
            if (!result.Ok) { _problem = result.Problem; return; }
            _action = "Withdrawn. It has left every dashboard.";
            // Close runs before the reload, so the drawer is gone when the refreshed list renders.
            Close();
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    // ── the lookup ────────────────────────────────────────────

    private IReadOnlyList<GridColumn<CommsBroadcastRowDto>>? _cols;
    /// <summary>
    /// Built once on first use and cached in _cols. The "showing" column displays a date range but
    /// sorts by CreatedAt. The "read" column sorts by the confirmed share, for example 3 of 12
    /// reached gives 0.25, and gives -1 to broadcasts that did not ask or reached nobody, so they
    /// sort apart from every real share.
    /// </summary>
    private IReadOnlyList<GridColumn<CommsBroadcastRowDto>> _columns => _cols ??=
    [
        new() { Key = "title", Label = "Broadcast", Width = "minmax(220px,1.6fr)", Noun = "broadcast",
            Value = r => r.Title, Sub = r => r.Reference },
        new() { Key = "to", FilterSection = "Who", Label = "To", Width = "minmax(160px,1fr)",
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "who it went to", Value = r => r.To },
        new() { Key = "showing", Label = "Shows", Width = "minmax(190px,0.9fr)", Tone = "muted",
            Noun = "when it shows", SortLabels = ("oldest first", "newest first"),
            Value = r => CommsCentreRules.Shows(r.FromDate, r.UntilDate), SortValue = r => r.CreatedAt },
        new() { Key = "read", Label = "Confirmed read", Width = "140px", Noun = "confirmed read",
            Value = r => CommsCentreRules.ConfirmedWord(r), Sub = r => CommsCentreRules.ConfirmedShare(r),
            SortValue = r => r.ConfirmRead && r.Reached > 0 ? (double)r.Confirmed / r.Reached : -1 },
        new() { Key = "state", FilterSection = "Status", Label = "State", Width = "120px",
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "state",
            Value = r => CommsCentreRules.StateWord(r.State),
            Render = r => builder =>
            {
                // The state cell renders a toned status dot labelled with the state word, followed
                // by a non-breaking space.
                builder.OpenComponent<DsStatusDot>(0);
                builder.AddComponentParameter(1, "Tone", CommsCentreRules.StateTone(r.State));
                builder.AddComponentParameter(2, "Label", CommsCentreRules.StateWord(r.State));
                builder.CloseComponent();
                builder.AddContent(3, "\u00A0");
            } },
        GridColumn<CommsBroadcastRowDto>.RecordId(r => r.Id),
    ];

    /// <summary>
    /// Sorts on the "showing" column descending, which through its CreatedAt sort value puts the
    /// newest broadcasts first.
    /// </summary>
    private static readonly GridSort _initialSort = new("showing", Descending: true);
}
