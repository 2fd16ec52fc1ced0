using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using Raldalio.Application.DTOs.Comms;
using Raldalio.Client;
using Raldalio.Client.Comms;
using Raldalio.Client.Export;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System.Linq;
using System;
using System.Threading.Tasks;

namespace EvtaRel.UI.Comms;

/// <summary>
/// Lists failed sends and imports and lets staff clear or restore one row at a time; the parent
/// passes Version to force a reload and hears OnChanged after each change.
/// </summary>
public class CommsUndeliverablePane : ComponentBase, IDisposable
{
        static readonly GridTiles<CommsUndeliverableDto> _tiles = new()
        {
            Column = "list",
            Value = Tile,
            Label = "Rows",
            Order = new[] { ToFixTile, SortedTile, ClearedTile },
            Always = new[] { ToFixTile, SortedTile, ClearedTile },
            Initial = ToFixTile,
        };

        /// <summary>Newest first, the order the endpoint returns, so the first page is the freshest
        /// failure rather than whichever id was lowest.</summary>
        static readonly GridSort _initialSort = new("from", true);

    const string ToFixTile = "To fix";
    const string SortedTile = "Sorted since";
    const string ClearedTile = "Cleared";

    DsDataGrid<CommsUndeliverableDto>? _grid;

    string? _action;
    string? _failure;
    List<CommsUndeliverableDto> _rows = [];
    GridLoading? _loading = new("Loading what did not arrive");
    int _readFor = -1;
    bool _changing;

    KeptLoad? _kept;
    KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    FreshnessSource? _freshnessSource;

