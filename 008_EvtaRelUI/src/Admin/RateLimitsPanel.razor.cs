using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Admin;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Admin;

/// <summary>
/// Service type limits, with Reference list details: the lowest and highest each rate may be set
/// to on a client's service line, by service type, with an optional higher maximum for
/// administrators.
/// </summary>
public class RateLimitsPanel : ComponentBase, IDisposable
{
    /// <summary>Back to the list of reference lists.</summary>
    [Parameter] public EventCallback OnBack { get; set; }

    /// <summary>Announces how many limits are set, for the reference list's Details count.</summary>
    [Parameter] public EventCallback<int> CountChanged { get; set; }
    [Inject] EditorRegistry Editors { get; set; } = null!;
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;
    IDisposable? _tracked;

    /// <summary>Frees the pill's registration with the freshness tracker and the editor tracking.</summary>
    public void Dispose()
    {
        // Both are nullable because registration and tracking happen in initialisation. A
        // component disposed before then has nothing to free.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>The window this panel sits in; its closing ends the editor tracking.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    protected override void OnInitialized()
    {
        // The tracking ends when the window closes. With no window cascaded, default gives a token
        // that never fires, and tracking ends only in Dispose.
        _tracked = Editors.Track(TrackedName, Lifetime?.Closed ?? default);
    }

    string? TrackedName()
    {
        // With no drawer open there is nothing to track, so the editor registry is told null.
        if (_open is null) return null;
        // Tuple equality compares the three box texts as strings, so retyping "5" as "5.0" counts
        // as an unsaved change even though the number is the same.
        var current = (_min, _max, _adminMax);
        // Returns a name only when the boxes differ from what they showed at opening; a null
        // return means there are no unsaved edits.
        return current == _openedAs ? null : EditorRegistry.Name("Rate limit", _open.Rate);
    }

    async Task RefreshForPillAsync()
    {
        // Reloads and renders through InvokeAsync, because the freshness tracker may call this
        // outside the renderer's context.
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] IServiceProvider Provider { get; set; } = null!;
    KeptLoad? _kept;
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>What this signed-in user is permitted to do, named the way the server's Permission enum names it.</summary>
    [Parameter, EditorRequired] public Func<string, bool> Holds { get; set; } = _ => false;

    /// <summary>Whether this user may change the limits.</summary>
    bool CanWrite => Holds("REFERENCE_FUNDING_CHANGE");

    RateLimitsDto? _data;
    List<RateLimitRow> _rows = new();
    GridLoading? _loading = new("Loading the rate limits");
    string? _loadFailure;

    /// <summary>The limit whose drawer is open, or null with it shut.</summary>
    RateLimitRow? _open;

    /// <summary>What the three boxes were showing when the limit opened.</summary>
    (string Min, string Max, string AdminMax) _openedAs;
    string _min = string.Empty;
    string _max = string.Empty;

    /// <summary>When an administrator may be looser than the ordinary maximum. Kept as text until read, so a clear reads as cleared.</summary>
    string _adminMax = string.Empty;

    /// <summary>
    /// The values a rate of this kind holds on the lines of this service type, read when the limit
    /// opens. Null until the read lands, or when it fails, saying nothing rather than blocking a
    /// save. Lets the side note count the lines a limit would leave outside it.
    /// </summary>
    List<decimal>? _values;

    string? _failure;
    bool _saving;

    const string SetWord = "Set";
    const string NotSetWord = "No limit set";

    static readonly GridCountNoun _noun = new("rate", "rates");

    static readonly GridTiles<RateLimitRow> _tiles = new()
    {
        Column = "state",
        Order = new[] { SetWord, NotSetWord },
    };

    /// <summary>The grid's columns.</summary>
    static readonly IReadOnlyList<GridColumn<RateLimitRow>> _columns = new[]
    {
        new GridColumn<RateLimitRow>
        {
            Key = "type",
            FilterSection = "What",
            Label = "Service type",
            Width = "minmax(160px,1fr)",
            Value = r => r.Type,
            Groupable = true,
            Filter = true,
            Noun = "service type",
            AllLabel = "Any service type",
        },
        new GridColumn<RateLimitRow>
        {
            Key = "rate",
            Label = "Rate",
            Width = "minmax(180px,1.4fr)",
            Value = r => r.Rate,
            Sub = r => r.Per,
            Noun = "rate",
        },
        new GridColumn<RateLimitRow>
        {
            Key = "min",
            Label = "Minimum",
            Width = "130px",
            Align = "end",
            Mono = true,
            Value = r => r.Min,
            Sortable = false,
            Render = r => b =>
            {
                b.OpenElement(108, "span");
                b.AddAttribute(109, "class", "rlim-v");
                // A null value leaves the attribute out entirely, so styling can tell unset limits
                // apart by the attribute's presence alone.
                b.AddAttribute(110, "data-unset", r.Limit.IsSet ? null : "1");
                b.AddContent(111, r.Min);
                b.CloseElement();
            },
        },
        new GridColumn<RateLimitRow>
        {
            Key = "max",
            Label = "Maximum",
            Width = "150px",
            Align = "end",
            Mono = true,
            Value = r => r.Max,
            Sub = r => r.MaxSub,
            Sortable = false,
        },
        new GridColumn<RateLimitRow>
        {
            Key = "state",
            FilterSection = "Money",
            Label = "Limit",
            Width = "120px",
            Tone = "muted",
            Value = r => r.State,
            Filter = true,
            Noun = "state",
            AllLabel = "Either",
        },
    };

    /// <summary>The chip beside the title, counting the limits set.</summary>
    string SetCountText
    {
        get
        {
            var set = _rows.Count(r => r.Limit.IsSet);
            // For example, 0 gives "0 limits set" and 1200 gives "1,200 limits set" under a
            // culture that groups with commas.
            return set == 1 ? "1 limit set" : $"{set:N0} limits set";
        }
    }

    /// <summary>The grid's failure state, or null while the list loaded.</summary>
    RenderFragment? FailureContent => _loadFailure is null
        ? null
        : b =>
        {
            b.OpenComponent<DsStateInlineError>(105);
            b.AddComponentParameter(106, "Title", "The rate limits did not load");
            b.AddComponentParameter(107, "Message", _loadFailure);
            b.CloseComponent();
        };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderHeader(builder);
        RenderGrid(builder);
        RenderDrawer(builder);
    }

