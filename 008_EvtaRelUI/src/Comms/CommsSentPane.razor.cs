using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Core.Comms;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Ds = EvtaRel.UI.Components;
using EvtaRel.UI.Components;
using Raldalio.Client.Export;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Comms;

/// <summary>Sent: one line per send, and how it went for the people it
/// went to. Opening a send shows each recipient's result, or the letter
/// as it went, and a send that is still going can be stopped.</summary>
public partial class CommsSentPane : ComponentBase, IDisposable
{
    private List<CommsSendRowDto> _rows = [];
    private KeptLoad? _kept;
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    private DsDataGrid<CommsSendRowDto>? _grid;

    [Inject] private NavigationManager Nav { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }

    /// <summary>Bumped by the page. Reload only when it is the new
    /// number.</summary>
    [Parameter] public int Version { get; set; }
    [Parameter] public int? OpenSend { get; set; }

    private GridLoading? _loading = new GridLoading("Loading what was sent", null);
    private string? _failure;
    private int _readFor = -1;
    private FreshnessSource? _freshnessSource;
    private Dictionary<int, string> _images = [];
    private static readonly GridSort _initialSort = new("sent", true);

    /// <summary>Always re-asks the server, and re-opens the send that is
    /// open. Without the second half, a send the user had open when the
    /// worker finished it woke up showing yesterday.</summary>
    private async Task RefreshForPillAsync()
    {
        await LoadAsync();
        // Reloading the list alone would leave the drawer on the detail read before the refresh.
        if (_openId is int id) await OpenByIdAsync(id);
        // The freshness tracker can call this from outside the render cycle, so the repaint goes
        // through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }
    protected override void OnInitialized()
    {
        // The ??= keeps one registration per component; Dispose releases it so the tracker stops
        // calling into a pane that is gone.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
    }

    public void Dispose() => _freshnessSource?.Dispose();
    private int? _openedFromRoute;

    /// <summary>The ribbon's Export. Nothing while the list is still
    /// loading or did not load.</summary>
    public CsvExport? BuildExport()
    {
        // An export taken mid-load or after a failure would hold rows that are not what the grid
        // shows.
        if (_loading is not null || _failure is not null) return null;
        return _grid?.BuildExport(CommsExport.Title("sent"));
    }

    protected override async Task OnParametersSetAsync()
    {
        // A route can name the send to open, and can name a different one
        // afterwards; landing here twice with the same number is not a
        // reason to throw away the letter someone is reading.
        if (OpenSend is int want && want != _openedFromRoute)
        {
            _openedFromRoute = want;
            await OpenByIdAsync(want);
        }
        // _readFor starts at -1 so the first pass always loads.
        if (Version == _readFor) return;
        _readFor = Version;
        await LoadAsync();
    }

    private async Task LoadAsync()
    {
        _failure = null;
        try
        {
            await Kept.RunAsync("comms.sent",
                fetch: () => Api.ListCommsSendsAsync(),
                onLoaded: r => { _loading = null; _rows = r; _freshnessSource?.Loaded(); },
                onFail: () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex) { _failure = ex.ToUserMessage(); _loading = null; }
    }

    // ---- The send, open ----

    /// <summary>Null when no send is open.</summary>
    private int? _openId;
    private CommsSendRowDto? _openRow;
    private CommsSendDetailDto? _open;
    private string? _openFailure;
    private bool _showLetter;
    private CommsLetterheadDto? _head;

    private Task OpenAsync(CommsSendRowDto row) { _openRow = row; return OpenByIdAsync(row.Id); }

    private async Task OpenByIdAsync(int id)
    {
        // The paper belongs to ONE send's detail. The detail must be
        // dropped when the send is a DIFFERENT one, not when it succeeds,
        // so a reader still holding send ten's detail never paints send
        // ten's names into send eleven's paper.
        if (_openId != id) { _open = null; _showLetter = false; }
        _openId = id;
        _openFailure = null;
        try
        {
            var detail = await Api.GetCommsSendAsync(id);
            // Another send was opened while this one was being read.
            if (_openId != id) return;
            // A null detail sets the message but still clears _open, so the drawer shows the error
            // rather than an old send.
            if (detail is null) _openFailure = "That send is not there any more.";
            _open = detail;
        }
        catch (Exception ex) { if (_openId == id) _openFailure = ex.ToUserMessage(); }
    }

    private string? _stopLine;
    private bool _stopping;

    /// <summary>Stops a send that is still going, then reads the send and
    /// the list again.</summary>
    private async Task StopAsync(CommsSendRowDto send)
    {
        if (_stopping) return;
        // The guard drops a second click while a stop is in flight, so one press sends one stop
        // request; the finally clears it even when the call throws.
        _stopping = true;
        _stopLine = null;
        try
        {
            var r = await Api.StopCommsSendAsync(send.Id);
            // The server's problem wins over the success line; a missing id is passed on as 0.
            _stopLine = r.Problem ?? CommsLetterRules.StoppedLine(r.Id ?? 0, send.Channel);
            // The open send is read again before the list, so the drawer shows the stopped state
            // and counts the server now holds.
            await OpenByIdAsync(send.Id);
            await LoadAsync();
        }
        catch (Exception ex) { _stopLine = ex.ToUserMessage(); }
        finally { _stopping = false; }
    }

    /// <summary>
    /// Clearing _openId is what closes the drawer; the letterhead and pictures stay for the next
    /// send.
    /// </summary>
    private void Close()
    {
        _stopLine = null;
        _openId = null;
        _open = null;
        _openRow = null;
        _showLetter = false;
    }

    /// <summary>Flips between the results and the letter as it went.
    /// When the letter shows, fetches the letterhead if the send asked for
    /// one, and any picture the letter needs that is not here yet.</summary>
    private async Task ToggleLetterAsync()
    {
        _showLetter = !_showLetter;
        if (_showLetter && _open is { } detail)
        {
            if (detail.Letterhead && _head is null)
            {
                // A failed letterhead stays null, so the next time the letter is shown it is asked
                // for again.
                try { _head = await Api.GetCommsLetterheadAsync(); }
                catch (Exception) { _head = null; }
            }
            var ids = MergeFields.ImagesIn(detail.Body).ToList();
            // The logo is only wanted when this send used the letterhead, even if another send
            // loaded it before.
            if (detail.Letterhead && _head?.LogoFileId is { } logo) ids.Add(logo);
            // Pictures already fetched are kept across toggles and sends, so each id is asked for
            // at most once while it succeeds; a failed one is tried again on the next toggle.
            foreach (var id in ids.Where(id => !_images.ContainsKey(id)))
            {
                // Every picture costs another round trip; the letter
                // still makes sense with the one that did not arrive.
                try
                {
                    var f = await Api.GetCommsFileAsync(id);
                    if (f is not null) _images[id] = $"data:{f.ContentType};base64,{f.Base64}";
                }
                catch (Exception) { }
            }
        }
    }

    private string Kicker
    {
        get
        {
            // Until the detail arrives, the kicker falls back to the row's reference, or empty
            // when the send was opened by id from the route.
            if (_open is not { } d) return _openRow?.Reference ?? "";
            // A booked send shows its booked day; one that went shows when it went.
            return d.Send.ScheduledFor is { } when
                ? $"{d.Send.Reference} · booked by {d.Send.SentBy} for {NzStamp.ToStamp(when, "d MMM yyyy")}"
                : $"{d.Send.Reference} · sent {CommsCentreRules.Stamp(d.Send.SentAt)} by {d.Send.SentBy}";
        }
    }

    private static IEnumerable<(string N, string K)> Stats(CommsSendRowDto s) =>
    [
        (s.People.ToString("N0"), s.People == 1 ? "person" : "people"),
        (s.Delivered.ToString("N0"), "delivered"),
        (s.NotDelivered.ToString("N0"), "not delivered"),
        (s.LeftOut.ToString("N0"), "left out"),
    ];

    /// <summary>
    /// Zero gives no note at all, so the recipient grid shows none.
    /// </summary>
    private static string? NotShownNote(CommsSendDetailDto d) => d.NotShown switch
    {
        0 => null,
        1 => "1 more person in this send is not named here: you cannot open their record.",
        _ => $"{d.NotShown:N0} more people in this send are not named here: you cannot open their records.",
    };

    private IReadOnlyList<GridColumn<CommsSendRowDto>>? _cols;

    private IReadOnlyList<GridColumn<CommsRecipientDto>>? _rcols;
}
