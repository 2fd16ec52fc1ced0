using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
using Microsoft.AspNetCore.Components;
using Micro = Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Threading.Tasks;

namespace EvtaRel.UI.Appointments.Detail;

/// <summary>
/// <para>The kilometre step. Shows the recorded words, or, while the shift
/// still decides, the board's travel methods
/// (<see cref="ApptShiftDetailDto.KmOptions"/>), the reason and the decision
/// on extra kilometres. Every change saves at once.</para>
/// </summary>
public partial class VisitMileage : Micro.ComponentBase, IDisposable
{
    private KmMethod _method;
    private string? _manual;
    private string? _reason;
    private string? _part;
    private string? _problem;
    private string? _seen;
    private int? _alt;
    private string? _altTap;
    private bool _altFinding;
    private string? _altFound;
    private ExtraKmDecision? _extra;
    private bool _busy;
    private bool _again;
    private int _version;
    private IDisposable? _tracked;
    private const string MapValue = "map";

    [Micro.Parameter, Micro.EditorRequired] public ApptShiftDetailDto Detail { get; set; } = null!;

    /// <summary>The open centre's edit permit.</summary>
    [Micro.Parameter] public ApptCentreDto? Centre { get; set; }

    /// <summary>Fires with the shift the board returned after a save.</summary>
    [Micro.Parameter] public Micro.EventCallback<ApptShiftDetailDto> OnChanged { get; set; }

    /// <summary>Asks for another look at the shift. Fires when the board
    /// refused a save as stale.</summary>
    [Micro.Parameter] public Micro.EventCallback OnStale { get; set; }