    [Parameter] public int Version { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenElement(0, "div");
        __builder.AddAttribute(1, "class", "cm-list");
        if (_action is { } action)
        {
            __builder.OpenElement(2, "div");
            __builder.AddAttribute(3, "class", "cm-action");
            __builder.AddAttribute(4, "role", "status");
            __builder.AddContent(5, action);
            __builder.CloseElement();
        }
        __builder.OpenElement(6, "div");
        __builder.AddAttribute(7, "class", "cm-gridslot");
        __builder.OpenComponent<DsDataGrid<CommsUndeliverableDto>>(8);
        __builder.AddComponentParameter(9, "SavedViews", false);
        __builder.AddComponentParameter(10, "StateKey", "comms.undeliverable");
        __builder.AddComponentParameter(11, "Title", "Undeliverable");
        __builder.AddComponentParameter(12, "Columns", _columns);
        __builder.AddComponentParameter(13, "Rows", (IReadOnlyList<CommsUndeliverableDto>)_rows);
        // MessageId is the row key, so rows keep identity across reloads as long as ids are
        // unique.
        __builder.AddComponentParameter(14, "RowKey", (Func<CommsUndeliverableDto, object>)(r => r.MessageId));
        __builder.AddComponentParameter(15, "Tiles", _tiles);
        // The same items feed both the inline actions and the row menu, so they cannot drift
        // apart.
        __builder.AddComponentParameter(16, "RowActions", (Func<CommsUndeliverableDto, IReadOnlyList<GridMenuItem>>)ActionsFor);
        __builder.AddComponentParameter(17, "RowMenu", (Func<CommsUndeliverableDto, IReadOnlyList<GridMenuItem>>)ActionsFor);
        __builder.AddComponentParameter(18, "SearchPlaceholder", "Search by name, email or mobile");
        __builder.AddComponentParameter(19, "InitialSort", _initialSort);
        __builder.AddComponentParameter(20, "Loading", _loading);
        __builder.AddComponentParameter(21, "Failure", FailureContent);
        __builder.AddComponentParameter(22, "CountNoun", new GridCountNoun("recipient", "recipients"));
        __builder.AddComponentParameter(23, "EmptyTitle", "Nothing to fix");
        __builder.AddComponentParameter(24, "EmptyNote", "");
        __builder.AddComponentReferenceCapture(25, value => _grid = (DsDataGrid<CommsUndeliverableDto>)value);
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Any state other than Sorted or Cleared, including one added later, lands under To fix.
    /// </summary>
    static string Tile(CommsUndeliverableDto r) => r.State switch
    {
        CommsUndeliverableState.Sorted => SortedTile,
        CommsUndeliverableState.Cleared => ClearedTile,
        _ => ToFixTile,
    };

    /// <summary>
    /// A finished send or import arrives over SignalR as the centre's version (the
    /// <c>FreshnessNotifier</c> biography). A failure the agent has just cleared still counts: the
    /// reload is what drops it. _changing is left alone here, because this is the tab's own action
    /// resurfacing, and clearing it would let a second click through. Runs on a thread that is not
    /// the renderer's; the reader is on another machine and another connection, so it waits its turn.
    /// </summary>
    async Task RefreshForPillAsync()
    {
        // _changing is not touched here, so a refresh arriving mid-clear cannot reopen the guard
        // against a second click.
        // Called from a non-renderer thread, so the load and the re-render are marshalled through
        // InvokeAsync rather than touching state or calling StateHasChanged directly.
        await InvokeAsync(async () =>
        {
            await LoadAsync();
            StateHasChanged();
        });
    }

    /// <summary>
    /// What the grid rendered last, kept for <c>kv-export</c> (the centre's biography). Failed
    /// imports and return addresses the provider rejected are what the reader comes here to act
    /// on, and neither is written anywhere else.
    /// </summary>
    public CsvExport? BuildExport()
    {
        // No export while loading or after a failed load, so a half-filled or stale grid is never
        // written out as if current.
        if (_loading is not null || _failure is not null) return null;
        var export = _grid?.BuildExport(CommsExport.Title("undeliverable"));
        // The grid's export is passed through CommsExport.WithoutUnheaded before it is returned.
        return export is null ? null : CommsExport.WithoutUnheaded(export);
    }

    protected override void OnInitialized()
    {
        // The ??= keeps a re-run from registering a second refresh callback; with no cascaded
        // tracker there is no live refresh and the source stays null.
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
    }

    protected override async Task OnParametersSetAsync()
    {
        // Reloads only when the parent bumps Version; _readFor starts at -1 so the first parameter
        // set always loads, even when Version is 0.
        if (Version == _readFor) return;
        _readFor = Version;
        await LoadAsync();
    }

    async Task LoadAsync()
    {
        // Cleared before each attempt so a retry that succeeds drops the old error panel.
        _failure = null;
        try
        {
            await Kept.RunAsync("comms.undeliverable",
                () => Api.ListCommsUndeliverableAsync(true),
                rows =>
                {
                    _rows = rows;
                    _loading = null;
                    // Tells the freshness tracker the data is current only when rows actually
                    // arrived.
                    _freshnessSource?.Loaded();
                },
                () => { _loading = null; StateHasChanged(); });
        }
        catch (Exception e)
        {
            // _loading is cleared on failure too, otherwise the grid would show the loading state
            // and the error together.
            _failure = e.ToUserMessage();
            _loading = null;
        }
    }

    RenderFragment? FailureContent => _failure is null ? null : __b =>
    {
        __b.OpenComponent<DsStateInlineError>(0);
        __b.AddComponentParameter(1, "Title", "The undeliverable list did not load");
        __b.AddComponentParameter(2, "Message", _failure);
        __b.AddComponentParameter(3, "ChildContent", (RenderFragment)(__c =>
        {
            __c.OpenElement(4, "button");
            __c.AddAttribute(5, "class", "pctl");
            __c.AddAttribute(6, "type", "button");
            // Try again reruns the same load; the error stays shown until that load starts and
            // resets _failure.
            __c.AddAttribute(7, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
            __c.AddContent(8, "Try again");
            __c.CloseElement();
        }));
        __b.CloseComponent();
    };

    void Fix(CommsUndeliverableDto r) =>
        Nav.NavigateTo($"/people/{r.ProfileUserId}?tab=information");

    /// <summary>
    /// The same profile either way, named for which one it is. A client's address is theirs; a
    /// contact's address belongs to the person they are a contact of, which is the clearer place
    /// to say so.
    /// </summary>
    static string FixTitle(CommsUndeliverableDto r) =>
        r.Kind == Raldalio.Core.Comms.CommsRecipientKind.Contact
            ? "Open the client's profile, where " + r.Name + " is a contact"
            : "Open " + r.Name + "'s profile";

    IReadOnlyList<GridColumn<CommsUndeliverableDto>> _columns => _cols ??=
    [
        new GridColumn<CommsUndeliverableDto>
        {
            Key = "who", Label = "Recipient", Width = "minmax(190px,1.1fr)", Noun = "recipient",
            Value = r => r.Name, Sub = r => r.Relationship,
        },
        new GridColumn<CommsUndeliverableDto>
        {
            Key = "problem", FilterSection = "Status", Label = "Problem",
            Width = "minmax(220px,1.3fr)",
            FilterKind = GridFilterKind.Picker, Groupable = true, Noun = "problem",
            Value = r => r.Problem,
            Sub = Note,
            Render = r => __b =>
            {
                __b.OpenElement(0, "span");
                __b.AddAttribute(1, "class", "cm-warn");
                __b.AddContent(2, r.Problem);
                __b.CloseElement();
                var note = Note(r);
                if (note is not null)
                {
                    __b.OpenElement(3, "span");
                    __b.AddAttribute(4, "class", "dsg-k");
                    __b.AddAttribute(5, "title", note);
                    __b.AddContent(6, note);
                    __b.CloseElement();
                }
            },
        },
        new GridColumn<CommsUndeliverableDto>
        {
            Key = "detail", Label = "Sent to", Width = "minmax(170px,1fr)", Noun = "where it went",
            Tone = "muted",
            Value = r => r.ToAddress ?? "None recorded",
            Render = r => __b =>
            {
                // An empty string is treated like null and shows "None recorded", matching the
                // export value only for null.
                if (!string.IsNullOrEmpty(r.ToAddress))
                {
                    __b.OpenElement(0, "span");
                    __b.AddAttribute(1, "class", "cm-mono");
                    __b.AddContent(2, r.ToAddress);
                    __b.CloseElement();
                }
                else
                {
                    __b.OpenElement(3, "span");
                    __b.AddAttribute(4, "class", "cm-none-k");
                    __b.AddContent(5, "None recorded");
                    __b.CloseElement();
                }
                // "There was no address" and "there had been one that went away" are different
                // sentences, and neither is a bug.
                __b.AddContent(6, " ");
            },
        },
        new GridColumn<CommsUndeliverableDto>
        {
            Key = "from", Label = "From", Width = "150px", Noun = "send", Tone = "muted",
            SortLabels = ("oldest first", "newest first"),
            // No Filterable on a time: the picker would be the same list, and a second control
            // that only restates the search is a thing that fails to be found.
            Value = r => r.Reference,
            Sub = r => CommsCentreRules.Stamp(r.At),
            SortValue = r => r.At,
        },
        new GridColumn<CommsUndeliverableDto>
        {
            Key = "fix", Label = "", Width = "140px", Sortable = false, Groupable = false,
            Value = _ => "",
            Render = r => r.State != CommsUndeliverableState.ToFix ? __b => { } : __b =>
            {
                __b.OpenElement(0, "button");
                __b.AddAttribute(1, "type", "button");
                __b.AddAttribute(2, "class", "cm-fix");
                __b.AddAttribute(3, "title", FixTitle(r));
                __b.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Fix(r)));
                // Stops the click reaching the row, so pressing the button does not also trigger
                // the row's own click handling.
                __b.AddEventStopPropagationAttribute(5, "onclick", true);
                __b.AddContent(6, "Fix on profile");
                __b.CloseElement();
            },
        },
        GridColumn<CommsUndeliverableDto>.RecordId(r => r.MessageId, "ID", true),
    ];