    void RenderHeader(RenderTreeBuilder b)
    {
        b.OpenElement(0, "div");
        b.AddAttribute(1, "class", "adm-rec-head");

        b.OpenElement(2, "button");
        b.AddAttribute(3, "type", "button");
        b.AddAttribute(4, "class", "adm-back-sq");
        b.AddAttribute(5, "title", "Back to the list of reference lists (Alt+←)");
        b.AddAttribute(6, "aria-label", "Back to the list of reference lists");
        b.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, OnBack));
        b.AddMarkupContent(8, "‹");
        b.CloseElement();

        b.AddMarkupContent(10, "<span class=\"tm-v\">Service type limits</span>");
        b.OpenComponent<DsChip>(11);
        b.AddComponentParameter(12, "Label", "Your organisation's");
        b.AddComponentParameter(13, "Tone", "info");
        b.CloseComponent();

        // The count chip waits for the first load, so it never claims "0 limits set" before
        // anything is read.
        if (_data is not null)
        {
            b.OpenComponent<DsChip>(14);
            b.AddComponentParameter(15, "Label", SetCountText);
            b.CloseComponent();
        }

        b.AddMarkupContent(16, "<span class=\"tm-gap\"></span>");
        b.CloseElement();
    }

    void RenderGrid(RenderTreeBuilder b)
    {
        b.OpenElement(18, "div");
        b.AddAttribute(19, "class", "adm-rec-body");
        b.AddMarkupContent(20, "<div class=\"adm-sec\"><span class=\"tm-k\">The lowest and highest each rate may be set to on a client's service line, by service type. A rate with no limit is off every line's Rates card on that type.</span></div>");

        b.OpenElement(21, "div");
        b.AddAttribute(22, "class", "adm-sec rlim-grid");
        b.OpenComponent<DsDataGrid<RateLimitRow>>(23);
        b.AddComponentParameter(24, "StateKey", "admin.rate-limits");
        b.AddComponentParameter(25, "Columns", _columns);
        b.AddComponentParameter(26, "Rows", (IReadOnlyList<RateLimitRow>)_rows);
        b.AddComponentParameter(27, "Title", "Service type limits");
        b.AddComponentParameter(28, "SearchPlaceholder", "Search service types and rates");
        b.AddComponentParameter(29, "InitialGroup", "type");
        b.AddComponentParameter(30, "Tiles", _tiles);
        b.AddComponentParameter(31, "RowKey", (Func<RateLimitRow, object>)(r => r.Id));
        b.AddComponentParameter(32, "OnRowClick", EventCallback.Factory.Create<RateLimitRow>(this, Open));
        b.AddComponentParameter(33, "Loading", _loading);
        b.AddComponentParameter(34, "Updating", Kept.Updating);
        b.AddComponentParameter(35, "CountNoun", _noun);
        b.AddComponentParameter(36, "TotalNote", "rates");
        b.AddComponentParameter(37, "EmptyTitle", "No service types");
        b.AddComponentParameter(38, "Failure", FailureContent);
        b.CloseComponent();
        b.CloseElement();

        b.CloseElement();
    }

    void RenderDrawer(RenderTreeBuilder b)
    {
        b.OpenComponent<DsDrawer>(40);
        b.AddComponentParameter(41, "Open", _open is not null);
        b.AddComponentParameter(42, "OnClose", EventCallback.Factory.Create(this, Close));
        b.AddComponentParameter(43, "Kicker", _open?.Type ?? "Rate limit");
        b.AddComponentParameter(44, "Title", _open?.Rate ?? "Rate limit");
        // A null save label leaves users without write permission with only Cancel.
        b.AddComponentParameter(45, "SaveLabel", CanWrite ? "Save" : null);
        b.AddComponentParameter(46, "CloseLabel", "Cancel");
        b.AddComponentParameter(47, "Busy", _saving);
        b.AddComponentParameter(48, "BusyLabel", "Saving…");
        b.AddComponentParameter(49, "OnSave", EventCallback.Factory.Create(this, SaveAsync));
        b.AddComponentParameter(50, "Failure", _failure);
        b.AddAttribute(51, "HeadExtra", (RenderFragment)DrawerHead);
        b.AddAttribute(55, "ChildContent", (RenderFragment)DrawerFields);
        b.AddAttribute(97, "FootLeft", (RenderFragment)DrawerFoot);
        b.CloseComponent();
    }

    void DrawerHead(RenderTreeBuilder b)
    {
        b.OpenComponent<DsRecordId>(52);
        b.AddComponentParameter(53, "Kind", "Rate limit");
        b.AddComponentParameter(54, "Id", _open?.Id);
        b.CloseComponent();
    }

    void DrawerFields(RenderTreeBuilder b)
    {
        // With no limit open the drawer body renders nothing.
        if (_open is not { } row) return;
        var kind = RateWords.Of(row.LimitType);

        b.OpenElement(56, "label");
        b.AddAttribute(57, "class", "dfield half");
        b.AddMarkupContent(58, "<span class=\"dlab\">Minimum</span>");
        b.OpenElement(59, "input");
        b.AddAttribute(60, "value", _min);
        b.AddAttribute(61, "inputmode", "decimal");
        b.AddAttribute(62, "disabled", !CanWrite);
        b.AddAttribute(63, "placeholder", Placeholder(kind));
        b.AddAttribute(64, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            // Each keystroke clears the last save failure, so a stale message does not stay beside
            // corrected input.
            _min = e.Value?.ToString() ?? string.Empty;
            _failure = null;
        }));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(66, "label");
        b.AddAttribute(67, "class", "dfield half");
        b.AddMarkupContent(68, "<span class=\"dlab\">Maximum</span>");
        b.OpenElement(69, "input");
        b.AddAttribute(70, "value", _max);
        b.AddAttribute(71, "inputmode", "decimal");
        b.AddAttribute(72, "disabled", !CanWrite);
        b.AddAttribute(73, "placeholder", Placeholder(kind));
        b.AddAttribute(74, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            _max = e.Value?.ToString() ?? string.Empty;
            _failure = null;
        }));
        b.CloseElement();
        b.CloseElement();

        b.OpenElement(76, "label");
        b.AddAttribute(77, "class", "dfield");
        b.AddMarkupContent(78, "<span class=\"dlab\">Administrators up to</span>");
        b.OpenElement(79, "input");
        b.AddAttribute(80, "value", _adminMax);
        b.AddAttribute(81, "inputmode", "decimal");
        b.AddAttribute(82, "disabled", !CanWrite);
        b.AddAttribute(83, "placeholder", "The maximum");
        b.AddAttribute(84, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, e =>
        {
            _adminMax = e.Value?.ToString() ?? string.Empty;
            _failure = null;
        }));
        b.CloseElement();
        b.AddMarkupContent(86, "<span class=\"dhint\">Optional. The higher maximum money authority may set a rate to. Left empty, they are held to the maximum.</span>");
        b.CloseElement();

        b.OpenElement(88, "span");
        b.AddAttribute(89, "class", "dhint tr-wide");
        b.AddContent(90, Unit(kind));
        b.CloseElement();

        // Recomputed on every render, so the count follows the boxes as they are typed.
        var note = OutsideNote(row, kind);
        if (note is not null)
        {
            b.OpenElement(91, "span");
            b.AddAttribute(92, "class", "rlim-out tr-wide");
            b.AddContent(93, note);
            b.CloseElement();
        }

        b.OpenElement(94, "span");
        b.AddAttribute(95, "class", "dhint tr-wide");
        // For example, 1 gives "1 client service line is on …" and 3400 gives "3,400 client
        // service lines are on …".
        b.AddContent(96, row.LineCount == 1
            ? "1 client service line is on " + row.Type + "."
            : $"{row.LineCount:N0} client service lines are on {row.Type}.");
        b.CloseElement();
    }

    void DrawerFoot(RenderTreeBuilder b)
    {
        // Remove is offered only to users who may write, and only when the open limit is actually
        // set.
        if (CanWrite && _open?.Limit is { IsSet: true })
        {
            b.OpenElement(98, "button");
            b.AddAttribute(99, "type", "button");
            b.AddAttribute(100, "class", "dlink danger tr-del");
            b.AddAttribute(101, "disabled", _saving);
            b.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RemoveAsync));
            b.AddContent(103, "Remove limit");
            b.CloseElement();
        }

        b.AddMarkupContent(104, "<span style=\"flex:1\"></span>");
    }

    protected override async Task OnInitializedAsync()
    {
        // The ??= registers the freshness pill once, even if initialisation runs again.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
        await LoadAsync();
    }

    async Task LoadAsync()
    {
        _loadFailure = null;
        // Each load starts with a fresh loading state, so a refresh from the pill shows the grid
        // loading again.
        _loading = new GridLoading("Loading the rate limits");
        try
        {
            // Handed out from the earlier read at once when one is there, read afresh after,
            // and the backstop ends the wait if that read never comes to pass.
            await Kept.RunAsync("admin.rate-limits", () => Api.GetRateLimitsAsync(), read =>
            {
                Apply(read);
                _freshnessSource?.Loaded();
            }, () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception ex)
        {
            // On failure the rows are emptied, so the grid shows the failure state instead of
            // stale rows alongside it.
            _loadFailure = ex.ToUserMessage();
            _rows = new List<RateLimitRow>();
        }
        finally
        {
            // Loading is cleared on every path, whether the read succeeded, failed or was handed
            // out from the earlier read.
            _loading = null;
        }
    }

    void Apply(RateLimitsDto data)
    {
        _data = data;
        _rows = data.Types
            .SelectMany(t => t.Limits.Select(l =>
            {
                var kind = RateWords.Of(l.LimitType);
                // A set limit with no minimum shows "None". An unset limit shows the "No limit
                // set" word in Minimum and leaves Maximum empty.
                var min = l.IsSet ? (l.Min is { } lo ? RateWords.Format(kind.Unit, lo) : "None") : NotSetWord;
                var max = l.IsSet ? (l.Max is { } hi ? RateWords.Format(kind.Unit, hi) : "None") : string.Empty;

                // Only shown when the administrator limit is a different number from the maximum.
                var admin = l.IsSet && l.AdminMax is { } above && above != l.Max
                    ? "Administrators up to " + RateWords.Format(kind.Unit, above)
                    : null;

                // The Id joins the service type id and the limit type, for example "12|Travel".
                // This keeps it unique across the grid, since one type carries many limits. RowKey
                // relies on that uniqueness.
                return new RateLimitRow(t.ServiceTypeId + "|" + l.LimitType,
                    t.ServiceTypeId, t.Name, l.LimitType, kind.Label, Per(kind), min, max, admin,
                    l.IsSet ? SetWord : NotSetWord, l, t.LineCount);
            })).ToList();

        // The returned task is discarded, so a slow parent handler does not hold up the rebuild of
        // the rows.
        _ = CountChanged.InvokeAsync(_rows.Count(r => r.Limit.IsSet));
    }

    /// <summary>
    /// Any unit other than the three named here is labelled in kilometres.
    /// </summary>
    static string Per(RateKind kind) => kind.Unit switch
    {
        RateUnit.Money => kind.Per,
        RateUnit.Percent => kind.Per,
        RateUnit.Hours => "hours " + kind.Per,
        _ => "km " + kind.Per,
    };

    /// <summary>What the rate means and its unit, never its limits.</summary>
    static string Unit(RateKind kind) => kind.Unit switch
    {
        RateUnit.Money => "Dollars " + kind.Per + ", excluding GST.",
        RateUnit.Percent => "A percentage " + kind.Per + ".",
        RateUnit.Hours => "Hours " + kind.Per + ".",
        _ => "Kilometres " + kind.Per + ".",
    };

    /// <summary>The placeholder, in the rate's own units.</summary>
    static string Placeholder(RateKind kind) => kind.Unit == RateUnit.Money ? "0.00" : "0";

    /// <summary>Renders a decimal for a box, with nothing where there is no limit.</summary>
    static string Typed(RateKind kind, decimal? value) =>
        value is { } v ? RateWords.Typed(kind.Unit, v) : string.Empty;

    async Task Open(RateLimitRow row)
    {
        var kind = RateWords.Of(row.LimitType);
        _open = row;
        _min = Typed(kind, row.Limit.Min);
        _max = Typed(kind, row.Limit.Max);
        // An administrator maximum equal to the ordinary maximum opens as a blank box, just as the
        // list leaves it out of the Maximum column. Blank is also what SaveAsync reads as no
        // administrator limit.
        _adminMax = row.Limit.AdminMax is { } above && above != row.Limit.Max
            ? Typed(kind, above)
            : string.Empty;
        // This snapshot is what TrackedName compares against. It must be taken after all three
        // boxes are filled, or the limit would count as edited the moment it opens.
        _openedAs = (_min, _max, _adminMax);
        _failure = null;
        // Clear the values from any earlier limit first, so the side note cannot count another
        // rate's lines while this read is in flight.
        _values = null;
        // A failed read leaves _values null, which keeps the side note silent rather than blocking
        // a save.
        try { _values = (await Api.GetRateLimitValuesAsync(row.TypeId, row.LimitType)).Values; }
        catch { _values = null; }
    }

    /// <summary>
    /// Returns how many lines on this service type hold a rate of this kind outside the bounds in
    /// the boxes, or null when there is nothing to say: no values read, the boxes not holding two
    /// limits in order, or nothing outside.
    /// </summary>
    string? OutsideNote(RateLimitRow row, RateKind kind)
    {
        // The note needs values and two boxes that both parse. An empty list, an unparsable box or
        // a single bound all give no note.
        if (_values is not { Count: > 0 } || !TryParse(_min, out var lo) || !TryParse(_max, out var hi)) return null;
        // Bounds out of order say nothing here; SaveAsync reports that case instead.
        if (lo > hi) return null;

        // Zero is not counted, except for a percentage, where it is a real rate.
        var outside = _values.Count(v =>
            (v != 0 || kind.Unit == RateUnit.Percent) && (v < lo || v > hi));

        if (outside == 0) return null;
        var unit = kind.Label.ToLowerInvariant();
        return outside == 1
            ? $"1 line on {row.Type} holds a {unit} outside these limits. It keeps it until its rates are next changed."
            : $"{outside} lines on {row.Type} hold a {unit} outside these limits. They keep it until their rates are next changed.";
    }

    /// <summary>
    /// Dollar and percent signs and commas are stripped before parsing with the invariant culture.
    /// For example, "$1,250.50" reads as 1250.50 and "12%" as 12. Empty or blank text fails to
    /// parse.
    /// </summary>
    static bool TryParse(string raw, out decimal value) =>
        decimal.TryParse(raw.Replace("$", string.Empty).Replace("%", string.Empty).Replace(",", string.Empty).Trim(),
            System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out value);

    void Close()
    {
        // Closing is ignored while a save or removal runs, so the drawer stays open to show the
        // outcome or its failure.
        if (_saving) return;
        _open = null;
    }

    async Task SaveAsync()
    {
        // Ignores a second save while one is running, so one click cannot send two requests.
        if (_open is not { } row || _saving) return;

        if (!TryParse(_min, out var min) || !TryParse(_max, out var max))
        {
            _failure = "Enter both a minimum and a maximum.";
            return;
        }

        // Only the minimum is checked against zero. The next check then keeps the maximum at or
        // above it, so neither bound can be negative.
        if (min < 0) { _failure = "A limit cannot be below zero."; return; }
        // Equal bounds are allowed, and they pin the rate to a single value.
        if (min > max) { _failure = "The minimum cannot be above the maximum."; return; }

        // Blank is no administrator limit at all; anything typed must read and sit at or above the
        // ordinary maximum, which is the point of the extra number.
        decimal? above = null;
        // Whitespace alone counts as blank, so it sends no administrator limit at all.
        if (_adminMax.Trim().Length > 0)
        {
            if (!TryParse(_adminMax, out var typedAbove))
            {
                _failure = "Administrators up to reads like a number.";
                return;
            }

            // An administrator limit equal to the maximum passes. It then shows blank in the list
            // and opens blank in the drawer.
            if (typedAbove < max)
            {
                _failure = "Administrators up to cannot be below the maximum.";
                return;
            }

            above = typedAbove;
        }

        _saving = true;
        _failure = null;
        try
        {
            // The save answers with the whole set of limits, and Apply rebuilds every row and the
            // set count from that answer.
            Apply(await Api.SaveRateLimitAsync(row.TypeId, row.LimitType,
                new SaveRateLimitRequest { Min = min, Max = max, AdminMax = above }));
            // The drawer shuts only on success. On failure the typed values stay in the boxes next
            // to the message.
            _open = null;
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    async Task RemoveAsync()
    {
        // Shares _saving with SaveAsync, so a removal and a save never run at once.
        if (_open is not { } row || _saving) return;
        _saving = true;
        _failure = null;
        try
        {
            Apply(await Api.RemoveRateLimitAsync(row.TypeId, row.LimitType));
            _open = null;
        }
        catch (Exception ex)
        {
            _failure = ex.ToUserMessage();
        }
        finally
        {
            _saving = false;
        }
    }

    /// <summary>One rate limit, with the list side-labels carried on it.</summary>
    /// <param name="LineCount">How many client service lines are on this service type.</param>
    public sealed record RateLimitRow(string Id, int TypeId, string Type, ServiceLimitType LimitType,
        string Rate, string Per, string Min, string Max, string? MaxSub, string State, RateLimitDto Limit, int LineCount);
}