    /// <summary>The window's lifespan; its closing ends the field's track.</summary>
    [Micro.CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Reports each save's start and outcome and the shift versions it saved.
    /// Optional: with none the step reports nothing.
    /// </summary>
    [Micro.Parameter] public DetailKmSaving? Saving { get; set; }

    [Micro.Inject] private IRaldalioApiClient Api { get; set; } = null!;

    private ElementReference[] _options = [];

    /// <summary>Whether the step holds typed words a close would lose.</summary>
    private bool HoldsTyping => Detail.Decides() && (!string.IsNullOrWhiteSpace(_reason) ||
        _method == KmMethod.Other && !string.IsNullOrWhiteSpace(_manual) ||
        _extra == ExtraKmDecision.Part && !string.IsNullOrWhiteSpace(_part));

    /// <summary>Tracks the typed decision while the window is open.</summary>
    protected override void OnInitialized()
    {
        // The label is returned only while typed words would be lost; null leaves nothing to
        // track. Tracking ends with the window's Closed token, or never when no lifetime cascades.
        _tracked = Editors.Track(() => HoldsTyping ? "Shift km decision" : null, Lifetime?.Closed ?? default);
    }

    public void Dispose() => _tracked?.Dispose();

    protected override void OnParametersSet()
    {
        if (!Detail.Decides() || Detail.KmOptions is not { } options) return;
        // The element refs are resized to match the offered cards, since the markup binds one ref
        // per card index.
        if (_options.Length != options.Options.Count) _options = new ElementReference[options.Options.Count];
        // The choices are re-read only when what was offered has changed, and
        // not while another save is still to follow.
        var shown = $"{options.Key}|{options.Decided}|{options.Method}|{options.Extra}|{options.ExtraApprovedKm}";
        // The key joins the offer's fields; a fresh Detail with the same offer leaves the user's
        // unsaved picks in place.
        if (shown == _seen) return;
        _seen = shown;
        // _seen is still updated, so once the burst ends a later offer change is compared against
        // this one rather than re-applied.
        if (_again) return;
        _method = options.Method;
        // The manual figure is prefilled only when the recorded method is Other and that option
        // carries a km figure.
        _manual = options.Options.FirstOrDefault(o => o.Method == KmMethod.Other)?.Km is { } figure
          && options.Method == KmMethod.Other ? DetailWords.Figure(figure) : null;
        _reason = null;
        _alt = null;
        _altTap = null;
        _altFound = options.Method == KmMethod.Alt ? options.AltAddress : null;
        // A stored alternate address means the map find was the recorded choice.
        _altFinding = _altFound is not null;
        _extra = options.Extra;
        _part = options.Extra == ExtraKmDecision.Part && options.ExtraApprovedKm is { } shared
          ? DetailWords.Figure(shared) : null;
    }

    /// <summary>The decisions on extra kilometres, as their buttons name them.</summary>
    private static readonly IReadOnlyList<(ExtraKmDecision? Decision, string Label)> Extras =
    [
        (ExtraKmDecision.All, "Approve all"), (ExtraKmDecision.Part, "Part"), (ExtraKmDecision.None, "Decline"),
    ];

    /// <summary>Picks an offered method; one that is not available is ignored.</summary>
    private void Pick(ApptKmOptionDto o)
    {
        // Unavailable cards are also disabled in the markup; this guards the arrow-key path, which
        // picks without a click.
        if (!o.Available) return;
        _method = o.Method;
        _problem = null;
    }

    private async Task PickAsync(ApptKmOptionDto o)
    {
        Pick(o);
        await SaveAsync();
    }

    /// <summary>
    /// <para>The arrow keys move the pick along the cards, as in a radio
    /// group, and the focus with it.</para>
    /// </summary>
    private async Task KeyAsync(KeyboardEventArgs e, IReadOnlyList<ApptKmOptionDto> options, int at)
    {
        if (DetailKeys.Step(e.Key, options.Count, at) is { } next)
        {
            await PickAsync(options[next]);
            // Focus failures are ignored; the pick has already changed even if the element is
            // gone.
            try { await _options[next].FocusAsync(); } catch { }
        }
    }

    /// <summary>Records a cap decision.</summary>
    private async Task PickExtraAsync(ExtraKmDecision? extra)
    {
        _extra = extra;
        await SaveAsync();
    }

    /// <summary>A place was chosen from the list.</summary>
    private async Task SetAltAsync(ChangeEventArgs e)
    {
        SetAlt(e);
        await SaveAsync();
    }

    /// <summary>
    /// With the map find chosen but no address yet, an empty string is passed rather than null,
    /// which marks the find as pending.
    /// </summary>
    private DetailKmPicks Picks => new(_method, Number(_manual), _reason, _alt, _altTap,
        _extra, Number(_part), _altFinding ? _altFound ?? "" : null);

    /// <summary>The address the map found.</summary>
    private async Task FoundAsync(string address)
    {
        _altFound = address;
        await SaveAsync();
    }

    /// <summary>
    /// Saves the picks, again while more changes arrived during a save, and
    /// reports the outcome once.
    /// </summary>
    private async Task SaveAsync()
    {
        // A save already in flight takes later changes by setting _again, so the running loop
        // sends them instead of starting a second request.
        if (_busy) { _again = true; return; }
        if (!Detail.Saves(Picks)) return;
        // Started receives one task per burst of saves, completed once with whether the last
        // attempt left no problem.
        var saved = new TaskCompletionSource<bool>();
        Saving?.Started(saved.Task);
        try
        {
            // Each pass re-reads the picks, so changes made while a request was out are sent on
            // the next pass.
            do
            {
                _again = false;
                if (!Detail.Saves(Picks)) break;
                if (Detail.Actions?.DecideKm is not { } act) break;
                await DecideAsync(act);
            } while (_again);
        }
        finally { saved.TrySetResult(_problem is null); }
    }

    /// <summary>The option value naming a tap.</summary>
    private static string TapValue(string tapId) => "t:" + tapId;

    /// <summary>Decodes the select's value into the map find, a tap or a
    /// place id. <c>Value</c> arrives as a string; numbers are parsed back out.</summary>
    private void SetAlt(ChangeEventArgs e)
    {
        var value = e.Value?.ToString() ?? "";
        // Choosing the map value keeps any found address; any other choice drops it.
        _altFinding = value == MapValue;
        if (!_altFinding) _altFound = null;
        // Tap values carry a "t:" prefix, so "t:42" yields tap id "42" and no place id.
        _altTap = value.StartsWith("t:", StringComparison.Ordinal) ? value[2..] : null;
        // Only an unprefixed integer becomes a place id; the empty "Choose a place" value leaves
        // both null.
        _alt = _altTap is null && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var id)
          ? id : null;
    }

    /// <summary>The typed figure, or null when it is not a number.</summary>
    private static decimal? Number(string? typed) => decimal.TryParse(typed?.Trim(),
        NumberStyles.Number, CultureInfo.InvariantCulture, out var figure) ? figure : null;