    /// <summary>What the cell beneath the problem says, because the group header is the count.</summary>
    static string? Note(CommsUndeliverableDto r)
    {
        // The count appears only when the same recipient failed more than once, e.g. Times 3 gives
        // "3 did not arrive"; a single failure adds nothing.
        var which = r.Times > 1 ? $"{r.Times:N0} did not arrive" : null;
        var state = r.State switch
        {
            CommsUndeliverableState.Sorted => r.SortedNote,
            CommsUndeliverableState.Cleared => ClearedTile + (string.IsNullOrEmpty(r.ClearedBy) ? "" : " by " + r.ClearedBy)
                + (r.ClearedAt is { } at ? ", " + CommsCentreRules.Stamp(at) : ""),
            _ => null,
        };
        // Blank parts are dropped so there is no stray separator; with neither part the cell has
        // no note at all.
        var parts = new string?[] { which, state }
            .Where(p => !string.IsNullOrWhiteSpace(p)).ToList();
        return parts.Count == 0 ? null : string.Join(" · ", parts);
    }

    IReadOnlyList<GridMenuItem> ActionsFor(CommsUndeliverableDto r)
    {
        // Two different acts, each stated as itself.
        if (r.State == CommsUndeliverableState.Cleared)
        {
            return
            [
                new("Put back in the list", () => InvokeAsync(() => ClearAsync(r, cleared: false))),
            ];
        }
        if (r.State == CommsUndeliverableState.Sorted)
        {
            // There is nothing to clear on a finding the server has already attributed.
            return [new("Open the profile", () => Fix(r))];
        }
        return
        [
            new("Fix on profile", () => Fix(r)),
            new("Clear from the list", () => InvokeAsync(() => ClearAsync(r, cleared: true))),
        ];
    }

