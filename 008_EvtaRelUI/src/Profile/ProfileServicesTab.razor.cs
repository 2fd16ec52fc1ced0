/*
 * Shows one service line of a client at a time as a document grid, with the line picked from the
 * shared chip bar passed in through Services. OnParametersSetAsync decides which line to select.
 * SelectAsync reads that line's detail through the shared kept store, caches it in _details, and
 * builds the rows and continuity cover. It then reads the line's overlaps to flag rows that can be
 * resolved. After every await in that path the code checks that the same line is still selected,
 * so a slow read for an earlier pick never overwrites a later one. Resolving an overlap posts the
 * choice, then either asks the host to reload or drops the line from the cache and reads it again.
 */
namespace EvtaRel.UI.Profile;

using System.Globalization;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Services;

/// <summary>
/// A single worklist here, not one empty state per service. Of all the read only surfaces this is the
/// only one built out as a grid, and the pattern is set deliberately: the chip bar above it is picked and
/// not counted, so nothing the user reads is counted twice, and it shows identity where
/// <c>/clients/{id}/services</c> shows the service. The mockup's bento badges, cover verdict strip,
/// header Add and top bands are not built and are said so on the README rather than faked.
/// </summary>
public partial class ProfileServicesTab : ComponentBase
{
    /// <summary>A line a colleague archived between the chip bar loading and this one being picked.</summary>
    private sealed class LineGone : Exception;

    /// <summary>
    /// The screens' shared in memory fetch store. <c>KeptScreens.Key</c> is already namespaced by the
    /// context's shared state key (the organisation), so two organisations never read each other's
    /// documents and a line that reopens the same organisation's instant.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    /// <summary>
    /// Created on first use of Kept and reused for the component's lifetime.
    /// </summary>
    private KeptLoad? _kept;

    [Parameter, EditorRequired] public ProfileServices Services { get; set; } = null!;
    /// <summary>
    /// Only feeds FirstName, which keeps the first space-separated word.
    /// </summary>
    [Parameter] public string? ClientName { get; set; }
    [Parameter] public string? ClientNhi { get; set; }
    [Parameter] public bool ClientIsTerminated { get; set; }

    /// <summary>The line a deep link named, the list the overview's service grid opens spread among.</summary>
    [Parameter] public int? InitialLineId { get; set; }

    /// <summary>One agreement drilled to from the overview's grid, opened once then handed over.</summary>
    [Parameter] public AgreementOpen? InitialAgreement { get; set; }
    /// <summary>
    /// The agreement instance last adopted from InitialAgreement; compared by reference, so only a
    /// new instance opens the agreement again.
    /// </summary>
    private AgreementOpen? _initialTaken;