    /// <summary>Sends the decision and, when the board takes it, hands the
    /// refreshed shift to <see cref="OnChanged"/>. A stale refusal goes to
    /// <see cref="OnStale"/>.</summary>
    private async Task DecideAsync(ApptActDto act)
    {
        // _busy is checked again here because DecideAsync is also the only place that sets it; a
        // refusal reason or missing options skips the send.
        if (act.Why is not null || _busy || Detail.KmOptions is not { } options) return;
        _busy = true;
        _problem = null;
        ApptWriteResultDto? result = null;
        try
        {
            result = await Api.DecideVisitKmAsync(new()
            {
                Key = Detail.Card.Key,
                Version = Math.Max(Saving?.VersionOf(Detail.Card) ?? Detail.Card.Version, _version),
                Method = _method,
                ManualKm = _method == KmMethod.Other ? Number(_manual) : null,
                AltPlaceId = _method == KmMethod.Alt ? _alt : null,
                AltTapId = _method == KmMethod.Alt ? _altTap : null,
                AltAddress = _method == KmMethod.Alt && _altFinding ? _altFound : null,
                Reason = string.IsNullOrWhiteSpace(_reason) ? null : _reason.Trim(),
                Extra = options.ExtraClaimedKm is > 0 ? _extra : null,
                ExtraKm = _extra == ExtraKmDecision.Part ? Number(_part) : null,
            });
            _problem = result.Problem;
            if (result?.Problem is null && result?.Shift is { } taken)
            {
                _version = taken.Card.Version;
                Saving?.Saved(taken.Card);
                // A reason typed during the request is kept when another pass follows.
                if (!_again) _reason = null;
            }
        }
        catch (Exception refused) { _problem = refused.ToUserMessage(); }
        // Cleared before the callbacks run, so a parent reacting to OnChanged can trigger a fresh
        // save.
        _busy = false;
        try
        {
            if (result?.Problem is { } why)
            {
                // Only stale refusals ask for a reload; other problems stay shown in the step.
                if (DetailWrites.IsStale(why)) await OnStale.InvokeAsync();
            }
            else if (result?.Shift is { } taken) await OnChanged.InvokeAsync(taken);
        } catch (Exception ex) { _problem = ex.ToUserMessage(); }
        // Any problem ends the save loop so a failing change is not retried in a burst.
        if (_problem is not null) _again = false;
    }

    /// <summary>The stored break-apart rows as a table.</summary>
    private static Micro.RenderFragment KmTable(IReadOnlyList<DetailKmRow> rows) => builder =>
    {
        builder.OpenElement(167, "table");
        builder.AddAttribute(168, "class", "avd-brk");
        builder.AddMarkupContent(169, "<thead><tr><th scope=\"col\">Leg</th><th scope=\"col\">Route</th><th scope=\"col\">Commute</th><th scope=\"col\">Km</th></tr></thead>\r\n        ");
        builder.OpenElement(170, "tbody");
        foreach (var step in rows)
        {
            builder.OpenElement(171, "tr");
            builder.AddAttribute(172, "data-tot", step.Total ? "1" : null);
            builder.OpenElement(173, "td");
            builder.AddContent(174, step.Leg);
            builder.CloseElement();
            builder.OpenElement(175, "td");
            builder.AddContent(176, step.Route);
            builder.CloseElement();
            builder.OpenElement(177, "td");
            builder.AddContent(178, step.Commute);
            builder.CloseElement();
            builder.OpenElement(179, "td");
            builder.AddContent(180, step.Km);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>The icon for a travel method.</summary>
    private static Micro.MarkupString Glyph(KmMethod m) => new(VisitDecision.Svg(m switch
    {
        KmMethod.Park => "<path d=\"M2.5 8 8 3.5 13.5 8M4 7v6h8V7\"/>",
        KmMethod.Alt => "<path d=\"M8 14s-4.5-4.2-4.5-7.5a4.5 4.5 0 0 1 9 0C12.5 9.8 8 14 8 14z\"/><circle cx=\"8\" cy=\"6.5\" r=\"1.6\"/>",
        KmMethod.Likely => "<circle cx=\"8\" cy=\"8\" r=\"6\"/><path d=\"M5.5 8h5\"/>",
        KmMethod.Other => "<path d=\"M10.5 3.5l2 2L6 12l-2.6.6L4 10z\"/>",
        _ => "<circle cx=\"3.5\" cy=\"12.5\" r=\"1.6\"/><circle cx=\"12.5\" cy=\"3.5\" r=\"1.6\"/><path d=\"M4.7 11.3 11.3 4.7\"/>",
    }));
}
