/*
 * Shows payroll's list of invited new staff and drives the invite, re-send, revoke and message
 * dialogs around it. LoadAsync fetches the rows through a KeptLoad and feeds them to a data grid,
 * which is split into tabs by the rows' Ready and CreatedAt flags. Clicking a row either swaps the
 * pane for the NewStaffReview screen or opens a NewStaffSendReview dialog; the dialog state lives
 * in one Dialog record in _dialog that SendAsync, ReviewAgainAsync, RevokeAsync and OpenCopyAsync
 * read and replace. Successful sends and revokes reload the list, and a freshness registration
 * lets an outside refresh reload it too.
 */
using System.Linq;
using System.Net;
using Raldalio.Application.DTOs.Forms;
using Raldalio.Client;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Payroll;

public class PayrollNewStaffPane : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private IFileOpener Files { get; set; } = null!;
    [Inject] private IServiceProvider Provider { get; set; } = null!;
    [Inject] private SaveStatusState SaveStatus { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    /// <summary>
    /// Cascaded from an ancestor; when no tracker is cascaded, nothing is registered and only user
    /// actions reload the list.
    /// </summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    /// <summary>
    /// When absent, Editors.Track gets a default token instead of the window's Closed token.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Starts non-null so the very first render already shows the grid in its loading state.
    /// </summary>
    private GridLoading? _loading = new("Reading new staff");
    private KeptLoad? _kept;
    private FreshnessSource? _freshnessSource;
    private string? _failure;
    private bool _hidden;

    /// <summary>
    /// Created on first use from the service provider and then reused for every load.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private List<NewStaffRowDto> _rows = [];

    private bool _inviting;
    /// <summary>
    /// While set, BuildRenderTree renders the review screen for this invitation id in place of the
    /// tabs and grid.
    /// </summary>
    private int? _reviewing;
    /// <summary>
    /// One record serves the first send, a send again and the message history; replacing it with a
    /// `with` copy keeps the rest of the dialog while changing the failure text.
    /// </summary>
    private Dialog? _dialog;
    /// <summary>
    /// Editor tracking handle taken in OnInitialized and released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    private const string Review = "review", Waiting = "waiting", Created = "created", All = "all";
    private string _view = Review;

    private static readonly GridSort _initialSort = new("starts", false);

    /// <summary>
    /// Request is set only for a first-time invite from the drawer, and Row only for an existing
    /// invitation; SendAsync picks the API call by which of the two is present.
    /// </summary>
    private sealed record Dialog(
        string Title, string To, InvitePreviewDto? Preview, List<SentMessageDto>? Sent,
        NewStaffRowDto? Row, InviteRequest? Request, string? Failure = null)
    {
        public EmploymentRecordDto? Employment { get; init; }
    }

    private IReadOnlyList<DsSegmentScope.Segment> ViewTabs =>
        Views.Select(v => new DsSegmentScope.Segment(v.Key, v.Label, v.Count)).ToList();

    /// <summary>
    /// Tab counts use the same tests as Shown. Review checks only Ready, so a row that is ready and
    /// already created counts under both Ready to review and Created.
    /// </summary>
    private IEnumerable<(string Key, string Label, int Count)> Views =>
    [
        (Review,  "Ready to review",     _rows.Count(r => r.Ready)),
        (Waiting, "Waiting on them",     _rows.Count(r => !r.Ready && r.CreatedAt is null)),
        (Created, "Created",             _rows.Count(r => r.CreatedAt is not null)),
        (All,     "All",                 _rows.Count),
    ];

    /// <summary>
    /// The All view returns the list itself rather than a filtered copy.
    /// </summary>
    private IReadOnlyList<NewStaffRowDto> Shown => _view switch
    {
        Review  => _rows.Where(r => r.Ready).ToList(),
        Waiting => _rows.Where(r => !r.Ready && r.CreatedAt is null).ToList(),
        Created => _rows.Where(r => r.CreatedAt is not null).ToList(),
        _       => _rows,
    };

    private string EmptyTitle => _view switch
    {
        Review  => "Nothing to review",
        Waiting => "Nobody is holding anything up",
        Created => "Nothing created yet",
        _       => "Nobody invited yet",
    };

    private string EmptyNote => _view switch
    {
        Review  => "A form appears here as soon as a new staff member sends it back.",
        Waiting => "Every link that has been sent has come back.",
        Created => "A record you create moves here.",
        _       => "Invite a new staff member sends them the payroll form.",
    };

    /// <summary>
    /// Name's sub line drops nulls and empty strings before joining, so a non-test row with only a
    /// team shows just the team. Undated start dates sort as DateTime.MaxValue and rows never moved
    /// as DateTime.MinValue, which places them at the ends of each sort. Outstanding shows the
    /// creation stamp once a record exists, otherwise the server's text, and falls back to Ready to
    /// review when that text is empty.
    /// </summary>
    private readonly IReadOnlyList<GridColumn<NewStaffRowDto>> _columns =
    [
        new() { Key = "name", FilterSection = "Who", Label = "New staff member", Width = "minmax(190px,1fr)", Filter = true, Noun = "new staff member",
            Value = r => r.Name,
            Sub = r => string.Join(" · ", new[] { r.IsTest ? "Test" : null, r.Position, r.Team }
                .Where(x => !string.IsNullOrEmpty(x))) },

        new() { Key = "starts", Label = "Starts", Width = "130px", Mono = true, Noun = "start date",
            Value = r => Day(r.StartsOn),
            SortValue = r => r.StartsOn ?? DateTime.MaxValue,
            SortLabels = ("soonest first", "latest first") },

        new() { Key = "state", FilterSection = "What", Label = "Their form", Width = "150px", Filter = true, Groupable = true,
            Noun = "where their form is",
            Value = r => r.State,
            Render = r => builder =>
            {
                // Sequence numbers are local to this fragment, so each cell restarts at 0 without
                // clashing with the outer render tree.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "ns-state");
                builder.AddAttribute(2, "data-tone", Tone(r.State));
                builder.AddContent(3, r.State);
                builder.CloseElement();
                builder.AddContent(4, " ");
            } },

        new() { Key = "documents", FilterSection = "What", Label = "Offer and agreement", Width = "160px", Filter = true, Groupable = true,
            Noun = "where the job offer and agreement are",
            Value = r => r.Documents ?? "Not sent",
            Render = r => builder =>
            {
                // A null Documents value shows as Not sent, and DocumentsTone maps null to muted.
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "ns-state");
                builder.AddAttribute(2, "data-tone", DocumentsTone(r.Documents));
                builder.AddContent(3, r.Documents ?? "Not sent");
                builder.CloseElement();
                builder.AddContent(4, " ");
            } },

        new() { Key = "moved", Label = "Last moved", Width = "170px", Mono = true, Tone = "muted", Noun = "when it last moved",
            Value = r => Raldalio.Core.Time.NzStamp.ToStamp(r.LastMovedAt, "d MMM yy"),
            Sub = r => r.LastMovedBy,
            SortValue = r => r.LastMovedAt ?? DateTime.MinValue,
            SortLabels = ("oldest first", "newest first") },

        new() { Key = "outstanding", Label = "Outstanding", Width = "minmax(220px,1.2fr)", Sortable = false, Noun = "what is outstanding",
            Value = r => r.CreatedAt is { } c
                ? $"Staff record created {Raldalio.Core.Time.NzStamp.ToStamp(c, "d MMM yy")}" + (r.CreatedBy is { } b ? $" · {b}" : "")
                : r.Outstanding.Length > 0 ? r.Outstanding : "Ready to review" },

        GridColumn<NewStaffRowDto>.RecordId(r => r.InvitationId)
    ];

    /// <summary>
    /// Null when there is no failure, so the grid is handed no error content at all.
    /// </summary>
    private RenderFragment? FailureContent => _failure is null ? null : builder =>
    {
        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "New staff did not load");
        builder.AddComponentParameter(2, "Message", _failure);
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(0, "button");
            content.AddAttribute(1, "class", "pctl");
            content.AddAttribute(2, "type", "button");
            // Try again reruns the same load, which clears _failure before fetching.
            content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            content.AddContent(4, "Try again");
            content.CloseElement();
        }));
        builder.CloseComponent();
    };

    /// <summary>
    /// Three mutually exclusive bodies: the hidden notice when the list answered 404, the review
    /// screen while an invitation is picked, otherwise the tabs and grid. The drawer and dialog are
    /// added after the body so they can sit over any of them.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "ns");
        if (_hidden)
        {
            builder.OpenComponent<DsStateInlineError>(2);
            builder.AddComponentParameter(3, "Title", "New staff is payroll's list");
            builder.AddComponentParameter(4, "Message", "It shows to people who can send forms outside the organisation.");
            builder.CloseComponent();
        }
        else if (_reviewing is int invitationId)
        {
            builder.OpenComponent<NewStaffReview>(5);
            builder.AddComponentParameter(6, "InvitationId", invitationId);
            // Handlers made through EventCallback.Factory re-render this component after running,
            // so clearing _reviewing is enough to bring the grid back.
            builder.AddComponentParameter(7, "OnBack", EventCallback.Factory.Create(this, () => { _reviewing = null; }));
            // The review screen reports changes back here, and the list is re-fetched so tab
            // counts and states follow.
            builder.AddComponentParameter(8, "OnChanged", EventCallback.Factory.Create(this, LoadAsync));
            builder.AddComponentParameter(9, "OnMessages", EventCallback.Factory.Create<NewStaffRowDto>(this, OpenMessages));
            builder.AddComponentParameter(10, "OnSendAgain", EventCallback.Factory.Create<NewStaffRowDto>(this, ReviewAgainAsync));
            builder.CloseComponent();
        }
        else
        {
            builder.OpenElement(11, "div");
            builder.AddAttribute(12, "class", "ns-card");

            builder.OpenComponent<DsKindStrip>(13);
            builder.AddComponentParameter(14, "Bare", true);
            builder.AddComponentParameter(15, "Class", "ns-views");
            builder.AddComponentParameter(16, "AriaLabel", "New staff");
            builder.AddComponentParameter(17, "Segments", ViewTabs);
            builder.AddComponentParameter(18, "Value", _view);
            builder.AddComponentParameter(19, "ValueChanged", EventCallback.Factory.Create<string>(this, k => { _view = k; }));
            builder.AddComponentParameter(20, "ChildContent", (RenderFragment)(strip =>
            {
                strip.OpenElement(0, "button");
                strip.AddAttribute(1, "type", "button");
                strip.AddAttribute(2, "class", "fm-btn ns-invite");
                strip.AddAttribute(3, "title", "Sends a one-time link to a new staff member's phone. You see the messages before they go.");
                strip.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _inviting = true; }));
                strip.AddContent(5, "Invite a new staff member");
                strip.CloseElement();
            }));
            builder.CloseComponent();

            builder.OpenElement(21, "div");
            builder.AddAttribute(22, "class", "ns-grid");
            builder.OpenComponent<DsDataGrid<NewStaffRowDto>>(23);
            builder.AddComponentParameter(24, "StateKey", "payroll.newstaff");
            // Passes the kept load's own flag so the grid can mark a background refresh separately
            // from the first load.
            builder.AddComponentParameter(25, "Updating", Kept.Updating);
            builder.AddComponentParameter(26, "Columns", _columns);
            builder.AddComponentParameter(27, "Rows", Shown);
            // Rows are keyed by invitation id so the grid keeps row identity across reloads.
            builder.AddComponentParameter(28, "RowKey", (Func<NewStaffRowDto, object>)(r => r.InvitationId));
            builder.AddComponentParameter(29, "OnRowClick", EventCallback.Factory.Create<NewStaffRowDto>(this, OpenRow));
            builder.AddComponentParameter(30, "SearchPlaceholder", "Search a new staff member, a position or a team");
            builder.AddComponentParameter(31, "InitialSort", _initialSort);
            builder.AddComponentParameter(32, "Loading", _loading);
            builder.AddComponentParameter(33, "Failure", FailureContent);
            builder.AddComponentParameter(34, "CountNoun", new GridCountNoun("new staff member", "new staff members"));
            builder.AddComponentParameter(35, "Note", "Everybody who has been given a start date and has not yet got a staff record. The one-time link opens a form on their own phone, and payroll reads back what they typed rather than transcribing it. A link expires after the days the form sets, and works once.");
            builder.AddComponentParameter(36, "EmptyTitle", EmptyTitle);
            builder.AddComponentParameter(37, "EmptyNote", EmptyNote);
            builder.CloseComponent();
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();

        // Closing the drawer and moving to review both clear _inviting, the latter in ShowReview.
        if (_inviting)
        {
            builder.OpenComponent<NewStaffInviteDrawer>(38);
            builder.AddComponentParameter(39, "OnClose", EventCallback.Factory.Create(this, () => { _inviting = false; }));
            builder.AddComponentParameter(40, "OnReview",
                EventCallback.Factory.Create<(InviteRequest Request, InvitePreviewDto Preview)>(this, ShowReview));
            builder.CloseComponent();
        }

        if (_dialog is { } d)
        {
            builder.OpenComponent<NewStaffSendReview>(41);
            builder.AddComponentParameter(42, "Title", d.Title);
            builder.AddComponentParameter(43, "To", d.To);
            builder.AddComponentParameter(44, "Preview", d.Preview);
            builder.AddComponentParameter(45, "Sent", d.Sent);
            // The buttons depend on the row, so a first-time invite, which has no row, offers
            // neither send again nor revoke.
            builder.AddComponentParameter(46, "CanSendAgain", d.Row?.CanSendAgain ?? false);
            builder.AddComponentParameter(47, "CanRevoke", d.Row?.CanRevoke ?? false);
            builder.AddComponentParameter(48, "Failure", d.Failure);
            builder.AddComponentParameter(49, "OnClose", EventCallback.Factory.Create(this, () => { _dialog = null; }));
            builder.AddComponentParameter(50, "OnSend", EventCallback.Factory.Create(this, SendAsync));
            // Row is dereferenced only when the button is pressed, which CanSendAgain allows only
            // when a row exists.
            builder.AddComponentParameter(51, "OnSendAgain", EventCallback.Factory.Create(this, () => ReviewAgainAsync(d.Row!)));
            builder.AddComponentParameter(52, "OnRevoke", EventCallback.Factory.Create(this, () => RevokeAsync(d.Row!)));
            builder.AddComponentParameter(53, "Employment", d.Employment);
            builder.AddComponentParameter(54, "OnOpenCopy", EventCallback.Factory.Create(this, () => OpenCopyAsync(d)));
            builder.CloseComponent();
        }
    }

    protected override async Task OnInitializedAsync()
    {
        // Registered before the load.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // This is called by the freshness tracker rather than through an EventCallback, so Blazor
        // does not re-render on its own; InvokeAsync also moves the render onto the component's
        // dispatcher.
        await InvokeAsync(StateHasChanged);
    }

    /// <summary>
    /// Drops the freshness registration and the editor tracking so neither outlives the component.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>
    /// Runs before OnInitializedAsync. The callback names an open editor only while a first-time
    /// invite waits to be sent; message, send-again and revoke dialogs have no Request and report
    /// null.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => _dialog is { Request: not null } ? "Invite a new staff member" : null,
        Lifetime?.Closed ?? default);

    private async Task LoadAsync()
    {
        // _loading is recreated only if it was cleared, so a retry or reload shows the loading
        // state again.
        _failure = null;
        _loading ??= new("Reading new staff");
        try
        {
            // Rows are applied and the freshness source marked loaded in the same callback; the
            // other callback clears loading and re-renders whenever the kept load invokes it.
            await Kept.RunAsync("payroll.new-staff", () => Api.GetNewStaffAsync(),
                rows => { _rows = rows; _freshnessSource?.Loaded(); }, () => { _loading = null; StateHasChanged(); });
        }
        catch (ApiException ex) when (ex.StatusCode == HttpStatusCode.NotFound) { _hidden = true; }
        catch (Exception ex) { _failure = ex is ApiException api ? api.Message : "The server did not answer. Check the connection and try again."; }
        finally { _loading = null; }
    }

    // ---- review ----

    private void ShowReview((InviteRequest Request, InvitePreviewDto Preview) r)
    {
        // The drawer closes as the dialog opens, so only the send review is shown.
        _inviting = false;
        _dialog = new("Send the payroll form", r.Preview.To, r.Preview, null, null, r.Request);
    }

    private async Task SendAsync()
    {
        // Captures the dialog once, so every later `with` copy is built from the state the user
        // pressed Send on.
        if (_dialog is not { } d) return;
        using var status = SaveStatus.Begin("Send the payroll form");
        try
        {
            // A first-time invite sends the request built in the drawer; otherwise the row's
            // invitation is sent again by id.
            var result = d.Request is not null
                ? await Api.SendInviteAsync(d.Request)
                : await Api.SendInviteAgainAsync(d.Row!.InvitationId);

            // Only a failure with no row created keeps the dialog open with the error; a failure
            // that still produced a row is treated as sent below.
            if (!result.Ok && result.Row is null)
            {
                // With no problems listed, the message is used, and with neither the text is
                // Nothing was sent; problems "a" and "b" join to "a b".
                var problem = string.Join(" ", result.Problems.DefaultIfEmpty(result.Message ?? "Nothing was sent."));
                _dialog = d with { Failure = problem };
                await status.FailedAsync(problem);
                return;
            }

            await status.SucceededAsync();
            // A partial result keeps the dialog open listing its problems even though the save
            // status reports success.
            _dialog = result.Ok ? null : d with { Failure = string.Join(" ", result.Problems) };
            // Switches to the tab where a freshly sent invitation lands before reloading.
            _view = Waiting;
            await LoadAsync();
        }
        catch (Exception ex)
        {
            var problem = ex is ApiException api ? api.Message : "The server did not answer. Nothing was sent.";
            _dialog = d with { Failure = problem };
            await status.FailedAsync(problem);
        }
    }

    private Task OpenRow(NewStaffRowDto row)
    {
        // A response or a created record opens the review screen. A waiting one takes the
        // messages that were sent to get them there.
        if (row.State is "Submitted" || row.CreatedAt is not null)
            _reviewing = row.InvitationId;
        else
            return OpenMessages(row);
        return Task.CompletedTask;
    }

    private async Task OpenMessages(NewStaffRowDto row)
    {
        try
        {
            // The message request is started before the employment record is awaited, so the two
            // calls overlap.
            var messages = Api.GetInviteMessagesAsync(row.InvitationId);
            // A row whose documents have gone out can have them followed, so the message
            // dialog can say where the offer and the agreement are.
            var employment = row.Documents is null ? null : await Api.GetEmploymentRecordAsync(row.InvitationId);
            // A failure here goes to _failure, which shows through the grid's inline error rather
            // than in a dialog.
            _dialog = new Dialog($"Messages sent to {row.Name}", Contacts(row), null, await messages, row, null) { Employment = employment };
        }
        catch (Exception ex) { _failure = ex is ApiException api ? api.Message : "The messages did not load."; }
    }

    private async Task ReviewAgainAsync(NewStaffRowDto row)
    {
        try
        {
            // A successful preview replaces any open dialog; on failure the open dialog is kept,
            // or a contacts-only one is built, carrying the error.
            var p = await Api.PreviewInviteAgainAsync(row.InvitationId);
            _dialog = new Dialog($"Send the payroll form again to {row.Name}", p.To, p, null, row, null);
        }
        catch (Exception ex) { _dialog = (_dialog ?? new Dialog($"Send the payroll form again to {row.Name}", Contacts(row), null, null, row, null)) with { Failure = ex is ApiException api ? api.Message : "The messages could not be shown." }; }
    }

    private async Task RevokeAsync(NewStaffRowDto row)
    {
        try
        {
            var result = await Api.RevokeInviteAsync(row.InvitationId);
            // Reached from the dialog's revoke button, which is rendered only while _dialog is
            // set; a refused revoke keeps the dialog and shows the server's message.
            if (!result.Ok) { _dialog = _dialog! with { Failure = result.Message }; return; }
            _dialog = null;
            await LoadAsync();
        }
        catch (Exception ex) { _dialog = _dialog! with { Failure = ex is ApiException api ? api.Message : "The link was not cancelled." }; }
    }

    /// <summary>
    /// Asks for the copy of what was submitted and opens it locally rather than binding a URL
    /// into an anchor, so the download can be authorised and a failure can be shown in place.
    /// </summary>
    private async Task OpenCopyAsync(Dialog d)
    {
        // Returns without a message when the dialog has no row or its employment record carries no
        // copy id.
        if (d is not { Row: { } row, Employment.CopyDocumentId: { } document }) return;
        try
        {
            // The download is keyed by the row's form record id plus the document id from the
            // employment record.
            var (bytes, fileName, contentType) = await Api.DownloadFormDocumentAsync(row.FormRecordId, document);
            await Files.OpenAsync(fileName, contentType, bytes);
        }
        catch (Exception) { _dialog = d with { Failure = "The accepted copy could not be opened." }; }
    }

    // ---- presentation ----

    private static string Contacts(NewStaffRowDto r) =>
        string.Join(" · ", new[] { r.Mobile, r.Email }.Where(x => x is not null));

    /// <summary>
    /// Invariant culture keeps month names the same whatever the user's locale; a missing date
    /// shows as an empty string.
    /// </summary>
    private static string Day(DateTime? d) => d?.ToString("d MMM yy", System.Globalization.CultureInfo.InvariantCulture) ?? "";

    /// <summary>
    /// Any state not listed, including an unknown one, gets the warn tone.
    /// </summary>
    private static string Tone(string state) => state switch
    {
        "Submitted" => "ok",
        "Opened" or "Sent" => "info",
        "Expired" or "Revoked" => "bad",
        _ => "warn",
    };

    /// <summary>
    /// Null and unlisted document states both fall through to muted.
    /// </summary>
    private static string DocumentsTone(string? state) => state switch
    {
        "Accepted" => "ok",
        "Question asked" => "warn",
        "Sent" => "info",
        _ => "muted",
    };
}