    [CascadingParameter] public ProfileContext Ctx { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private System.IServiceProvider Provider { get; set; } = null!;

    /// <summary>
    /// Detail already read per line id, so re-picking a line skips the fetch. It is cleared when
    /// the client changes or new summaries arrive, and one entry is removed after a local resolve.
    /// </summary>
    private readonly Dictionary<int, ServiceLineDetailDto> _details = [];
    /// <summary>
    /// The chip currently shown; async work compares its LineId before writing, to drop results for
    /// a line the user has left.
    /// </summary>
    private ServiceLineChip? _selected;
    /// <summary>
    /// Rows bound to the grid; reset to empty before each read and on every failure, so an error
    /// never shows another line's documents.
    /// </summary>
    private List<ServiceDocumentRow> _rows = [];
    /// <summary>
    /// Non-null switches FailureContent on; cleared at the start of each selection.
    /// </summary>
    private string? _docsFailure;

    // The line's flags, held from its own read. The cover reads every document, so it is agreed here too
    // rather than with overlaps held across the whole client.
    private IReadOnlyList<ContinuityProblem> _cover = [];

    // A dispute is resolved in place on the one page that carries a Documents grant. /clients is a PIN
    // whose ViewClientServices does not carry one, so its overlap row stays read only rather than
    // opening a dead button.
    private IReadOnlyList<ServiceOverlapDto> _overlaps = [];
    /// <summary>
    /// Overlap pairs keyed by row id, as built by ServiceOverlapWords.ByEarlier. Both OpenRow and
    /// the status cell look rows up here.
    /// </summary>
    private IReadOnlyDictionary<int, ServiceOverlapDto> _flags = new Dictionary<int, ServiceOverlapDto>();
    /// <summary>
    /// The pair whose resolve dialog is open; null means no dialog.
    /// </summary>
    private ServiceOverlapDto? _resolving;
    /// <summary>
    /// True while the resolve request is in flight; CloseResolve refuses to close the dialog during
    /// it.
    /// </summary>
    private bool _resolveBusy;
    private string? _resolveError;

    // The ribbon's End service trigger is the disclosure, not the first ending wearing the trigger's
    // class and staring at the user as the button.
    private bool _endOpen;

    // The client whose lines are held; a new client starts the selection over.
    private int _boundClient;
    /// <summary>
    /// Rebuilt only by EnsureColumns when the shape differs from _columnsFor, so the same list
    /// instance survives re-selection of lines with an equal shape.
    /// </summary>
    private List<GridColumn<ServiceDocumentRow>> _columns = [];
    private AuthorisationShape? _columnsFor;

    // A NHILookup-less path, but the same load-shed the transactions tab honours: a late read must not
    // resurface a spinner after the user has read past it.
    private GridLoading? _loading;

    /// <summary>A data split only, but it states the choice the user actually makes, and "Services" folds two (CLAUDE rule 7).</summary>
    private static readonly GridSort _initialSort = new("period", Descending: true);

    /// <summary>
    /// Null when there is no failure, which lets the grid fall back to its normal content.
    /// Otherwise it renders DsStateInlineError with the message and a Try again button wired to
    /// RetryAsync.
    /// </summary>
    private RenderFragment? FailureContent => _docsFailure is null ? null : builder =>
    {
        RenderFragment retry = content =>
        {
            content.OpenElement(0, "button");
            content.AddAttribute(1, "class", "pctl");
            content.AddAttribute(2, "type", "button");
            content.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RetryAsync));
            content.AddContent(4, "Try again");
            content.CloseElement();
        };

