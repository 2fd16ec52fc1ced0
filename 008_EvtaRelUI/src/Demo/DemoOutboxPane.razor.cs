/*
 * Shows the demo outbox as a grid of messages and, once a row is clicked, as a single message in
 * full, with its code or link ready to copy. Rows come from Api.GetDemoOutboxAsync along two
 * paths. LoadAsync shows a loading state and, on error, empties the grid and records a failure.
 * QuietLoadAsync, run by the ten-second poll, skips while a load is running or has failed, and
 * keeps the current rows on error. OnInitializedAsync registers with the cascaded freshness
 * tracker, builds the columns, runs the first load and starts the poll without awaiting it.
 * Dispose cancels the token that ends the poll and releases the freshness registration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Demo;
using Raldalio.Client;
using Raldalio.Client.Demo;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Connectivity;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Demo;

/// <summary>
/// The demo's outbox: what the demo would have <em>sent</em> if anything were actually sent — a code, an email, a text or a form
/// link. A grid with the toolbar, the search and the "from" filter. A row opens onto the message in full, with the code or the
/// link there to <em>copy</em>.
/// </summary>
public class DemoOutboxPane : ComponentBase, IDisposable
{
    /// <summary>
    /// Cancelled in Dispose and linked into the poll's token, so the timer loop ends when the
    /// component goes away.
    /// </summary>
    private readonly CancellationTokenSource _disposed = new();
    /// <summary>
    /// The registration returned by Freshness.Register, or null when no tracker is cascaded, in
    /// which case each Loaded call through ?. does nothing.
    /// </summary>
    private EvtaRel.UI.Services.FreshnessSource? _freshnessSource;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    private static readonly TimeSpan PollEvery = TimeSpan.FromSeconds(10);

    /// <summary>
    /// Static, so one instance is shared by every pane; it groups messages by
    /// DemoCentreRules.KindOf and shows the kinds in the order DemoCentreRules.Kinds gives.
    /// </summary>
    private static readonly GridTiles<DemoOutboxMessageDto> _tiles = new()
    {
        Column = "kind", Value = DemoCentreRules.KindOf, Label = "What", Order = DemoCentreRules.Kinds,
    };

    private List<DemoOutboxMessageDto> _rows = [];
    /// <summary>
    /// Starts non-null so the first render shows the loading state before LoadAsync has run;
    /// QuietLoadAsync also reads a non-null value as "a load is running".
    /// </summary>
    private GridLoading? _loading = new("Loading the outbox");
    private string? _failure;
    /// <summary>
    /// The message shown in full; while it is non-null, BuildRenderTree draws it instead of the
    /// grid.
    /// </summary>
    private DemoOutboxMessageDto? _open;
    /// <summary>
    /// Id of the last message whose code or link was copied; only one id is held, so copying from
    /// another message moves the "Copied" label there.
    /// </summary>
    private long? _copied;
    /// <summary>
    /// Empty until OnInitializedAsync fills it.
    /// </summary>
    private IReadOnlyList<GridColumn<DemoOutboxMessageDto>> _columns = [];
    private static readonly GridSort _initialSort = new("when", true);

    [Inject] private EvtaRel.UI.Services.Connectivity.IConnectionState Connection { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        // Copies _open into a local so the lambdas below capture the message as drawn, even if the
        // field changes later.
        if (_open is { } open)
        {
            __builder.OpenElement(0, "div");
            __builder.AddAttribute(1, "class", "demo-rec");
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "demo-rec-head");
            __builder.OpenElement(4, "button");
            __builder.AddAttribute(5, "type", "button");
            __builder.AddAttribute(6, "class", "demo-back-sq");
            __builder.AddAttribute(7, "title", "Back to the outbox");
            __builder.AddAttribute(8, "aria-label", "Back to the outbox");
            // Clearing _open sends the next render back to the grid.
            __builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _open = null; }));
            __builder.AddMarkupContent(10, "‹");
            __builder.CloseElement();
            __builder.AddMarkupContent(11, "\n");
            __builder.OpenElement(12, "span");
            __builder.AddAttribute(13, "class", "demo-rec-id");
            __builder.OpenElement(14, "span");
            __builder.AddAttribute(15, "class", "demo-rec-title");
            // A message with no subject (a text) gets a title such as "Text to " followed by its
            // recipient.
            __builder.AddContent(16, open.Subject ?? "Text to " + open.To);
            __builder.CloseElement();
            __builder.AddMarkupContent(17, "\n");
            __builder.OpenElement(18, "span");
            __builder.AddAttribute(19, "class", "demo-k");
            __builder.AddContent(20, open.Channel);
            __builder.AddMarkupContent(21, " · ");
            __builder.AddContent(22, Who(open));
            __builder.AddMarkupContent(23, " · ");
            __builder.AddContent(24, open.Source);
            __builder.AddMarkupContent(25, " · ");
            __builder.AddContent(26, Clock(open));
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(27, "\n");
            __builder.OpenComponent<DsRecordId>(28);
            __builder.AddComponentParameter(29, "Kind", "Message");
            __builder.AddComponentParameter(30, "Id", (int)open.Id);
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\n");
            __builder.OpenElement(32, "div");
            __builder.AddAttribute(33, "class", "demo-rec-body");
            __builder.OpenElement(34, "p");
            __builder.AddAttribute(35, "class", "demo-band");
            __builder.AddAttribute(36, "role", "note");
            __builder.AddContent(37, "Not sent. Raldalio Demo sends nothing, so this was kept here instead. It goes at tonight's reset, at 3:30 am.");
            __builder.CloseElement();
            // The code block and the link block are independent, so a message can show both; both
            // copy buttons record the same id, so copying either one turns both labels to
            // "Copied".
            if (!string.IsNullOrEmpty(open.Code))
            {
                __builder.OpenElement(38, "div");
                __builder.AddAttribute(39, "class", "demo-code");
                __builder.AddMarkupContent(40, "<span class=\"demo-k\">The code</span>\n");
                __builder.OpenElement(41, "span");
                __builder.AddAttribute(42, "class", "demo-code-v");
                __builder.AddContent(43, open.Code);
                __builder.CloseElement();
                __builder.AddMarkupContent(44, "\n");
                __builder.OpenComponent<DsButtonControl>(45);
                __builder.AddComponentParameter(46, "Label", _copied == open.Id ? "Copied" : "Copy");
                __builder.AddComponentParameter(47, "Icon", "copy");
                __builder.AddComponentParameter(48, "OnClick", EventCallback.Factory.Create(this, () => CopyAsync(open.Id, open.Code)));
                __builder.CloseComponent();
                __builder.CloseElement();
            }
            if (!string.IsNullOrEmpty(open.Link))
            {
                __builder.OpenElement(49, "div");
                __builder.AddAttribute(50, "class", "demo-code");
                __builder.AddMarkupContent(51, "<span class=\"demo-k\">The link</span>\n");
                __builder.OpenElement(52, "span");
                __builder.AddAttribute(53, "class", "demo-link-v");
                __builder.AddContent(54, open.Link);
                __builder.CloseElement();
                __builder.AddMarkupContent(55, "\n");
                __builder.OpenComponent<DsButtonControl>(56);
                __builder.AddComponentParameter(57, "Label", _copied == open.Id ? "Copied" : "Copy");
                __builder.AddComponentParameter(58, "Icon", "copy");
                __builder.AddComponentParameter(59, "OnClick", EventCallback.Factory.Create(this, () => CopyAsync(open.Id, open.Link)));
                __builder.CloseComponent();
                // FormLink is true only when Source is exactly "Form invitation", so other links
                // get only the copy button.
                if (FormLink(open))
                {
                    __builder.OpenComponent<DsButtonOutlinePrimary>(60);
                    __builder.AddComponentParameter(61, "Label", "Open on the Forms site");
                    __builder.AddComponentParameter(62, "OnClick", EventCallback.Factory.Create(this, () => OpenLinkAsync(open.Link)));
                    __builder.CloseComponent();
                }
                __builder.CloseElement();
            }
            __builder.OpenComponent<DsCardHead>(63);
            // Any channel other than "Text" is headed "The email".
            __builder.AddComponentParameter(64, "Title", open.Channel == "Text" ? "The text" : "The email");
            __builder.AddComponentParameter(65, "Level", 3);
            __builder.AddComponentParameter(66, "Size", "body");
            __builder.AddComponentParameter(67, "Rule", true);
            __builder.CloseComponent();
            if (!string.IsNullOrEmpty(open.Subject))
            {
                __builder.OpenElement(68, "p");
                __builder.AddAttribute(69, "class", "demo-subject");
                __builder.AddContent(70, open.Subject);
                __builder.CloseElement();
            }
            __builder.OpenElement(71, "pre");
            __builder.AddAttribute(72, "class", "demo-words");
            __builder.AddContent(73, open.Body);
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
            // Returns so the grid is not drawn under the open message.
            return;
        }

        __builder.OpenElement(74, "div");
        __builder.AddAttribute(75, "class", "demo-gridslot");
        __builder.OpenComponent<DsDataGrid<DemoOutboxMessageDto>>(76);
        __builder.AddComponentParameter(77, "Toolbar", GridToolbar.Full);
        __builder.AddComponentParameter(78, "StateKey", "demo.outbox");
        __builder.AddComponentParameter(79, "Columns", _columns);
        __builder.AddComponentParameter(80, "Rows", _rows);
        __builder.AddComponentParameter(81, "RowKey", new Func<DemoOutboxMessageDto, object>(r => r.Id));
        // Setting _open here makes the next render show the message in full.
        __builder.AddComponentParameter(82, "OnRowClick", EventCallback.Factory.Create<DemoOutboxMessageDto>(this, r => { _open = r; }));
        __builder.AddComponentParameter(83, "SearchPlaceholder", "Search who, what it said, a code");
        __builder.AddComponentParameter(84, "InitialSort", _initialSort);
        __builder.AddComponentParameter(85, "Loading", _loading);
        // FailureContent is null while there is no failure, so the grid gets no error content
        // then.
        __builder.AddComponentParameter(86, "Failure", FailureContent);
        __builder.AddComponentParameter(87, "CountNoun", new GridCountNoun("message", "messages"));
        __builder.AddComponentParameter(88, "EmptyTitle", "Nothing sent yet today");
        __builder.AddComponentParameter(89, "EmptyNote", "When the demo would send a code, a form link, an email or a text, it shows here instead.");
        __builder.AddComponentParameter(90, "Tiles", _tiles);
        __builder.CloseComponent();
        __builder.CloseElement();
    }

    protected override async Task OnInitializedAsync()
    {
        // The guard keeps a single registration. The tracker's callback runs a full LoadAsync
        // rather than a quiet one, then re-renders through InvokeAsync so the render happens on
        // the component's context.
        if (_freshnessSource is null)
            _freshnessSource = Freshness?.Register(async () =>
            {
                await LoadAsync();
                await InvokeAsync(StateHasChanged);
            });
        // Built per instance rather than as a static, because the "carried" column's Render reads
        // _copied and calls CopyAsync on this component.
        GridColumn<DemoOutboxMessageDto>[] columns =
            [
                new()
                {
                    // The cell shows the formatted clock text, but SortValue sorts on At, so order
                    // follows the instant rather than the string.
                    Key = "when", Label = "When", Width = "96px", Value = Clock, Mono = true, Tone = "muted",
                    Noun = "time", SortValue = r => r.At, SortLabels = ("oldest first", "newest first"),
                },
                new()
                {
                    Key = "channel", Label = "How", Width = "84px", Value = r => r.Channel,
                    Filter = true, Groupable = true, Tone = "muted", AllLabel = "Email or text", Noun = "channel",
                },
                new()
                {
                    Key = "who", Label = "Who for", Width = "minmax(170px,1fr)",
                    Value = r => r.ToName ?? r.To,
                    Sub = r => r.ToName is not null ? r.To : null, Noun = "person",
                },
                new()
                {
                    Key = "said", Label = "What it said", Width = "minmax(220px,2fr)",
                    Value = DemoCentreRules.SaidOf, Noun = "message",
                },
                new()
                {
                    Key = "source", Label = "From", Width = "minmax(130px,1fr)", Value = r => r.Source,
                    Filter = true, Groupable = true, Tone = "muted", AllLabel = "Anywhere in Raldalio",
                    Noun = "place",
                },
                new()
                {
                    Key = "carried", Label = "Code or link", Width = "minmax(170px,1fr)",
                    Value = r => DemoCentreRules.CarriedOf(r) ?? "—", Copy = false, Noun = "code or link",
                    Render = r => __builder =>
                    {
                        __builder.OpenElement(100, "span");
                        __builder.AddAttribute(101, "class", "demo-carried");
                        // CarriedOf is computed once per cell; when it is null the cell shows only
                        // a dash. The class depends on Code: a non-empty Code gets the code
                        // styling, otherwise the value is styled as a link.
                        string? carried = DemoCentreRules.CarriedOf(r);
                        if (carried is not null)
                        {
                            __builder.OpenElement(102, "span");
                            __builder.AddAttribute(103, "class", string.IsNullOrEmpty(r.Code) ? "demo-carried-link" : "demo-carried-code");
                            __builder.AddAttribute(104, "title", carried);
                            __builder.AddContent(105, carried);
                            __builder.CloseElement();
                            __builder.AddMarkupContent(106, "\n");
                            __builder.OpenElement(107, "span");
                            // Stops the click from bubbling to the row, so pressing Copy does not
                            // also open the message.
                            __builder.AddEventStopPropagationAttribute(108, "onclick", true);
                            __builder.OpenComponent<DsButtonControl>(109);
                            __builder.AddComponentParameter(110, "Label", _copied == r.Id ? "Copied" : "Copy");
                            __builder.AddComponentParameter(111, "Title", "Copy " + carried);
                            __builder.AddComponentParameter(112, "OnClick", EventCallback.Factory.Create(this, () => CopyAsync(r.Id, carried)));
                            __builder.CloseComponent();
                            __builder.CloseElement();
                        }
                        else
                        {
                            __builder.AddMarkupContent(113, "<span class=\"demo-k\">—</span>");
                        }
                        __builder.CloseElement();
                    },
                },
            ];
        // Set before the first await, so the render Blazor runs while LoadAsync waits already has
        // the columns.
        _columns = columns;
        await LoadAsync();
        // Not awaited, so initialization finishes after the first load while the poll carries on
        // until cancelled.
        _ = PollAsync();  // a new message appears on its own
    }

    /// <summary>
    /// Watches the outbox and brings a new message in without the page being reloaded. Does nothing while a load is running or
    /// after a load has failed, and leaves an open message open.
    /// </summary>
    private async Task PollAsync()
    {
        using CancellationTokenSource cts = CancellationTokenSource.CreateLinkedTokenSource(_disposed.Token, Lifetime?.Closed ?? default);
        // With no WindowLifetime cascaded, the linked part is the default token, which is never
        // cancelled, so only disposal stops the loop.
        try
        {
            using PeriodicTimer timer = new(PollEvery);
            // When the token is cancelled, WaitForNextTickAsync throws OperationCanceledException,
            // which the empty catch turns into a quiet exit.
            while (await timer.WaitForNextTickAsync(cts.Token))
            {
                // Each tick passes Connection and a callback to PollTurns.WhenReachableAsync; the
                // callback runs inside InvokeAsync so the field changes and StateHasChanged happen
                // on the component's context.
                await PollTurns.WhenReachableAsync(Connection, () => InvokeAsync(async () => { await QuietLoadAsync(); StateHasChanged(); }));
            }
        }
        catch (OperationCanceledException)
        {
        }
    }

    private async Task QuietLoadAsync()
    {
        // Because a failure blocks this path, the poll stays idle after a failed load until Try
        // again runs LoadAsync, which clears _failure.
        if (_loading is not null || _failure is not null) return;
        try
        {
            _rows = await Api.GetDemoOutboxAsync();
            _freshnessSource?.Loaded();
            // Unlike LoadAsync, this keeps the open message when it has vanished: if message 7 is
            // missing from the new rows, the old copy of 7 stays on screen, while a full load
            // would close it.
            if (_open is not null) _open = _rows.FirstOrDefault(x => x.Id == _open.Id) ?? _open;
        }
        catch (Exception)
        {
            // Left as it stands — the next turn tries again rather than blanking rows already up.
        }
    }

    private async Task LoadAsync()
    {
        // A fresh loading marker shows the grid's loading state and also makes QuietLoadAsync skip
        // until the finally clears it.
        _loading = new("Loading the outbox");
        _failure = null;
        try
        {
            _rows = await Api.GetDemoOutboxAsync();
            _freshnessSource?.Loaded();
            if (_open is not null)
                _open = _rows.FirstOrDefault(x => x.Id == _open.Id);   // refreshed, or closed if it is gone
        }
        catch (Exception ex)
        {
            // The rows are emptied so the grid shows the failure instead of stale rows.
            _rows = [];
            _failure = ex.ToUserMessage();
        }
        finally
        {
            // Cleared on success and on failure alike, which lets the poll run again after a
            // successful load.
            _loading = null;
        }
    }

    /// <summary>Copies the code or link to the clipboard and marks the message as copied.</summary>
    private async Task CopyAsync(long id, string value)
    {
        try
        {
            // Calls the browser's navigator.clipboard.writeText through JS interop; _copied is set
            // only if that call succeeds, and the EventCallback re-renders the component once the
            // handler finishes.
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", value);
            _copied = id;
        }
        catch
        {
            // No clipboard to be had, and it says nothing — the value is still on the screen to read out.
        }
    }

    /// <summary>
    /// Opens the form link in a new browser tab.
    /// </summary>
    private async Task OpenLinkAsync(string link)
    {
        try
        {
            // Calls window.open with "_blank", so the link opens in a new tab or window.
            await Js.InvokeVoidAsync("open", link, "_blank");
        }
        catch
        {
            // No browser to open it; the link is still there to copy.
        }
    }

    private static bool FormLink(DemoOutboxMessageDto m) => m.Source == "Form invitation";
    /// <summary>
    /// Treats At as UTC, converts it through NzClock and formats it with NzStamp.Clock; the "when"
    /// column and the message header share this.
    /// </summary>
    private static string Clock(DemoOutboxMessageDto m) => NzStamp.Clock(NzClock.FromUtc(m.At));
    /// <summary>
    /// A non-empty ToName gives "name, address"; a null or empty ToName gives the address alone.
    /// </summary>
    private static string Who(DemoOutboxMessageDto m) =>
        m.ToName is { Length: > 0 } name ? $"{name}, {m.To}" : m.To;

    private RenderFragment? FailureContent =>
        _failure is null ? null : __builder =>
        {
            __builder.OpenComponent<DsStateInlineError>(91);
            __builder.AddComponentParameter(92, "Title", "The outbox did not load");
            __builder.AddComponentParameter(93, "Message", _failure);
            __builder.AddComponentParameter(94, "ChildContent", (RenderFragment)(child =>
            {
                child.OpenElement(95, "button");
                child.AddAttribute(96, "class", "pctl");
                child.AddAttribute(97, "type", "button");
                // Try again runs the full LoadAsync, which shows the loading state, clears the
                // failure and then re-renders through the EventCallback.
                child.AddAttribute(98, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                child.AddContent(99, "Try again");
                child.CloseElement();
            }));
            __builder.CloseComponent();
        };

    /// <summary>
    /// Cancels before disposing so the poll's linked token sees the cancellation; disposing the
    /// freshness registration stops the tracker from calling LoadAsync.
    /// </summary>
    public void Dispose()
    {
        _disposed.Cancel();
        _disposed.Dispose();
        _freshnessSource?.Dispose();
    }
}