    IReadOnlyList<GridColumn<CommsUndeliverableDto>>? _cols;

    async Task ClearAsync(CommsUndeliverableDto r, bool cleared)
    {
        // One change at a time: a second click while a clear is in flight is dropped rather than
        // queued, and the flag is reset only in the finally below.
        if (_changing) return;
        _changing = true;
        _action = null;
        try
        {
            // A single-id request; the same call with Cleared false restores the row.
            var result = await Api.ClearCommsUndeliverableAsync(new ClearUndeliverableRequest
            {
                MessageIds = new() { r.MessageId },
                Cleared = cleared,
            });
            if (result.Ok)
            {
                _action = cleared
                    ? r.Name + " was cleared from the list. It is under Cleared, and can be put back from its ⋯."
                    : r.Name + " was put back in the list.";
                // The list is reloaded before the parent is told, so the parent's count follows a
                // grid that already shows the change.
                await LoadAsync();
                // The same shape as a sorted or abandoned row, so the card's count agrees with
                // this grid without reading the same endpoint twice.
                await OnChanged.InvokeAsync();
            }
            else
            {
                // A refused change is reported with the server's own wording, and nothing is
                // reloaded.
                _action = result.Problem;
            }
        }
        catch (Exception e)
        {
            // The message says nothing changed before giving the reason, so a failed put-back is
            // not read as a partial one.
            _action = (cleared ? "Nothing was cleared. " : "Nothing was put back. ") + e.ToUserMessage();
        }
        finally
        {
            _changing = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Unregisters from the freshness tracker so a later push does not call back into a removed
    /// pane.
    /// </summary>
    public void Dispose() => _freshnessSource?.Dispose();

    [Inject] NavigationManager Nav { get; set; } = null!;
    [Inject] IRaldalioApiClient Api { get; set; } = null!;
    [Inject] IServiceProvider Provider { get; set; } = null!;
}