        builder.OpenComponent<DsStateInlineError>(0);
        builder.AddComponentParameter(1, "Title", "The documents did not load");
        builder.AddComponentParameter(2, "Message", _docsFailure);
        builder.AddComponentParameter(3, "ChildContent", retry);
        builder.CloseComponent();
    };
    /// <summary>
    /// Null until the selected line's detail is in _details, so the hold is unknown while the first
    /// read is still loading.
    /// </summary>
    private ServiceLineHoldDto? SelectedHold =>
        _selected is not null && _details.TryGetValue(_selected.LineId, out var d)
            ? ServiceHoldRules.Active(d.Holds)
            : null;

    /// <summary>No progress note reads the record while a hold is open (<c>d5ecde4</c>), so a note has no
    /// date here to pin; the Joined Agreement View carries no agreement's lines, so it has none to name.</summary>
    private string AgreementLineLabel =>
        _selected is null ? string.Empty : $"{_selected.Service} · {_selected.Code} · {_selected.Period}";

    /// <summary>
    /// Setting _agreement is enough to open it; CloseAgreement clears it again.
    /// </summary>
    private void OpenAgreement(AgreementOpen open) => _agreement = open;

    private AgreementOpen? _agreement;

    /// <summary>
    /// Re-selecting the current line recomputes rows from the cached detail and fetches the
    /// overlaps again, so the grid reflects anything changed while the agreement was open.
    /// </summary>
    private async Task CloseAgreement()
    {
        _agreement = null;
        if (_selected is { } keep) await SelectAsync(keep);
    }

    /// <summary>A chip from the shared bar, keyed by its line id. A line gone since the bar loaded is ignored.</summary>
    private async Task PickLineAsync(string key)
    {
        // Chip keys are line ids written with the invariant culture, so the comparison does not
        // depend on the user's locale.
        var chip = Services.Lines.FirstOrDefault(l =>
            l.LineId.ToString(CultureInfo.InvariantCulture) == key);
        // Picking the line already shown does nothing, which avoids a needless re-read of its
        // overlaps.
        if (chip is not null && chip.LineId != _selected?.LineId) await SelectAsync(chip);
    }

    /// <summary>The delivering service back to the front.</summary>
    private async Task BackToLiveAsync()
    {
        // Does nothing when the client has no live line.
        if (Services.LiveLines.FirstOrDefault() is { } live) await SelectAsync(live);
    }

    /// <summary>
    /// The agreement is adopted before the client check so a deep-linked agreement opens whichever
    /// branch runs below.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // The agreement pressed through from the overview's grid, taken once and never again: Back
        // clears IT, and this parameter still holding the old agreement reopens it (CLAUDE rule 4).
        if (InitialAgreement is not null && !ReferenceEquals(InitialAgreement, _initialTaken))
        {
            _initialTaken = InitialAgreement;
            _agreement = InitialAgreement;
        }

        // Same client: if the chosen line still exists, the cache is emptied and that line is
        // selected again, forcing a fresh read. If it has vanished, control falls through and the
        // line is chosen as for a new client.
        if (_boundClient == Services.ClientId)
        {
            // A refresh hands new summaries down around the same client; keep the chosen line's documents.
            if (_selected is { } kept && Services.Lines.Any(l => l.LineId == kept.LineId))
            {
                _details.Clear();
                await SelectAsync(Services.Lines.First(l => l.LineId == kept.LineId));
                return;
            }
        }

        // A different client: the old cache belongs to someone else, so it is dropped before any
        // line is chosen.
        _boundClient = Services.ClientId;
        _details.Clear();

        if (InitialLineId is { } wanted
            && Services.Lines.FirstOrDefault(l => l.LineId == wanted) is { } chip) await SelectAsync(chip);

        else if (Services.Lines.Count > 0) await SelectAsync(Services.Lines[0]);

        else
        {
            // No lines at all: nothing is selected and the grid is empty.
            _selected = null;
            _rows = [];
        }
    }

    /// <summary>
    /// Escape closes the End service menu; other keys leave it as it is.
    /// </summary>
    private void OnEndMenuKey(KeyboardEventArgs e)
    {
        if (e.Key == "Escape") _endOpen = false;
    }

    /// <summary>
    /// Everything that belonged to the previous line is cleared first, so no flag or cover item
    /// from it can remain beside the new rows.
    /// </summary>
    private async Task SelectAsync(ServiceLineChip chip)
    {
        _endOpen = false;
        _selected = chip;
        _docsFailure = null;
        _cover = [];
        _overlaps = [];
        _flags = new Dictionary<int, ServiceOverlapDto>();

        // The header runs finer than the shape of this one line, so it is agreed from the STORED shape,
        // which is what bound the column and not the block's own resolved width (its header floats past
        // both ends, so a column still held upstream could leave that width out of agreement and the
        // headers drifting off their cells with nothing to say why). Built once per shape rather than per
        // selection, so re-picking a line changes nothing and the grid keeps the focus Back handed it.
        EnsureColumns(chip.Shape);

        if (!_details.TryGetValue(chip.LineId, out var detail))
        {
            // The line's own read, not the whole client: a client with NASC and direct care must not sit
            // behind a block that answers no line by name, and the spinner answers the same thing too
            // (CLAUDE rule 2.5), so the grid shows itself here rather than behind the block's spinner.
            // Keyed too: coming back to a line already read is its draft instant, and its error paints
            // through the grid's own failure callout with a Try again the pane owns (CLAUDE rule 4).
            _loading = new GridLoading("Loading this line's documents", null);
            _rows = [];
            StateHasChanged();
            try
            {
                ServiceLineDetailDto? read = null;
                // The key is scoped to the client plus the line id. A null answer from the API
                // becomes LineGone, which ends the selection quietly with an empty grid instead of
                // showing an error.
                await Kept.RunAsync(
                    KeptScreens.Key($"{KeptKeys.Person(Services.ClientId)}service-line", chip.LineId),
                    async () => await Api.GetServiceLineByIdAsync(chip.LineId) ?? throw new LineGone(),
                    d =>
                    {
                        read = d;
                        // The callback may run after the user has moved on; it then leaves the
                        // newer line's rows alone.
                        if (_selected?.LineId != chip.LineId) return;
                        _rows = ProfileServices.Documents(d, chip.UsesFunding, DateTime.Today);
                        _cover = AuthorisationContinuity.Audit(d.Documents, d.Holds);
                    },
                    () => { _loading = null; StateHasChanged(); });
                // If RunAsync returns without handing over a document, the grid stays empty and
                // nothing is cached.
                if (read is null) { _rows = []; return; }
                detail = read;
                _details[chip.LineId] = detail;
            }
            catch (LineGone)
            {
                _rows = [];
                return;
            }
            catch (Exception ex)
            {
                _docsFailure = ex.ToUserMessage();
                _rows = [];
                return;
            }
            finally { _loading = null; }
        }

        // Guards the cached path too: another SelectAsync may have started while the read above
        // was awaited.
        if (_selected?.LineId != chip.LineId) return;

        _rows = ProfileServices.Documents(detail, chip.UsesFunding, DateTime.Today);
        _cover = AuthorisationContinuity.Audit(detail.Documents, detail.Holds);

        // Overlaps are the service block's own query, so a failure there darkens this tab when the legacy
        // one drew its Services (CLAUDE rule 2.5): it costs the flags, not the documents or the cover.
        try
        {
            // Runs after the rows are set, so a failure here costs only the flags; the catch below
            // swallows it and the grid keeps its documents.
            var overlaps = await Api.GetServiceLineOverlapsAsync(chip.LineId);
            // If the user has moved on, the overlaps and DocumentsLoaded are skipped for this
            // line.
            if (_selected?.LineId != chip.LineId) return;

            _overlaps = overlaps;
            _flags = ServiceOverlapWords.ByEarlier(overlaps);

            // A line's overlaps leave the cover once its flags are read. Resolving
            // narrows both sides to Current, so a pair that disputed because each side's Expired included
            // the other - exactly the pair the old scan never flagged - is a pair the re-read stops
            // warning about. The row's wording says so outright, and a strip still being read out roughly
            // seven lines after a resolution would contradict it.
            _cover = _cover.Where(c => c.Kind == ContinuityProblemKind.Gap).ToList();
        }
        catch
        {
            // No flags and no strip: the documents are whole on their own (CLAUDE rule 2.5).
        }

        // Tell the host which line's documents are in hand, once, for the attention where' footer's "N in
        // picture". The delivering line's documents are the same rows the overview's shared pane reads, so
        // agreeing them changes no count and no account: it pays the host the read its own worklist begun.
        // Wired only by the overview's packed host; at /clients it is null and nothing is consulted.
        Ctx.DocumentsLoaded?.Invoke(chip.LineId, detail);
    }

    /// <summary>
    /// Resolves in place what <c>/clients/{id}/services</c> resolves in a modal it routes off to: the
    /// overview's grid holds a Documents grant, so it resolves too, and the pair's verdict reads back as
    /// an ordinary document row. A pair nobody may decide - one hol never resolves from either side, and
    /// the holder's own kind needs CanManageServices - reads rather than opening a dialog that would
    /// only refuse.
    /// </summary>
    private void OpenRow(ServiceDocumentRow row)
    {
        // Resolve opens only when the row is one side of a pair, the context allows editing, and
        // the pair offers at least one outcome for the user's grants. Otherwise the row opens as a
        // plain authorisation view.
        if (_flags.TryGetValue(row.Id, out var pair) && Ctx.CanEdit
            && ServiceOverlapWords.OffersAny(pair, Ctx.CanAddAuthorisation, Ctx.CanManageServices))
        {
            _resolveError = null;
            _resolving = pair;
            return;
        }

        Ctx.Edit($"view:authorisation:{row.Id}");
    }

    /// <summary>
    /// Null both for a null id and for an id not among the current rows.
    /// </summary>
    private ServiceDocumentRow? RowOf(int? id) =>
        id is { } wanted ? _rows.FirstOrDefault(r => r.Id == wanted) : null;

    /// <summary>The pair's figure for one side, in the line's own title: what answers its columns.</summary>
    private string Figure(ServiceDocumentRow? row)
    {
        if (row is null || _selected is null) return string.Empty;
        // The pair's figure follows the first column present: allocation, then hours, then band. A
        // shape with hours and band but no allocation shows row.Hours.
        return _selected.Shape.Allocation ? row.Allocation : _selected.Shape.Hours ? row.Hours : row.Band;
    }

    /// <summary>The client's first name only, and neither label nor value is a pronoun.</summary>
    private string? FirstName => ClientName?.Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault();

    /// <summary>
    /// Closing is ignored while a resolve is in flight, so a late answer cannot land after the
    /// dialog has been dismissed.
    /// </summary>
    private void CloseResolve()
    {
        if (_resolveBusy) return;
        _resolving = null;
        _resolveError = null;
    }

    private async Task ResolveAsync((ServiceOverlapOutcome Outcome, ServiceOverlapKeepReason? Reason) choice)
    {
        // Both a pair and a selected line are needed; without either the call returns before any
        // request is sent.
        if (_resolving is not { } pair || _selected is not { } chip) return;
        _resolveBusy = true;
        _resolveError = null;
        try
        {
            // The earlier document is addressed in the route and the later one travels in the
            // body, matching how ServiceOverlapDto names the pair.
            await Api.ResolveServiceOverlapAsync(pair.EarlierDocumentId, new ResolveServiceOverlapRequest
            {
                LaterDocumentId = pair.LaterDocumentId,
                Outcome = choice.Outcome,
                Reason = choice.Reason,
            });
        }
        catch (Exception ex)
        {
            // On failure the dialog stays open with the message, and busy is cleared so the user
            // can retry or close.
            _resolveError = ex.ToUserMessage();
            _resolveBusy = false;
            return;
        }

        _resolveBusy = false;
        _resolving = null;

        // The packed host reads the whole client, so Reload reads every line and every social care
        // service's services off the server. The standalone page carries no Reload and re-reads this
        // one line here instead.
        if (Ctx.Reload is { } reload) await reload();
        else
        {
            // Removing the cache entry is what makes SelectAsync fetch again; without it the stale
            // detail would be redrawn.
            _details.Remove(chip.LineId);
            await SelectAsync(chip);
        }
    }

    /// <summary>
    /// With the failed line never cached, selecting it again repeats the read; with nothing
    /// selected there is nothing to retry.
    /// </summary>
    private Task RetryAsync() => _selected is { } chip ? SelectAsync(chip) : Task.CompletedTask;

    private void EditLine()
    {
        // Does nothing when no line is selected.
        if (_selected is not null) Ctx.Edit($"serviceline:{_selected.LineId}");
    }

    /// <summary>
    /// The flexible columns a line's shape calls for, built once per shape. Band is named first:
    /// it is what a colleague recites. Allocation, not ceiling: NEXT's funding fields say
    /// ceiling and the user reads "Annual allocation".
    /// </summary>
    private void EnsureColumns(AuthorisationShape shape)
    {
        // Uses the shape type's == to compare with the last shape built; an equal shape returns
        // early and leaves the columns untouched.
        if (_columnsFor == shape) return;
        _columnsFor = shape;

        // The three optional columns are built every time but added only when the shape asks for
        // them.
        var band = new GridColumn<ServiceDocumentRow>
        {
            Key = "band",
            Label = "Residential band",
            Width = "176px",
            Value = r => r.Band,
            Sub = r => r.BandSub,
            SortValue = r => r.BandSort,
            Noun = "band",
        };
        var hours = new GridColumn<ServiceDocumentRow>
        {
            Key = "hours",
            Label = "Weekly hours",
            Width = "124px",
            Value = r => r.Hours,
            Sub = r => r.Coordination,
            Align = "end",
            Mono = true,
            Tone = "muted",
            SortValue = r => r.HoursSort,
            SortLabels = ("fewest first", "most first"),
            Noun = "weekly hours",
        };
        var allocation = new GridColumn<ServiceDocumentRow>
        {
            Key = "allocation",
            Label = "Annual allocation",
            Width = "124px",
            Value = r => r.Allocation,
            Sub = r => r.AllocationSub,
            Align = "end",
            Mono = true,
            SortValue = r => r.AllocationSort,
            SortLabels = ("smallest first", "largest first"),
            Noun = "annual allocation",
        };

        var columns = new List<GridColumn<ServiceDocumentRow>>();
        // These added columns land after Received and before Status. A shape with only Hours
        // yields Document, Period, Received, Weekly hours, Status, then the record id.
        if (shape.Band) columns.Add(band);
        if (shape.Hours) columns.Add(hours);
        if (shape.Allocation) columns.Add(allocation);

        // Source order above; science before dates when recited before asked.
        _columns =
        [
            new GridColumn<ServiceDocumentRow>
            {
                // Document and Status are the only columns offered as filters and groupings, each
                // with its own filter section.
                Key = "document",
                FilterSection = "What",
                Label = "Document",
                Width = "minmax(142px,1.1fr)",
                Value = r => r.Document,
                Sub = r => r.DocumentTypeSub,
                Filter = true,
                Groupable = true,
                Noun = "document type",
                AllLabel = "Any documents",
                // Document naming the act it records, type beneath it, read-only mono (mockup .svc-doc).
                Render = row => builder =>
                {
                    // The notes ride on the title attribute as a tooltip; the type line is drawn
                    // only when it has text.
                    builder.OpenElement(0, "span");
                    builder.AddAttribute(1, "class", "svc-doc");
                    builder.AddAttribute(2, "title", row.Notes);
                    builder.OpenElement(3, "span");
                    builder.AddAttribute(4, "class", "dsg-v");
                    builder.AddContent(5, row.Document);
                    builder.CloseElement();
                    if (!string.IsNullOrEmpty(row.DocumentTypeSub))
                    {
                        builder.OpenElement(6, "span");
                        builder.AddAttribute(7, "class", "dsg-k");
                        builder.AddContent(8, row.DocumentTypeSub);
                        builder.CloseElement();
                    }
                    builder.CloseElement();
                },
            },
            new GridColumn<ServiceDocumentRow>
            {
                Key = "period",
                Label = "Period",
                Width = "minmax(172px,1.2fr)",
                Value = r => r.Period,
                Sub = r => r.PeriodSub,
                Mono = true,
                Tone = "muted",
                SortValue = r => r.PeriodSort,
                Noun = "period",
            },
            new GridColumn<ServiceDocumentRow>
            {
                Key = "received",
                Label = "Received",
                Width = "100px",
                Value = r => r.Received,
                Mono = true,
                Tone = "muted",
                SortValue = r => r.ReceivedSort,
                Noun = "received date",
            },
        ];
        // Added after the three fixed columns, which keeps the shape-driven ones in the middle of
        // the grid.
        _columns.AddRange(columns);
        _columns.Add(new GridColumn<ServiceDocumentRow>
        {
            Key = "status",
            FilterSection = "Status",
            Label = "Status",
            Width = "124px",
            Value = r => r.Status,
            Sub = r => r.Hanging,
            Filter = true,
            Groupable = true,
            Noun = "status",
            AllLabel = "Any status",

            // A Resolved agreement where an Awaiting agreement no client has met: the client's own
            // document, so it reads as theirs (mockup .svc-stat).
            Render = row => builder =>
            {
                builder.OpenElement(0, "span");
                builder.AddAttribute(1, "class", "svc-stat");
                builder.OpenElement(2, "span");
                builder.AddAttribute(3, "class", "dstat");
                // ToneKey goes out as data-s so styling can colour the status without parsing its
                // text.
                builder.AddAttribute(4, "data-s", row.ToneKey);
                builder.AddContent(5, row.Status);
                builder.CloseElement();
                if (!string.IsNullOrEmpty(row.Hanging))
                {
                    builder.OpenElement(6, "span");
                    builder.AddAttribute(7, "class", "dsg-k");
                    builder.AddContent(8, row.Hanging);
                    builder.CloseElement();
                }
                // Rows that are one side of an overlap pair get the flag wording inside the status
                // cell, which is also where OpenRow finds the pair.
                if (_flags.TryGetValue(row.Id, out var pair))
                {
                    builder.OpenElement(9, "span");
                    builder.AddAttribute(10, "class", "svc-ovf");
                    builder.AddContent(11, ServiceOverlapWords.Flag(pair));
                    builder.CloseElement();
                }
                builder.CloseElement();
            },
        });
        // The record id column always comes last, whatever the shape.
        _columns.Add(GridColumn<ServiceDocumentRow>.RecordId(r => r.Id));
    }
}
