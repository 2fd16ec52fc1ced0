/*
 * Runs the agreement templates screen: a list of templates grouped by service type beside a card
 * for the open one, with its head, details peer, version band, history, section outline and a
 * document preview. LoadAsync fills the list and opens a template through OpenAsync. Each write
 * goes through the API client and then AfterWriteAsync, which reloads the list, reopens the same
 * template and raises OnChanged. The open template is held in _record. Selection, clause draft,
 * heading edit, drag and focus each have their own fields, and OpenAsync resets some of them, so
 * the methods that write restore the selection after the reload. HoldsTyping reports unsaved
 * typing to the editor registry, and the freshness tracker's pill calls ReloadAsync.
 */
using EvtaRel.UI.Components;

namespace EvtaRel.UI.Agreements;

using EvtaRel.UI.Profile.Agreements;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Agreements;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

/// <summary>
/// The agreement templates screen of the agreements register. Each template is an ordered
/// outline of clauses and of the sections that print the client's own plan. A saved change
/// writes a draft, which is published to be used.
/// </summary>
public class TemplatesPane : ComponentBase, IDisposable
{
    [Inject] private EditorRegistry Editors { get; set; } = default!;
    /// <summary>
    /// Begin hands back a status for one save. Each caller reports SucceededAsync or FailedAsync on
    /// it, and a using declaration disposes it when the method returns.
    /// </summary>
    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    /// <summary>
    /// Gates every editing control on the screen, read through _canAuthor. Without it the templates
    /// and their previews still show, but Details, Copy, Archive, the primary button, insertion,
    /// moving, print edits and the wording and heading links are never drawn or stay disabled.
    /// </summary>
    [Parameter] public bool CanAuthor { get; set; }
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;
    /// <summary>
    /// Built on first use from the service provider and then cached in _kept, so later reads reuse
    /// the same instance.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);
    /// <summary>
    /// Receives the listed row count and the archived count after each successful load, and (null,
    /// null) when the list failed, so the register can show that the counts are unknown.
    /// </summary>
    [Parameter] public EventCallback<(int? Total, int? Excluded)> CountChanged { get; set; }

    /// <summary>Tells the register the templates changed.</summary>
    [Parameter] public EventCallback OnChanged { get; set; }

    /// <summary>Opens a clause in the library pane, for editing its own wording.</summary>
    [Parameter] public EventCallback<int?> OnOpenClause { get; set; }

    /// <summary>
    /// _rows keeps the order the API returned. _groups holds the same rows grouped by
    /// ServiceTypeName, and GroupBy keeps the groups in the order their keys first appear.
    /// </summary>
    private List<SaTemplateListDto> _rows = new();
    private List<IGrouping<string, SaTemplateListDto>> _groups = [];
    /// <summary>
    /// The clause wording being edited. _draftWas holds the text it started from, and HoldsTyping
    /// compares the two.
    /// </summary>
    private string _draft = string.Empty;

    private KeptLoad? _kept;
    private SaTemplateDetailDto? _record;
    /// <summary>
    /// The id of the open template, kept apart from _record. A failed read clears _record but
    /// leaves the id, so a later reload can try that template again.
    /// </summary>
    private int? _openId;
    /// <summary>
    /// Id of the selected section, or null when the open template has no sections. Rendering marks
    /// it with data-on, and it drives the roving tabindex.
    /// </summary>
    private int? _selected;
    private bool _detailsOpen;
    /// <summary>
    /// Working copies of the template's service type and agreement type while the details peer is
    /// open. OpenDetails seeds them and SaveDetailsAsync sends them.
    /// </summary>
    private int _dServiceType;
    private int _dAgreementType;
    private bool _showArchived;
    /// <summary>
    /// The number shown on the Archived facet. When it is zero and the archived list is not
    /// showing, the facet is not drawn at all.
    /// </summary>
    private int _archivedCount;
    private bool _history;
    private bool _loading;
    /// <summary>
    /// True while a write is awaited. It goes to the buttons' Busy parameter and disables the print
    /// controls, so a second change cannot start on a section mid-save.
    /// </summary>
    private bool _busy;
    /// <summary>
    /// _listFailure replaces the list body with an error and a retry button. _error shows under the
    /// card for any failed write or template read.
    /// </summary>
    private string? _listFailure;
    private string? _error;
    /// <summary>
    /// Id of the clause section whose wording editor is open. While it is set, Select refuses to
    /// move to any other section.
    /// </summary>
    private int? _editing;
    /// <summary>
    /// Whether the brief panel for drafting with Raldalio is open under the editor. _briefText
    /// holds what was typed there.
    /// </summary>
    private bool _brief;
    /// <summary>
    /// The assist kind in flight, "plain" or "draft", or null when none is. It disables the assist
    /// buttons and switches their labels.
    /// </summary>
    private string? _assisting;
    private string? _suggestion;
    private string? _assistError;
    /// <summary>
    /// Id of the section whose template-only heading is being edited. _heading is the text and
    /// _headingWas the baseline for HoldsTyping.
    /// </summary>
    private int? _headingFor;
    /// <summary>
    /// _dragging is the section picked up and _dropTarget the row last entered. Both are cleared on
    /// drop and on drag end.
    /// </summary>
    private int? _dragging;
    private int? _dropTarget;
    /// <summary>
    /// A section id to focus after the next render. OnAfterRenderAsync consumes it once the row's
    /// element has been captured.
    /// </summary>
    private int? _focusRow;
    private bool _insertOpen;
    /// <summary>
    /// The client the preview resolves against. Null asks for the sample person.
    /// </summary>
    private int? _previewClientId;
    private bool _previewPicker;
    /// <summary>
    /// The section an insert goes before. Null means the end of the outline.
    /// </summary>
    private int? _insertBefore;
    private SaSectionKind? _insertKind;
    private FreshnessSource? _freshnessSource;
    /// <summary>
    /// The handle from Editors.Track, released in Dispose.
    /// </summary>
    private IDisposable? _tracked;

    private bool _canAuthor => CanAuthor;

    /// <summary>What a freshness notice restores, for as long as the screen is on it.</summary>
    [CascadingParameter] public FreshnessTracker? Freshness { get; set; }
    private string _dName = string.Empty;
    private string _draftWas = string.Empty;
    private string _heading = string.Empty;
    private string _headingWas = string.Empty;
    private string _briefText = string.Empty;
    private string _suggestionHeading = string.Empty;
    /// <summary>
    /// Placeholder tokens the last suggestion would drop, shown as a warning under the suggestion.
    /// </summary>
    private List<string> _tokensLost = [];
    /// <summary>
    /// Element references for outline rows, keyed by section id and refilled by each render's
    /// capture, so a focus request can find its row.
    /// </summary>
    private readonly Dictionary<int, ElementReference> _outlineRows = [];

    /// <summary>
    /// Releases the freshness registration and the editor tracking. Either may be null, for example
    /// when no FreshnessTracker ever cascaded.
    /// </summary>
    public void Dispose()
    {
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>Closing the browser window. Abandoned edits have no consumer.</summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// Registers with the editor registry a callback that returns a display name built from the
    /// record's name only while HoldsTyping is true, and null otherwise. When no WindowLifetime
    /// cascades, the default value is passed in place of its Closed value.
    /// </summary>
    protected override void OnInitialized()
    {
        _tracked = Editors.Track(() => HoldsTyping
            ? EditorRegistry.Name("Agreement template", _record?.Name) : null,
            Lifetime?.Closed ?? default);
    }

    /// <summary>
    /// True while any of three edits differs from its starting point. The first is the details
    /// peer, against the record's name and types. The second is the clause editor, against
    /// _draftWas, or an open brief holding non-blank text. The third is the heading input, against
    /// _headingWas. For example, changing the service type from 2 to 3 makes it true, and changing
    /// it back to 2 makes it false again. A brief of only spaces does not count.
    /// </summary>
    private bool HoldsTyping =>
        (_detailsOpen && _record is { } r && (_dName != r.Name
            || _dServiceType != r.ServiceTypeId || _dAgreementType != r.AgreementType))
        || (_editing is not null && (_draft != _draftWas
            || (_brief && _briefText.Trim().Length > 0)))
        || (_headingFor is not null && _heading != _headingWas);
    /// <summary>
    /// OnParametersSet runs on every parameter change. The ??= registers with the tracker once, and
    /// keeps retrying on later renders until a tracker has cascaded.
    /// </summary>
    protected override void OnParametersSet()
    {
        _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);
    }

    /// <summary>The message bar's pill: this screen's reads fetch again and it redraws.</summary>
    private async Task RefreshForPillAsync()
    {
        await ReloadAsync();
        // The pill may call in from outside the component's render context, so the redraw is
        // marshalled through InvokeAsync.
        await InvokeAsync(StateHasChanged);
    }

    protected override async Task OnInitializedAsync()
    {
        // The first list load. Through LoadAsync it also opens the first template.
        await LoadAsync();
    }

    /// <summary>
    /// Re-reads the list and the open template.
    /// </summary>
    public async Task ReloadAsync()
    {
        // LoadAsync reopens the open template only when that template has left the list. This read
        // then refetches whichever template is open afterwards, so a still-listed template's
        // record is refreshed as well.
        await LoadAsync();
        if (_openId is { } id)
        {
            await OpenAsync(id);
        }
    }

    private async Task LoadAsync()
    {
        // Shows the loading state before the first await, so the list body switches to its spinner
        // straight away.
        _loading = true;
        _listFailure = null;
        StateHasChanged();
        try
        {
            // The key includes _showArchived, so the archived list and the in-use list run under
            // different keys. The arguments are the fetch, the step that applies its result to the
            // fields, a callback that clears _loading and redraws, and null.
            await Kept.RunAsync(KeptScreens.Key("agreements.templates", _showArchived),
                async () =>
                {
                    var rows = await Api.GetAgreementTemplatesAsync(_showArchived);
                    // The count alongside the list: the whole library, archived or not.
                    var archived = _showArchived
                        ? rows.Count
                        : (await Api.GetAgreementTemplatesAsync(true)).Count;
                    return new ListRead(rows, archived);
                },
                read => { _rows = read.Rows; _groups = _rows.GroupBy(r => r.ServiceTypeName).ToList(); _archivedCount = read.Archived; },
                () => { _loading = false; StateHasChanged(); },
                null);
            // Tells the freshness source that a load has completed.
            _freshnessSource?.Loaded();
            await CountChanged.InvokeAsync((_rows.Count, _archivedCount));
            // Opens the first row when nothing is open, or when the open template is no longer
            // listed. For example, after archiving while the in-use list shows, _openId is null
            // and the first remaining template opens. A template still in the list is left as it
            // is.
            if (_rows.Count > 0 && (_openId is not { } open || !_rows.Any(r => r.Id == open)))
            {
                await OpenAsync(_rows[0].Id);
            }
            else if (_rows.Count == 0)
            {
                // An empty list leaves nothing to show, so the card falls back to its empty state.
                _record = null;
            }
        }
        catch (Exception ex)
        {
            // A failed read empties the list and groups, so no stale rows stay clickable under the
            // error.
            _rows = [];
            _groups = [];
            _listFailure = ex.ToUserMessage();
            await CountChanged.InvokeAsync((null, null));
        }
        finally
        {
            // Cleared here as well as in the completion callback, so the spinner stops on the
            // failure path too.
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The fetch's result: the rows to list and the count for the Archived facet.
    /// </summary>
    private sealed record ListRead(List<SaTemplateListDto> Rows, int Archived);

    /// <summary>
    /// Reads one template, or a specific version of it, previewed for the picked client
    /// when there is one; otherwise for the sample person.
    /// </summary>
    private async Task OpenAsync(int templateId, int? versionId = null)
    {
        // Clears any earlier error. The details peer closes only when a different template is
        // opened, so reopening the same one after a write leaves it as it was.
        _error = null;
        if (_openId != templateId)
        {
            _detailsOpen = false;
        }
        _openId = templateId;
        // Any clause draft and heading edit are dropped, because they refer to sections of the
        // record about to be replaced.
        CancelEdit();
        _headingFor = null;
        try
        {
            // The version id and the preview client id are passed as they are. A null preview
            // client asks for the sample person.
            _record = await Api.GetAgreementTemplateAsync(templateId, versionId, _previewClientId);
            // Selection goes back to the first section each time. The methods that write set
            // _selected again afterwards, and PreviewForAsync restores it where the section still
            // exists.
            _selected = _record?.Sections.FirstOrDefault()?.Id;
        }
        catch (Exception ex)
        {
            // With the record cleared, the card shows its empty state and the error sits under it.
            _record = null;
            _error = ex.ToUserMessage();
        }
        StateHasChanged();
    }

    /// <summary>
    /// Only has an effect while a template is open. The history's Read button calls it with that
    /// version's id.
    /// </summary>
    private Task OpenVersionAsync(int versionId)
        => _openId is { } id ? OpenAsync(id, versionId) : Task.CompletedTask;

    /// <summary>
    /// Clearing _openId makes LoadAsync open the first row of the newly shown list, rather than
    /// keep a template from the other list.
    /// </summary>
    private async Task ToggleArchivedAsync()
    {
        _showArchived = !_showArchived;
        _openId = null;
        await LoadAsync();
    }

    /// <summary>
    /// While a clause's words are being edited, clicks and arrow keys on any other section are
    /// ignored, so the editor cannot be left behind unsaved. The edited section itself can still be
    /// selected. Selecting also closes any heading edit.
    /// </summary>
    private void Select(int sectionId)
    {
        if (_editing is not null && _editing != sectionId)
        {
            return;
        }
        _selected = sectionId;
        _headingFor = null;
    }

    /// <summary>
    /// One button carrying the template's whole state forward: published becomes a draft,
    /// an unpublished draft is published, an archived template comes back into use.
    /// </summary>
    private async Task PrimaryAsync()
    {
        // Needs both a record and an open id. The order of the checks matters: an archived
        // template is restored first, even when it also holds a draft. Only an active template
        // with a draft is published, and an active one without a draft gets a new draft started.
        if (_record is not { } doc || _openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        try
        {
            if (!doc.IsActive)
            {
                await Api.SetAgreementTemplateArchivedAsync(id, false);
            }
            else if (doc.HasDraft)
            {
                // Publishes with an empty request, so no change note is sent from here.
                await Api.PublishAgreementTemplateAsync(id, new SaPublishRequest());
            }
            else
            {
                await Api.StartAgreementTemplateDraftAsync(id);
            }
            // Reloads and reopens the same template, so the state word, primary label and version
            // band show the new state.
            await AfterWriteAsync(id);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Archives or restores the open template. It clears _openId and reloads, instead of using
    /// AfterWriteAsync, because an archived template drops out of the in-use list and the first
    /// remaining row then opens.
    /// </summary>
    private async Task SetArchivedAsync(bool archived)
    {
        if (_openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        try
        {
            await Api.SetAgreementTemplateArchivedAsync(id, archived);
            _openId = null;
            await LoadAsync();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Makes a new, untitled template on the first listed service type and opens its details.
    /// </summary>
    public async Task StartNewAsync()
    {
        // The new template takes the service type of the first listed row, falling back to 1 when
        // the list is empty, and agreement type 0.
        var serviceType = _rows.FirstOrDefault()?.ServiceTypeId ?? 1;
        var id = await Api.CreateAgreementTemplateAsync(new SaCreateTemplateRequest
        {
            Name = "Untitled template",
            ServiceTypeId = serviceType,
            AgreementType = 0,
        });
        // Switching to the in-use list makes the new template appear among the loaded rows.
        _showArchived = false;
        await LoadAsync();
        await OpenAsync(id);
        // OpenDetails reads _record, so it has to wait until OpenAsync has loaded the new
        // template.
        OpenDetails();
    }

    /// <summary>Opens the details peer beneath the document head with what the template carries.</summary>
    private void OpenDetails()
    {
        // Seeds the details fields from the loaded record. HoldsTyping then counts any difference
        // from them as unsaved typing.
        if (_record is not { } doc)
        {
            return;
        }
        _dName = doc.Name;
        _dServiceType = doc.ServiceTypeId;
        _dAgreementType = doc.AgreementType;
        _detailsOpen = true;
    }

    /// <summary>
    /// Saves the peer: the name, the service type and the agreement type.
    /// </summary>
    private async Task SaveDetailsAsync()
    {
        // Sends all three details fields together, then closes the peer and reloads, so the head
        // and the list show the new name and types.
        if (_openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        // A using declaration, so the status is disposed when the method returns, after the
        // finally block has run.
        using var status = SaveStatus.Begin("Template details");
        try
        {
            await Api.SetAgreementTemplateDetailsAsync(id, new SaTemplateDetailsRequest
            {
                Name = _dName!,
                ServiceTypeId = _dServiceType,
                AgreementType = _dAgreementType,
            });
            await status.SucceededAsync();
            // Closed before the reload so it is not redrawn with the fields the save just sent.
            _detailsOpen = false;
            await AfterWriteAsync(id);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            // Falls back to a fixed message only if ToUserMessage gave null.
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>Copies the open template top to bottom as a draft and opens the copy's peer.</summary>
    private async Task CopyAsync()
    {
        // The server returns the copy's id. The in-use list is reloaded, the copy is opened, and
        // its details peer opens so it can be renamed straight away.
        if (_openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        using var status = SaveStatus.Begin("Copy the template");
        try
        {
            var copy = await Api.CopyAgreementTemplateAsync(id, new SaCopyTemplateRequest { });
            await status.SucceededAsync();
            _showArchived = false;
            await LoadAsync();
            await OpenAsync(copy);
            // Opens the copy's details before OnChanged is raised, once OpenAsync has filled
            // _record with the copy.
            OpenDetails();
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Saves one print field's tick on the section, showing it at once and reloading after.
    /// </summary>
    private async Task SetPrintAsync(SaTemplateSectionDto sec, string key, bool on)
    {
        // Needs an open template. The request carries the full list of keys that should be on, not
        // just the one that changed.
        if (_openId is not { } id)
        {
            return;
        }
        // Builds that list by taking the changed key's new value and every other option's current
        // value. For example, with A on, B off and C on, ticking B sends [A, B, C], and unticking
        // A sends [B, C] only after B is on, otherwise [C].
        var fields = sec.PrintOptions.Where(o => o.Key == key ? on : o.On).Select(o => o.Key).ToList();
        // Flips the option in the loaded record before the request, so the checkbox shows the
        // change at once.
        foreach (var option in sec.PrintOptions.Where(o => o.Key == key))
        {
            option.On = on;
        }
        _busy = true;
        _error = null;
        try
        {
            await Api.SetAgreementSectionPrintAsync(
                id, sec.Id, new SaSectionPrintRequest { Fields = fields });
            // The reload resets selection to the first section, so the edited section is selected
            // again afterwards.
            await AfterWriteAsync(id);
            _selected = sec.Id;
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            // A failed save still reloads, which replaces the flipped option with what the server
            // holds, and keeps the section selected.
            await AfterWriteAsync(id);
            _selected = sec.Id;
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    private async Task SetPrintsOnAsync(SaTemplateSectionDto sec, ChangeEventArgs e)
    {
        // The select's value arrives as text and is parsed as an int, then cast to
        // SaSectionPrintsOn. A value that does not parse is ignored.
        if (_openId is not { } id || !int.TryParse(e.Value?.ToString(), out var prints))
        {
            return;
        }
        _busy = true;
        _error = null;
        try
        {
            // As with the print fields, a failure also reloads, so the select goes back to the
            // stored value.
            await Api.SetAgreementSectionPrintsOnAsync(
                id, sec.Id, new SaSectionPrintsOnRequest { PrintsOn = (SaSectionPrintsOn)prints });
            await AfterWriteAsync(id);
            _selected = sec.Id;
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            await AfterWriteAsync(id);
            _selected = sec.Id;
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>Opens the insert picker, before a section or at the end, optionally for one kind.</summary>
    private void OpenInsert(int? beforeSectionId, SaSectionKind? kind = null)
    {
        // Records where the insert goes and which kind was asked for, then shows the picker.
        // Passing a null section id appends at the end.
        _insertBefore = beforeSectionId;
        _insertKind = kind;
        _insertOpen = true;
    }

    private async Task InsertAsync(SaAddSectionRequest request)
    {
        // The picker closes first, so it is gone even when no template is open.
        _insertOpen = false;
        if (_openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        try
        {
            // The position chosen when the picker opened is set on the request the picker
            // produced.
            request.BeforeSectionId = _insertBefore;
            var sectionId = await Api.AddAgreementSectionAsync(id, request);
            await AfterWriteAsync(id);
            // When the server returns the new section's id it is selected. Otherwise the reload
            // leaves the first section selected.
            if (sectionId is { } added)
            {
                _selected = added;
            }
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Removes one section from the open template and reloads, which leaves the first section
    /// selected.
    /// </summary>
    private async Task RemoveAsync(int sectionId)
    {
        if (_openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        try
        {
            await Api.RemoveAgreementSectionAsync(id, sectionId);
            await AfterWriteAsync(id);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    private async Task DropAsync(int onto)
    {
        // The drag state is cleared before the checks, so the drop line disappears even when the
        // drop changes nothing.
        var moved = _dragging;
        _dragging = null;
        _dropTarget = null;
        // Nothing happens without a dragged row, on a drop onto the same row, or with no template
        // open.
        if (moved is not { } from || from == onto || _record is not { } doc)
        {
            return;
        }
        var order = doc.Sections.Select(s => s.Id).ToList();
        // The target is turned into its index in the current order. MoveAsync then places the
        // dragged section at that index.
        await MoveAsync(from, order.IndexOf(onto));
    }

    /// <summary>
    /// Which line an outline row draws under while something is held over it, so a
    /// drop reads as a position. Only where it would land somewhere new.
    /// </summary>
    private string? DropEdge(SaTemplateDetailDto doc, int sectionId)
    {
        // A line shows only on the row currently entered, while a different row is being dragged.
        if (_dropTarget != sectionId || _dragging is not { } from || from == sectionId)
        {
            return null;
        }
        var order = doc.Sections.Select(s => s.Id).ToList();
        // The rule is given the dragged row's index and this row's index in the current order, and
        // returns the edge to draw or null.
        return TemplateRules.DropEdge(order.IndexOf(from), order.IndexOf(sectionId));
    }

    /// <summary>Alt + Up/Down moves the focused row; plain arrows move the selection.</summary>
    private async Task OutlineKeyAsync(KeyboardEventArgs e, int sectionId)
    {
        // Only the up and down arrows are handled, and only while a template is open.
        if (e.Key is not ("ArrowUp" or "ArrowDown") || _record is not { } doc)
        {
            return;
        }
        var order = doc.Sections.Select(s => s.Id).ToList();
        var at = order.IndexOf(sectionId);
        // Up steps one back and Down one forward. With four sections, Up on index 0 gives -1 and
        // Down on index 3 gives 4, and both are ignored below.
        var step = e.Key == "ArrowUp" ? -1 : 1;
        if (e.AltKey)
        {
            // Alt moves the row only for an author on a template with a draft, and only within
            // bounds. Otherwise the key does nothing, and it never falls through to selection.
            if (_canAuthor && doc.HasDraft && at + step >= 0 && at + step < order.Count)
            {
                await MoveAsync(sectionId, at + step);
            }
            return;
        }
        if (at + step < 0 || at + step >= order.Count)
        {
            return;
        }
        // Selects the neighbour and asks for focus on whatever is now selected. While a clause is
        // being edited, Select refuses, so focus goes back to the edited row.
        Select(order[at + step]);
        _focusRow = _selected;
    }

    /// <summary>Moves, saves the whole order, and keeps the moved row's focus across the reload.</summary>
    private async Task MoveAsync(int moved, int to)
    {
        // Needs both a record and an open id.
        if (_record is not { } doc || _openId is not { } id)
        {
            return;
        }
        // TemplateRules.MoveSection works out the new order of ids with the moved section at the
        // target index.
        var order = TemplateRules.MoveSection(doc.Sections.Select(s => s.Id).ToList(), moved, to);
        // When the new order equals the current one, no request is sent.
        if (order.SequenceEqual(doc.Sections.Select(s => s.Id)))
        {
            return;
        }
        _error = null;
        try
        {
            // Sends the whole order of section ids, not a single move.
            await Api.ReorderAgreementSectionsAsync(id, new SaReorderRequest { SectionIds = order });
            await AfterWriteAsync(id);
            // The reload reset the selection, so the moved section is selected again and asked to
            // take focus, keeping keyboard moves on the same row.
            _selected = moved;
            _focusRow = moved;
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
        }
        StateHasChanged();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Runs only when a focus is pending and its row's element was captured in the render just
        // finished.
        if (_focusRow is { } row && _outlineRows.TryGetValue(row, out var element))
        {
            // Cleared before the await, so a failed focus is not retried on every later render.
            _focusRow = null;
            try
            {
                await element.FocusAsync();
            }
            catch
            {
                // The row left the page before the render caught up with it.
            }
        }
    }

    /// <summary>
    /// Opens the heading input for this section. The input and its baseline both start from the
    /// template's override, or empty when there is none.
    /// </summary>
    private void StartHeading(SaTemplateSectionDto sec)
    {
        _headingFor = sec.Id;
        _heading = _headingWas = sec.TitleOverride ?? string.Empty;
    }

    /// <summary>
    /// Saves the heading as typed. The input's note tells the user that leaving it empty keeps the
    /// clause's own heading.
    /// </summary>
    private async Task SaveHeadingAsync(int sectionId)
    {
        if (_openId is not { } id)
        {
            return;
        }
        _busy = true;
        using var status = SaveStatus.Begin("Section heading");
        try
        {
            await Api.SetAgreementSectionHeadingAsync(id, sectionId,
                new SaSectionHeadingRequest { Title = _heading });
            await status.SucceededAsync();
            // The heading input closes only after the save succeeds. On failure it stays open with
            // the text still in it.
            _headingFor = null;
            await AfterWriteAsync(id);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>Opens a clause's words for saving. The draft starts as the words as they read.</summary>
    private void StartEdit(SaTemplateSectionDto sec)
    {
        // Opening the editor also selects the section, so the selection check in Select lets the
        // edited section through.
        _selected = sec.Id;
        _editing = sec.Id;
        // The draft and its baseline start from the section's body, empty when it has none, so
        // HoldsTyping stays false until something is typed.
        _draft = _draftWas = sec.Body ?? string.Empty;
        // Any suggestion, brief or assist error left from an earlier edit is cleared.
        DropSuggestion();
        _brief = false;
        _briefText = string.Empty;
    }

    /// <summary>
    /// Closes the clause editor and discards its draft, brief and suggestion. OpenAsync calls it,
    /// so switching templates never carries a draft across.
    /// </summary>
    private void CancelEdit()
    {
        _editing = null;
        _draft = string.Empty;
        _brief = false;
        _briefText = string.Empty;
        DropSuggestion();
    }

    private async Task SaveWordsAsync(SaTemplateSectionDto sec)
    {
        // Only sections with a clause id have wording to save, and a template must be open.
        if (sec.ClauseId is not { } clauseId || _openId is not { } id)
        {
            return;
        }
        _busy = true;
        _error = null;
        using var status = SaveStatus.Begin("Section wording");
        try
        {
            // Saves through the clause id, not the template id. The history footer notes that
            // clause words are read from the library as they read now.
            await Api.SaveAgreementClauseAsync(clauseId,
                new SaClauseSaveRequest { Content = _draft ?? string.Empty });
            await status.SucceededAsync();
            // The editor closes before the reload, so the refreshed body shows in place of the
            // draft.
            CancelEdit();
            await AfterWriteAsync(id);
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Clears the previous answer and redraws first, so the pressed button shows its working label
    /// while the request runs.
    /// </summary>
    private async Task AssistAsync(string kind)
    {
        _assisting = kind;
        _assistError = null;
        _suggestion = null;
        _tokensLost = [];
        StateHasChanged();
        try
        {
            // Sends the kind with both the current draft and the brief text. The brief's note
            // explains that a non-blank draft goes with the request.
            var result = await Api.SuggestClauseWordingAsync(new SaClauseAssistRequest
            {
                Kind = kind,
                Text = _draft,
                Brief = _briefText,
            });
            _suggestion = result.Suggestion;
            _suggestionHeading = result.Heading;
            _tokensLost = result.TokensLost;
            // A successful answer closes the brief panel. The suggestion is shown but not applied
            // until Use this is pressed.
            _brief = false;
        }
        catch (Exception ex)
        {
            _assistError = ex.ToUserMessage();
        }
        finally
        {
            // Cleared whether the call succeeds or fails, so the assist buttons are enabled again.
            _assisting = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// The grammar field's check: a tidied wording in the house style, with a note when the
    /// tidy would drop placeholders.
    /// </summary>
    private async Task<DsGrammarProposal> TidyAsync(string text, string label)
    {
        // Asks for a tidy of the given text. The label argument is not sent.
        var result = await Api.SuggestClauseWordingAsync(new SaClauseAssistRequest
        {
            Kind = "tidy",
            Text = text,
        });
        // The note is null when no tokens are lost. For lost tokens "a" and "b" it reads "This
        // drops ‹a›, ‹b›: those placeholders would stop resolving on every agreement generated
        // from now."
        var note = result.TokensLost.Count == 0
            ? null
            : $"This drops {string.Join(", ", result.TokensLost.Select(t => "‹" + t + "›"))}: "
              + $"{(result.TokensLost.Count == 1 ? "that placeholder" : "those placeholders")} "
              + "would stop resolving on every agreement generated from now.";
        // House style is applied to the suggestion, or to the original text when no suggestion
        // came back, and packaged against the original so the grammar field can compare the two.
        return DsGrammarProposal.From(text,
            Raldalio.Client.Profile.PlanGrammar.HouseStyle(result.Suggestion ?? text), note);
    }

    /// <summary>
    /// Puts the suggestion into the draft but does not save it. The draft now differs from
    /// _draftWas, so HoldsTyping reports it until the words are saved or cancelled.
    /// </summary>
    private void UseSuggestion()
    {
        if (_suggestion is { } suggestion)
        {
            _draft = suggestion;
        }
        DropSuggestion();
    }

    /// <summary>
    /// Clears the suggestion together with its heading, lost tokens and any assist error, so none
    /// of them outlives the others.
    /// </summary>
    private void DropSuggestion()
    {
        _suggestion = null;
        _suggestionHeading = string.Empty;
        _tokensLost = [];
        _assistError = null;
    }

    /// <summary>Reloads the list, puts the same template back open, and tells the register.</summary>
    private async Task AfterWriteAsync(int templateId)
    {
        // The list is reloaded first, then the same template is read again and the register is
        // told. Each write's caller sets _selected after this returns, because OpenAsync moves the
        // selection to the first section.
        await LoadAsync();
        await OpenAsync(templateId);
        await OnChanged.InvokeAsync();
    }

    /// <summary>The clauses the open template already holds.</summary>
    private HashSet<int> HeldClauses =>
        _record?.Sections.Select(s => s.ClauseId).OfType<int>().ToHashSet() ?? [];

    /// <summary>
    /// Joins the agreement type label, the section count and one state phrase with " · ". For
    /// example, an active row of agreement type X with 1 section, published version 3 and a draft
    /// reads "X · 1 section · v3 · v4 draft".
    /// </summary>
    private static string Subtitle(SaTemplateListDto row)
    {
        var parts = new List<string> { row.AgreementTypeLabel };
        parts.Add($"{row.SectionCount} section{(row.SectionCount == 1 ? string.Empty : "s")}");

        if (!row.IsActive)
        {
            // An archived row takes this branch whatever its draft or version, and shows the
            // archive day when there is one.
            parts.Add(row.ArchivedOn is { } ago
                ? "archived " + ago.ToStamp("d MMM yy")
                : "archived");
        }
        else if (row.HasDraft && row.PublishedVersionNumber is { } published)
        {
            // The draft is always labelled one past the published version number.
            parts.Add($"v{published} · v{published + 1} draft");
        }
        else if (row.HasDraft)
        {
            parts.Add("draft, never published");
        }
        else if (row.PublishedVersionNumber is { } current)
        {
            parts.Add($"v{current}");
        }
        else
        {
            parts.Add("not published");
        }
        return string.Join(" · ", parts);
    }

    /// <summary>
    /// The tooltip on a list row. Archived rows explain that they are not offered when an agreement
    /// is generated.
    /// </summary>
    private static string RowTitle(SaTemplateListDto row)
        => row.IsActive ? "Open " + row.Name : row.Name + " — archived, not offered when an agreement is generated";

    /// <summary>
    /// Archived outranks draft, so an archived template with a draft still shows as archived.
    /// </summary>
    private static string StateKey(SaTemplateDetailDto doc)
        => !doc.IsActive ? "archived" : doc.HasDraft ? "draft" : "published";

    /// <summary>
    /// Any state word other than "In use" or "Draft" maps to archived.
    /// </summary>
    private static string VersionStateKey(string word)
        => word switch { "In use" => "published", "Draft" => "draft", _ => "archived" };

    /// <summary>The icon drawn for a section's kind glyph.</summary>
    private static string GlyphIcon(string glyph) => glyph switch
    {
        "quote" => "quote",
        "plan" => "list",
        "part" => "chev-down",
        _ => "layers",
    };

    /// <summary>
    /// With a non-empty override, " · heading set in this template" is appended to the note. If the
    /// note itself is null, the result is just that suffix. With no override a null note becomes
    /// empty.
    /// </summary>
    private static string SectionNote(SaTemplateSectionDto sec)
        => (sec.TitleOverride is { Length: > 0 } ? sec.Note + " · heading set in this template" : sec.Note) ?? string.Empty;

    /// <summary>The preview pane's tooltip, truthful about which person the sections show.</summary>
    private static string PreviewTitle(SaPreviewClientDto preview)
        => preview.IsSample
            ? "The plan sections show what would print for a made-up person whose plan fills every section, in this organisation's own life domains. Nothing is stored. Preview for a client to see what theirs would print."
            : "The plan sections show what would print for " + preview.Name
              + " if an agreement were generated today, every goal on the newest approved assessment ticked. Nothing is stored.";

    /// <summary>Who the preview pane is showing, whatever the person is,
    /// a planning client or the made-up one.</summary>
    private static string PreviewWho(SaPreviewClientDto preview)
        => preview.IsSample
            ? ", a made-up person"
            : preview.IsTest ? " (test record)" : string.Empty;

    /// <summary>
    /// Previews the open template for a client, or for the sample person when none is given,
    /// keeping the same version open and the same section selected where it still exists.
    /// </summary>
    private async Task PreviewForAsync(int? clientId)
    {
        // Closes the picker and remembers the choice even when no template is open. A null client
        // goes back to the sample person.
        _previewPicker = false;
        _previewClientId = clientId;
        if (_openId is not { } id)
        {
            return;
        }
        var keep = _selected;
        // Reopens at the version currently open, not the latest one, so reading an older version
        // survives the change of person.
        await OpenAsync(id, _record?.OpenVersionId);
        // OpenAsync moved the selection to the first section. The earlier one is put back only if
        // the newly read record still has it.
        if (keep is { } kept && (_record?.Sections.Any(s => s.Id == kept) ?? false))
        {
            _selected = kept;
        }
    }

    /// <summary>
    /// Builds the markup by hand. Each call site has its own fixed sequence number, rising through
    /// the document's order, so the renderer can match frames between renders. Reusing a number at
    /// another call site would confuse that matching.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "sa-split");
        RenderList(builder);

        builder.OpenElement(49, "div");
        builder.AddAttribute(50, "class", "sa-card");
        // With no record, the card shows "Loading" during a list load and "Choose a template"
        // otherwise, including after a failed read.
        if (_record is not { } doc)
        {
            builder.OpenElement(51, "div");
            builder.AddAttribute(52, "class", "sa-card-empty");
            builder.OpenComponent<DsStateLoading>(53);
            builder.AddComponentParameter(54, "Label", _loading ? "Loading" : "Choose a template");
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            RenderHead(builder, doc);
            if (_detailsOpen)
            {
                RenderDetails(builder, doc);
            }
            RenderBand(builder, doc);
            if (_history)
            {
                RenderHistory(builder, doc);
            }
            builder.OpenElement(209, "div");
            builder.AddAttribute(210, "class", "sa-body");
            RenderOutline(builder, doc);
            RenderDocument(builder, doc);
            builder.CloseElement();
        }
        // Write and read errors are shown inside the card, whether or not a record is open.
        if (_error is { Length: > 0 } error)
        {
            builder.OpenComponent<DsStateInlineError>(603);
            builder.AddComponentParameter(604, "Title", "That did not go through");
            builder.AddComponentParameter(605, "Message", error);
            builder.CloseComponent();
        }
        builder.CloseElement();

        // The insert picker is given the clauses already held, so it can mark them.
        if (_insertOpen)
        {
            builder.OpenComponent<AgreementInsertPicker>(606);
            builder.AddComponentParameter(607, "BeforeSectionId", _insertBefore);
            builder.AddComponentParameter(608, "Kind", _insertKind);
            builder.AddComponentParameter(609, "Held", HeldClauses);
            builder.AddComponentParameter(610, "OnClose", EventCallback.Factory.Create(this, () => { _insertOpen = false; }));
            builder.AddComponentParameter(611, "OnPick", EventCallback.Factory.Create<SaAddSectionRequest>(this, InsertAsync));
            builder.CloseComponent();
        }
        // The preview picker needs an open template. Picking goes through PreviewForAsync, and
        // closing only hides the picker.
        if (_previewPicker && _openId is { } templateId)
        {
            builder.OpenComponent<PreviewClientPicker>(612);
            builder.AddComponentParameter(613, "TemplateId", templateId);
            builder.AddComponentParameter(614, "Current", _previewClientId);
            builder.AddComponentParameter(615, "OnClose", EventCallback.Factory.Create(this, () => { _previewPicker = false; }));
            builder.AddComponentParameter(616, "OnPick", EventCallback.Factory.Create<int?>(this, PreviewForAsync));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the list column: a head with the optional Archived facet, then a body showing loading,
    /// failure, empty or the grouped rows, in that order of precedence.
    /// </summary>
    private void RenderList(RenderTreeBuilder builder)
    {
        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "sa-list");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "sa-list-head");
        builder.AddMarkupContent(6, "<span class=\"sa-list-title\">Templates</span>");
        // The facet also shows while the archived list is open, even at zero, so there is always a
        // way back to the in-use list.
        if (_archivedCount > 0 || _showArchived)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "class", "sa-facet");
            builder.AddAttribute(10, "data-on", _showArchived ? "1" : "0");
            builder.AddAttribute(11, "title", _showArchived ? "Show the templates in use" : "Show the archived templates — they are not offered when an agreement is generated");
            builder.AddAttribute(12, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ToggleArchivedAsync));
            builder.AddMarkupContent(13, "Archived ");
            builder.AddContent(14, _archivedCount);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "sa-list-body");
        if (_loading)
        {
            builder.OpenComponent<DsStateLoading>(18);
            builder.AddComponentParameter(19, "Label", "Loading the templates");
            builder.CloseComponent();
        }
        else if (_listFailure is { } failure)
        {
            builder.OpenComponent<DsStateInlineError>(20);
            builder.AddComponentParameter(21, "Title", "The templates did not load");
            builder.AddComponentParameter(22, "Message", failure);
            builder.AddComponentParameter(23, "ChildContent", (RenderFragment)(inner =>
            {
                inner.OpenElement(24, "button");
                inner.AddAttribute(25, "class", "pctl");
                inner.AddAttribute(26, "type", "button");
                // Try again reruns LoadAsync for the same list.
                inner.AddAttribute(27, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
                inner.AddContent(28, "Try again");
                inner.CloseElement();
            }));
            builder.CloseComponent();
        }
        else if (_groups.Count == 0)
        {
            builder.OpenElement(29, "p");
            builder.AddAttribute(30, "class", "sa-empty");
            builder.AddContent(31, _showArchived ? "No template has been archived." : "No template has been written yet. A template is the outline every agreement of one service type is generated from.");
            builder.CloseElement();
        }
        else
        {
            // Each group prints its service-type name as a heading, followed by its rows.
            foreach (var group in _groups)
            {
                builder.OpenElement(32, "div");
                builder.AddAttribute(33, "class", "sa-group");
                builder.AddContent(34, group.Key);
                builder.CloseElement();
                foreach (var row in group)
                {
                    builder.OpenElement(35, "button");
                    builder.AddAttribute(36, "type", "button");
                    builder.AddAttribute(37, "class", "sa-row");
                    builder.AddAttribute(38, "data-on", row.Id == _openId ? "1" : "0");
                    builder.AddAttribute(39, "title", RowTitle(row));
                    // foreach declares a fresh row variable on each pass, so every click opens its
                    // own row's template.
                    builder.AddAttribute(40, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenAsync(row.Id)));
                    builder.OpenElement(41, "span");
                    builder.AddAttribute(42, "class", "sa-row-n");
                    builder.AddContent(43, row.Name);
                    builder.CloseElement();
                    builder.OpenElement(45, "span");
                    builder.AddAttribute(46, "class", "sa-row-s");
                    builder.AddContent(47, Subtitle(row));
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the title, the state pill, the meta line and the record id, then the actions.
    /// </summary>
    private void RenderHead(RenderTreeBuilder builder, SaTemplateDetailDto doc)
    {
        builder.OpenElement(55, "div");
        builder.AddAttribute(56, "class", "sa-doc-head");
        builder.OpenElement(57, "span");
        builder.AddAttribute(58, "class", "sa-doc-titles");
        builder.OpenElement(59, "span");
        builder.AddAttribute(60, "class", "sa-doc-title-row");
        builder.OpenElement(61, "span");
        builder.AddAttribute(62, "class", "sa-doc-title");
        builder.AddContent(63, doc.Name);
        builder.CloseElement();
        builder.OpenElement(65, "span");
        builder.AddAttribute(66, "class", "sa-state");
        builder.AddAttribute(67, "data-s", StateKey(doc));
        builder.AddContent(68, doc.StateWord);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(70, "span");
        builder.AddAttribute(71, "class", "sa-k");
        builder.AddContent(72, doc.Meta);
        builder.CloseElement();
        builder.OpenComponent<DsRecordId>(74);
        builder.AddComponentParameter(75, "Kind", "Agreement template");
        builder.AddComponentParameter(76, "Id", _openId);
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenElement(78, "span");
        builder.AddAttribute(79, "class", "sa-doc-acts");
        // Details and Copy show for any author. Archive also needs the record's CanArchive.
        if (_canAuthor)
        {
            builder.OpenComponent<DsButtonControl>(80);
            builder.AddComponentParameter(81, "Label", "Details");
            builder.AddComponentParameter(82, "Size", "record");
            builder.AddComponentParameter(83, "Title", "Name this template, and choose the service type and agreement type it is offered for");
            builder.AddComponentParameter(84, "OnClick", EventCallback.Factory.Create(this, OpenDetails));
            builder.CloseComponent();
            builder.OpenComponent<DsButtonControl>(86);
            builder.AddComponentParameter(87, "Label", "Copy");
            builder.AddComponentParameter(88, "Size", "record");
            builder.AddComponentParameter(89, "Title", "Make a new template from this one, with its sections and what each prints, to change without touching this one");
            builder.AddComponentParameter(90, "OnClick", EventCallback.Factory.Create(this, CopyAsync));
            builder.CloseComponent();
        }
        if (_canAuthor && doc.CanArchive)
        {
            builder.OpenComponent<DsButtonControl>(91);
            builder.AddComponentParameter(92, "Label", "Archive");
            builder.AddComponentParameter(93, "Size", "record");
            builder.AddComponentParameter(94, "Title", "Stop offering this template when an agreement is generated. Agreements already generated from it keep naming it.");
            builder.AddComponentParameter(95, "OnClick", EventCallback.Factory.Create(this, () => SetArchivedAsync(true)));
            builder.CloseComponent();
        }
        if (_canAuthor)
        {
            // The primary button's label and tooltip come from the record, while PrimaryAsync
            // picks the action from IsActive and HasDraft.
            builder.OpenComponent<DsButtonPrimary>(96);
            builder.AddComponentParameter(97, "Label", doc.PrimaryLabel);
            builder.AddComponentParameter(98, "Size", "record");
            builder.AddComponentParameter(99, "Title", doc.PrimaryTitle);
            builder.AddComponentParameter(100, "OnClick", EventCallback.Factory.Create(this, PrimaryAsync));
            builder.AddComponentParameter(101, "Busy", _busy);
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the details peer: the name, two type selects, a scope note, and Cancel and Save.
    /// </summary>
    private void RenderDetails(RenderTreeBuilder builder, SaTemplateDetailDto doc)
    {
        builder.OpenElement(102, "div");
        builder.AddAttribute(103, "class", "sa-details");

        builder.OpenElement(104, "label");
        builder.AddAttribute(105, "class", "sa-field");
        builder.AddMarkupContent(106, "<span class=\"sa-k\">Name</span>");
        builder.OpenElement(107, "input");
        builder.AddAttribute(108, "class", "sa-fld");
        builder.AddAttribute(109, "placeholder", "What managers pick it by");
        builder.AddAttribute(110, "value", BindConverter.FormatValue(_dName));
        // oninput updates _dName on each keystroke, so HoldsTyping sees a change before the field
        // loses focus.
        builder.AddAttribute(111, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _dName = value, _dName));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(113, "label");
        builder.AddAttribute(114, "class", "sa-field");
        builder.AddMarkupContent(115, "<span class=\"sa-k\">Service type</span>");
        builder.OpenElement(116, "select");
        builder.AddAttribute(117, "class", "sa-fld");
        // Both type selects are disabled when the record says the types cannot change. The foot
        // text explains that agreements have already been generated from this template.
        builder.AddAttribute(118, "disabled", !doc.CanChangeType);
        builder.AddAttribute(119, "value", BindConverter.FormatValue(_dServiceType));
        builder.AddAttribute(120, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _dServiceType = value, _dServiceType));
        builder.SetUpdatesAttributeName("value");
        foreach (var option in doc.ServiceTypeOptions)
        {
            builder.OpenElement(121, "option");
            builder.AddAttribute(122, "value", option.Id);
            builder.AddContent(123, option.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(125, "label");
        builder.AddAttribute(126, "class", "sa-field");
        builder.AddMarkupContent(127, "<span class=\"sa-k\">Agreement type</span>");
        builder.OpenElement(128, "select");
        builder.AddAttribute(129, "class", "sa-fld");
        builder.AddAttribute(130, "disabled", !doc.CanChangeType);
        builder.AddAttribute(131, "value", BindConverter.FormatValue(_dAgreementType));
        builder.AddAttribute(132, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => _dAgreementType = value, _dAgreementType));
        builder.SetUpdatesAttributeName("value");
        foreach (var option in doc.AgreementTypeOptions)
        {
            builder.OpenElement(133, "option");
            builder.AddAttribute(134, "value", option.Id);
            builder.AddContent(135, option.Label);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(137, "div");
        builder.AddAttribute(138, "class", "sa-details-foot");
        builder.OpenElement(139, "span");
        builder.AddAttribute(140, "class", "sa-k sa-scope");
        // Cancel only closes the peer. The fields are seeded again the next time OpenDetails runs.
        builder.AddContent(141, doc.CanChangeType
            ? "Offered when an agreement is generated for a line of this service type whose funding makes it this agreement type."
            : "Agreements have been generated from this template, so its service type and agreement type stay. Copy it to make one for another.");
        builder.CloseElement();
        builder.OpenElement(143, "button");
        builder.AddAttribute(144, "type", "button");
        builder.AddAttribute(145, "class", "sa-link sa-muted");
        builder.AddAttribute(146, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _detailsOpen = false; }));
        builder.AddContent(147, "Cancel");
        builder.CloseElement();
        builder.OpenComponent<DsButtonPrimary>(149);
        builder.AddComponentParameter(150, "Label", "Save");
        builder.AddComponentParameter(151, "Size", "record");
        builder.AddComponentParameter(152, "Busy", _busy);
        builder.AddComponentParameter(153, "OnClick", EventCallback.Factory.Create(this, SaveDetailsAsync));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Draws the version band: the state glyph, the version chip, the lifecycle text and the
    /// history toggle.
    /// </summary>
    private void RenderBand(RenderTreeBuilder builder, SaTemplateDetailDto doc)
    {
        builder.OpenElement(154, "div");
        builder.AddAttribute(155, "class", "sa-band");
        builder.OpenElement(156, "span");
        builder.AddAttribute(157, "class", "sa-state sa-band-glyph");
        builder.AddAttribute(158, "data-s", StateKey(doc));
        builder.OpenComponent<DsStrokeIcon>(159);
        builder.AddComponentParameter(160, "Kind", "clock");
        builder.AddComponentParameter(161, "Size", "15px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(163, "span");
        builder.AddAttribute(164, "class", "sa-chip");
        builder.AddContent(165, doc.VersionChip);
        builder.CloseElement();
        builder.OpenElement(167, "span");
        builder.AddAttribute(168, "class", "sa-band-text");
        builder.AddContent(169, doc.Lifecycle);
        builder.CloseElement();
        builder.OpenElement(171, "button");
        builder.AddAttribute(172, "type", "button");
        builder.AddAttribute(173, "class", "sa-link");
        // Toggles the history list. The flag survives reloads because nothing else resets it.
        builder.AddAttribute(174, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _history = !_history; }));
        builder.AddContent(175, doc.HistoryLink);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws one row per version, with its tag, state, note, author and agreement count.
    /// </summary>
    private void RenderHistory(RenderTreeBuilder builder, SaTemplateDetailDto doc)
    {
        builder.OpenElement(176, "div");
        builder.AddAttribute(177, "class", "sa-history");
        foreach (var version in doc.Versions)
        {
            builder.OpenElement(178, "div");
            builder.AddAttribute(179, "class", "sa-hrow");
            builder.OpenElement(180, "span");
            builder.AddAttribute(181, "class", "sa-htag");
            builder.AddContent(182, version.Tag);
            builder.CloseElement();
            builder.OpenElement(184, "span");
            builder.AddAttribute(185, "class", "sa-state sa-hstate");
            builder.AddAttribute(186, "data-s", VersionStateKey(version.StateWord));
            builder.AddContent(187, version.StateWord);
            builder.CloseElement();
            builder.OpenElement(189, "span");
            builder.AddAttribute(190, "class", "sa-hwhat");
            builder.AddContent(191, version.WhatChanged ?? "No note was written");
            builder.CloseElement();
            builder.OpenElement(193, "span");
            builder.AddAttribute(194, "class", "sa-hwho");
            builder.AddContent(195, version.Who);
            builder.CloseElement();
            builder.OpenElement(197, "span");
            builder.AddAttribute(198, "class", "sa-hcount");
            builder.AddContent(199, version.AgreementCount);
            builder.CloseElement();
            // Every version except the one open gets a Read button. The open one is labelled
            // "open".
            if (version.Id != doc.OpenVersionId)
            {
                builder.OpenElement(200, "button");
                builder.AddAttribute(201, "type", "button");
                builder.AddAttribute(202, "class", "sa-link sa-hact");
                builder.AddAttribute(203, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenVersionAsync(version.Id)));
                builder.AddContent(204, "Read");
                builder.CloseElement();
            }
            else
            {
                builder.AddMarkupContent(205, "<span class=\"sa-hact sa-k\">open</span>");
            }
            builder.CloseElement();
        }
        builder.OpenElement(206, "div");
        builder.AddAttribute(207, "class", "sa-hfoot");
        builder.AddContent(208, "A version holds its sections, their order and their headings. Clause words are read from the library as they read now.");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Moving and inserting are allowed only for an author on a template with a draft. canMove
    /// gates the insert buttons, the grip, dragging, the move tooltip and the kind buttons in the
    /// foot.
    /// </summary>
    private void RenderOutline(RenderTreeBuilder builder, SaTemplateDetailDto doc)
    {
        var canMove = _canAuthor && doc.HasDraft;
        builder.OpenElement(211, "div");
        builder.AddAttribute(212, "class", "sa-outline");
        builder.OpenElement(213, "div");
        builder.AddAttribute(214, "class", "sa-outline-head");
        builder.AddMarkupContent(215, "<span class=\"sa-outline-title\">Outline</span>");
        builder.OpenElement(216, "span");
        builder.AddAttribute(217, "class", "sa-k");
        builder.AddContent(218, doc.Sections.Count);
        builder.AddContent(219, " sections");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(221, "div");
        builder.AddAttribute(222, "class", "sa-outline-body");
        builder.AddAttribute(223, "data-arrows");
        foreach (var sec in doc.Sections)
        {
            // An insert button before each section passes that section's id, so the new section
            // lands above it.
            if (canMove)
            {
                builder.OpenElement(224, "button");
                builder.AddAttribute(225, "type", "button");
                builder.AddAttribute(226, "class", "sa-ins");
                builder.AddAttribute(227, "title", "Insert a section before " + sec.Label);
                builder.AddAttribute(228, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OpenInsert(sec.Id); }));
                builder.AddMarkupContent(229, "<span class=\"sa-ins-p\">+</span>");
                builder.CloseElement();
            }
            builder.OpenElement(230, "div");
            builder.AddAttribute(231, "class", "sa-orow");
            builder.AddAttribute(232, "data-on", sec.Id == _selected ? "1" : "0");
            // A roving tabindex: only the selected row, or the first when none is selected, is
            // reachable with Tab, and the arrow keys move between rows.
            builder.AddAttribute(233, "tabindex", sec.Id == (_selected ?? doc.Sections.FirstOrDefault()?.Id) ? "0" : "-1");
            builder.AddAttribute(234, "title", canMove ? "Drag, or Alt+↑/↓, to move this section" : null);
            // Null clears the attribute, so only the row under the drag shows a drop line.
            builder.AddAttribute(235, "data-drop", DropEdge(doc, sec.Id));
            builder.AddAttribute(236, "draggable", canMove ? "true" : "false");
            builder.AddAttribute(237, "ondragstart", EventCallback.Factory.Create<DragEventArgs>(this, () => { _dragging = sec.Id; }));
            // Preventing the default on dragover is what lets the browser accept a drop on the
            // row.
            builder.AddEventPreventDefaultAttribute(238, "ondragover", true);
            builder.AddAttribute(239, "ondragenter", EventCallback.Factory.Create<DragEventArgs>(this, () => { _dropTarget = sec.Id; }));
            builder.AddAttribute(240, "ondragend", EventCallback.Factory.Create<DragEventArgs>(this, () =>
            {
                _dragging = null;
                _dropTarget = null;
            }));
            builder.AddAttribute(241, "ondrop", EventCallback.Factory.Create<DragEventArgs>(this, () => DropAsync(sec.Id)));
            builder.AddAttribute(242, "onkeydown", EventCallback.Factory.Create<KeyboardEventArgs>(this, (KeyboardEventArgs e) => OutlineKeyAsync(e, sec.Id)));
            builder.AddAttribute(243, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Select(sec.Id); }));
            // The key ties each row to its section id, so after a reorder the existing elements
            // move rather than being rewritten.
            builder.SetKey(sec.Id);
            // Each render captures the row's element under its section id, for OnAfterRenderAsync
            // to focus.
            builder.AddElementReferenceCapture(244, element => _outlineRows[sec.Id] = element);
            if (canMove)
            {
                builder.AddMarkupContent(245, "<span class=\"sa-grip\" aria-hidden=\"true\">⠿</span>");
            }
            builder.OpenElement(246, "span");
            builder.AddAttribute(247, "class", "sa-on");
            builder.AddContent(248, sec.Number);
            builder.CloseElement();
            builder.OpenElement(250, "span");
            builder.AddAttribute(251, "class", "sa-kind");
            builder.AddAttribute(252, "data-k", sec.Glyph);
            builder.OpenComponent<DsStrokeIcon>(253);
            builder.AddComponentParameter(254, "Kind", GlyphIcon(sec.Glyph));
            builder.AddComponentParameter(255, "Size", "14px");
            builder.CloseComponent();
            builder.CloseElement();
            builder.OpenElement(257, "span");
            builder.AddAttribute(258, "class", "sa-olabel");
            builder.AddContent(259, sec.Label);
            builder.CloseElement();
            builder.CloseElement();
        }
        if (canMove)
        {
            builder.OpenElement(260, "button");
            builder.AddAttribute(261, "type", "button");
            builder.AddAttribute(262, "class", "sa-ins");
            builder.AddAttribute(263, "title", "Add a section at the end");
            builder.AddAttribute(264, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { OpenInsert(null); }));
            builder.AddMarkupContent(265, "<span class=\"sa-ins-p\">+</span>");
            builder.CloseElement();
        }
        builder.CloseElement();

        if (canMove)
        {
            builder.OpenElement(266, "div");
            builder.AddAttribute(267, "class", "sa-outline-foot");
            // Each insertable kind gives a button carrying its kind, label and tooltip. The insert
            // opens at the end for that kind.
            foreach (var kind in TemplateRules.InsertableKinds)
            {
                builder.OpenComponent<DsButtonControl>(268);
                builder.AddComponentParameter(269, "Label", kind.Item2);
                builder.AddComponentParameter(270, "Size", "record");
                builder.AddComponentParameter(271, "Title", kind.Item3);
                builder.AddComponentParameter(272, "OnClick", EventCallback.Factory.Create(this, () => { OpenInsert(null, kind.Item1); }));
                builder.CloseComponent();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the preview head and then each section on the sheet, choosing how to draw it from its
    /// Kind.
    /// </summary>
    private void RenderDocument(RenderTreeBuilder builder, SaTemplateDetailDto doc)
    {
        builder.OpenElement(274, "div");
        builder.AddAttribute(275, "class", "sa-document");
        builder.OpenElement(276, "div");
        builder.AddAttribute(277, "class", "sa-preview-head");
        // With a preview person, the head names them, adds the test or made-up marker, the service
        // type and any goals, and offers a change.
        if (doc.PreviewClient is { } preview)
        {
            builder.OpenElement(278, "span");
            builder.AddAttribute(279, "class", "sa-preview-who");
            builder.AddAttribute(280, "title", PreviewTitle(preview));
            builder.AddMarkupContent(281, "As it would generate for ");
            builder.OpenElement(282, "b");
            builder.AddContent(283, preview.Name);
            builder.CloseElement();
            builder.AddContent(284, PreviewWho(preview));
            builder.AddMarkupContent(285, " · ");
            builder.AddContent(286, preview.ServiceTypeName);
            // The goals are appended only when the text is non-empty.
            builder.AddContent(287, preview.Goals is { Length: > 0 } goals ? " · " + goals : "");
            builder.CloseElement();
            builder.OpenElement(289, "button");
            builder.AddAttribute(290, "type", "button");
            builder.AddAttribute(291, "class", "sa-link sa-preview-act");
            builder.AddAttribute(292, "title", "Preview this template for one of the clients on its service type");
            builder.AddAttribute(293, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _previewPicker = true; }));
            builder.AddContent(294, preview.IsSample ? "Preview for a client" : "Change");
            builder.CloseElement();
            // Back to the sample shows only while a real client is being previewed.
            if (!preview.IsSample)
            {
                builder.OpenElement(295, "button");
                builder.AddAttribute(296, "type", "button");
                builder.AddAttribute(297, "class", "sa-link sa-muted sa-preview-act");
                builder.AddAttribute(298, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreviewForAsync(null)));
                builder.AddContent(299, "Back to the sample");
                builder.CloseElement();
            }
        }
        else
        {
            // With no preview client the head says nothing resolves against a real plan.
            builder.AddMarkupContent(300, "<span class=\"sa-preview-who sa-k\">No client is on a live line of this service type, so nothing resolves against a real plan.</span>");
        }
        builder.CloseElement();

        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "sa-sheet-scroll");
        builder.OpenElement(304, "div");
        builder.AddAttribute(305, "class", "sa-sheet");
        foreach (var sec in doc.Sections)
        {
            var on = sec.Id == _selected;
            // Kinds are matched as plain strings. Anything other than Structure, PartHeader or
            // Clause is drawn as a plan section.
            if (sec.Kind == "Structure")
            {
                RenderStructure(builder, sec, on);
            }
            else if (sec.Kind == "PartHeader")
            {
                RenderPartHeader(builder, doc, sec, on);
            }
            else if (sec.Kind == "Clause")
            {
                RenderClause(builder, doc, sec, on);
            }
            else
            {
                RenderPlan(builder, doc, sec, on);
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a structural marker with its glyph, label and note. It can be selected but has no
    /// actions.
    /// </summary>
    private void RenderStructure(RenderTreeBuilder builder, SaTemplateSectionDto sec, bool on)
    {
        builder.OpenElement(306, "div");
        builder.AddAttribute(307, "class", "sa-struct");
        builder.AddAttribute(308, "data-on", on ? "1" : "0");
        builder.AddAttribute(309, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Select(sec.Id); }));
        builder.OpenElement(310, "span");
        builder.AddAttribute(311, "class", "sa-struct-glyph");
        builder.OpenComponent<DsStrokeIcon>(312);
        builder.AddComponentParameter(313, "Kind", GlyphIcon(sec.Glyph));
        builder.AddComponentParameter(314, "Size", "14px");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(316, "span");
        builder.AddAttribute(317, "class", "sa-struct-label");
        builder.AddContent(318, sec.Label);
        builder.CloseElement();
        builder.OpenElement(320, "span");
        builder.AddAttribute(321, "class", "sa-k");
        builder.AddContent(322, sec.Note);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a part heading. When it is selected on an editable draft, it offers heading edit and
    /// removal.
    /// </summary>
    private void RenderPartHeader(RenderTreeBuilder builder, SaTemplateDetailDto doc, SaTemplateSectionDto sec, bool on)
    {
        builder.OpenElement(323, "div");
        builder.AddAttribute(324, "class", "sa-part");
        builder.AddAttribute(325, "data-on", on ? "1" : "0");
        builder.AddAttribute(326, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Select(sec.Id); }));
        builder.OpenElement(327, "span");
        builder.AddAttribute(328, "class", "sa-part-label");
        builder.AddContent(329, sec.Label);
        builder.CloseElement();
        builder.CloseElement();

        // The foot is hidden while this heading is being edited, so the input takes its place.
        if (on && _canAuthor && doc.HasDraft && _headingFor != sec.Id)
        {
            builder.OpenElement(330, "div");
            builder.AddAttribute(331, "class", "sa-sec-foot");
            builder.AddMarkupContent(332, "<span class=\"sa-k sa-scope\">A heading prints as it reads here. One whose sections all resolve to nothing is dropped with them.</span>");
            builder.OpenElement(333, "button");
            builder.AddAttribute(334, "type", "button");
            builder.AddAttribute(335, "class", "sa-link");
            builder.AddAttribute(336, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { StartHeading(sec); }));
            builder.AddContent(337, "Edit the heading");
            builder.CloseElement();
            builder.OpenElement(339, "button");
            builder.AddAttribute(340, "type", "button");
            builder.AddAttribute(341, "class", "sa-link sa-muted");
            builder.AddAttribute(342, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(sec.Id)));
            builder.AddContent(343, "Remove from this template");
            builder.CloseElement();
            builder.CloseElement();
        }
        // The heading input shows whenever this section is the one being edited. It stays open if
        // the selection has not moved.
        if (_headingFor == sec.Id)
        {
            builder.OpenElement(344, "div");
            builder.AddAttribute(345, "class", "sa-heading-edit");
            builder.OpenElement(346, "input");
            builder.AddAttribute(347, "class", "sa-fld");
            builder.AddAttribute(348, "placeholder", "The heading that prints");
            builder.AddAttribute(349, "value", BindConverter.FormatValue(_heading));
            builder.AddAttribute(350, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _heading = value, _heading));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.OpenElement(352, "button");
            builder.AddAttribute(353, "type", "button");
            builder.AddAttribute(354, "class", "sa-link sa-muted");
            builder.AddAttribute(355, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _headingFor = null; }));
            builder.AddContent(356, "Cancel");
            builder.CloseElement();
            builder.OpenComponent<DsButtonPrimary>(358);
            builder.AddComponentParameter(359, "Label", "Save");
            builder.AddComponentParameter(360, "Hotkey", "save");
            builder.AddComponentParameter(361, "Size", "record");
            builder.AddComponentParameter(362, "Busy", _busy);
            builder.AddComponentParameter(363, "OnClick", EventCallback.Factory.Create(this, () => SaveHeadingAsync(sec.Id)));
            builder.CloseComponent();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Draws a clause section: its head, then either the wording editor or the body with its print
    /// settings and actions.
    /// </summary>
    private void RenderClause(RenderTreeBuilder builder, SaTemplateDetailDto doc, SaTemplateSectionDto sec, bool on)
    {
        builder.OpenElement(364, "div");
        builder.AddAttribute(365, "class", "sa-sec");
        builder.AddAttribute(366, "data-on", on ? "1" : "0");
        builder.AddAttribute(367, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Select(sec.Id); }));
        builder.OpenComponent<DsCardHead>(368);
        builder.AddComponentParameter(369, "Title", sec.Label);
        builder.AddComponentParameter(370, "Level", 0);
        builder.AddComponentParameter(371, "Size", "body");
        builder.AddComponentParameter(372, "Tight", true);
        builder.AddComponentParameter(373, "Note", SectionNote(sec));
        builder.CloseComponent();

        // While this clause is being edited the editor replaces the body, and the print settings
        // and foot are not drawn.
        if (_editing == sec.Id)
        {
            RenderClauseEditor(builder, sec);
        }
        else
        {
            builder.OpenElement(488, "div");
            builder.AddAttribute(489, "class", "sa-sec-body");
            builder.AddContent(490, sec.Body);
            builder.CloseElement();
            // The prints-on note shows whether or not the section is selected.
            if (sec.PrintsOnNote is { } printsOnNote)
            {
                builder.OpenElement(491, "div");
                builder.AddAttribute(492, "class", "sa-print-sum");
                builder.AddContent(493, printsOnNote);
                builder.CloseElement();
            }
            if (on)
            {
                // Changing where a clause prints needs an author and a draft. The select is also
                // disabled while a write is busy.
                var canEdit = _canAuthor && doc.HasDraft;
                builder.OpenElement(494, "div");
                builder.AddAttribute(495, "class", "sa-print");
                builder.OpenElement(496, "label");
                builder.AddAttribute(497, "class", "sa-field");
                builder.AddMarkupContent(498, "<span class=\"sa-k\">Prints in</span>");
                builder.OpenElement(499, "select");
                builder.AddAttribute(500, "class", "sa-fld");
                // The select's value is the enum's integer, matching the option values, which
                // SetPrintsOnAsync parses back.
                builder.AddAttribute(501, "value", (int)sec.PrintsOn);
                builder.AddAttribute(502, "disabled", !canEdit || _busy);
                builder.AddAttribute(503, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, e => SetPrintsOnAsync(sec, e)));
                foreach (var printsOn in SectionPrintsOnRules.All)
                {
                    builder.OpenElement(504, "option");
                    builder.AddAttribute(505, "value", (int)printsOn);
                    builder.AddContent(506, SectionPrintsOnRules.Label(printsOn));
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                // On a published template without a draft, authors are told to press Edit first.
                if (_canAuthor && doc.IsActive && !doc.HasDraft)
                {
                    builder.AddMarkupContent(507, "<span class=\"sa-k sa-scope\">Press Edit to change which agreements it prints in. Agreements already generated keep what they printed.</span>");
                }
                builder.CloseElement();
            }
            if (on)
            {
                builder.OpenElement(508, "div");
                builder.AddAttribute(509, "class", "sa-sec-foot");
                builder.OpenElement(510, "span");
                builder.AddAttribute(511, "class", "sa-k sa-scope");
                builder.AddContent(512, sec.Used);
                builder.CloseElement();
                // Editing the words and opening the library need only authorship, because they
                // change the clause itself. Heading and removal also need a draft.
                if (_canAuthor)
                {
                    builder.OpenElement(513, "button");
                    builder.AddAttribute(514, "type", "button");
                    builder.AddAttribute(515, "class", "sa-link");
                    builder.AddAttribute(516, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { StartEdit(sec); }));
                    builder.AddContent(517, "Edit the words");
                    builder.CloseElement();
                    builder.OpenElement(519, "button");
                    builder.AddAttribute(520, "type", "button");
                    builder.AddAttribute(521, "class", "sa-link");
                    builder.AddAttribute(522, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OnOpenClause.InvokeAsync(sec.ClauseId)));
                    builder.AddContent(523, "Open in the clause library");
                    builder.CloseElement();
                    if (doc.HasDraft)
                    {
                        builder.OpenElement(524, "button");
                        builder.AddAttribute(525, "type", "button");
                        builder.AddAttribute(526, "class", "sa-link");
                        builder.AddAttribute(527, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { StartHeading(sec); }));
                        builder.AddContent(528, "Heading in this template");
                        builder.CloseElement();
                        builder.OpenElement(530, "button");
                        builder.AddAttribute(531, "type", "button");
                        builder.AddAttribute(532, "class", "sa-link sa-muted");
                        builder.AddAttribute(533, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(sec.Id)));
                        builder.AddContent(534, "Remove from this template");
                        builder.CloseElement();
                    }
                }
                builder.CloseElement();
            }
            // The placeholder shows the clause's own heading when there is one.
            if (_headingFor == sec.Id)
            {
                builder.OpenElement(535, "div");
                builder.AddAttribute(536, "class", "sa-heading-edit");
                builder.OpenElement(537, "input");
                builder.AddAttribute(538, "class", "sa-fld");
                builder.AddAttribute(539, "placeholder", sec.ClauseTitle ?? "The clause's own heading");
                builder.AddAttribute(540, "value", BindConverter.FormatValue(_heading));
                builder.AddAttribute(541, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _heading = value, _heading));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.AddMarkupContent(543, "<span class=\"sa-k sa-scope\">The heading this clause prints under in THIS template only. Empty keeps the clause's own.</span>");
                builder.OpenElement(544, "button");
                builder.AddAttribute(545, "type", "button");
                builder.AddAttribute(546, "class", "sa-link sa-muted");
                builder.AddAttribute(547, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _headingFor = null; }));
                builder.AddContent(548, "Cancel");
                builder.CloseElement();
                builder.OpenComponent<DsButtonPrimary>(550);
                builder.AddComponentParameter(551, "Label", "Save");
                builder.AddComponentParameter(552, "Hotkey", "save");
                builder.AddComponentParameter(553, "Size", "record");
                builder.AddComponentParameter(554, "Busy", _busy);
                builder.AddComponentParameter(555, "OnClick", EventCallback.Factory.Create(this, () => SaveHeadingAsync(sec.Id)));
                builder.CloseComponent();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the wording editor: a textarea, a grammar check, the assist buttons, an optional
    /// brief, a suggestion or assist error, and the save foot.
    /// </summary>
    private void RenderClauseEditor(RenderTreeBuilder builder, SaTemplateSectionDto sec)
    {
        builder.OpenElement(374, "textarea");
        builder.AddAttribute(375, "class", "sa-ta");
        builder.AddAttribute(376, "spellcheck", "true");
        builder.AddAttribute(377, "value", BindConverter.FormatValue(_draft));
        // oninput keeps _draft current on each keystroke, so the grammar check and HoldsTyping see
        // what is typed.
        builder.AddAttribute(378, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _draft = value, _draft));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.OpenComponent<DsGrammar>(380);
        builder.AddComponentParameter(381, "Value", _draft);
        builder.AddComponentParameter(382, "Label", "The section's wording");
        // The grammar field's check runs through TidyAsync.
        builder.AddComponentParameter(383, "Check", (Func<string, string, Task<DsGrammarProposal>>)TidyAsync);
        builder.CloseComponent();

        builder.OpenElement(384, "div");
        builder.AddAttribute(385, "class", "sa-assist");
        builder.OpenElement(386, "button");
        builder.AddAttribute(387, "type", "button");
        builder.AddAttribute(388, "class", "sa-ab");
        // Both assist buttons are disabled while any assist request is running.
        builder.AddAttribute(389, "disabled", _assisting != null);
        builder.AddAttribute(390, "title", "Rewrite in plain English, keeping every obligation the same");
        builder.AddAttribute(391, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AssistAsync("plain")));
        builder.AddContent(392, _assisting == "plain" ? "Rewriting…" : "Plain English");
        builder.CloseElement();
        builder.OpenElement(394, "button");
        builder.AddAttribute(395, "type", "button");
        builder.AddAttribute(396, "class", "sa-ab");
        builder.AddAttribute(397, "disabled", _assisting != null);
        builder.AddAttribute(398, "title", "Write what the clause should say, or paste the wording you have been given, and Raldalio drafts it");
        builder.AddAttribute(399, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _brief = !_brief; }));
        builder.AddMarkupContent(400, "Draft with Raldalio");
        builder.CloseElement();
        builder.AddMarkupContent(402, "<span class=\"sa-k sa-assist-note\">Tokens are left as they are.</span>");
        builder.CloseElement();

        // The brief panel shows only while toggled on. A successful assist closes it.
        if (_brief)
        {
            // RaldalioAskRules.RoomLine is given the brief's length and may return null. When it
            // returns text, the line is drawn and linked through aria-describedby.
            var room = RaldalioAskRules.RoomLine(_briefText.Length);
            builder.OpenElement(403, "div");
            builder.AddAttribute(404, "class", "sa-brief");
            builder.OpenElement(405, "textarea");
            builder.AddAttribute(406, "class", "sa-brf");
            builder.AddAttribute(407, "maxlength", 4000);
            builder.AddAttribute(408, "aria-describedby", room == null ? null : "sa-brief-room");
            builder.AddAttribute(409, "placeholder", "What should this clause say? Write the idea in your own words, or paste the wording the funder gave you.");
            builder.AddAttribute(410, "value", BindConverter.FormatValue(_briefText));
            builder.AddAttribute(411, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => _briefText = value, _briefText));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            if (room != null)
            {
                builder.OpenElement(412, "span");
                builder.AddAttribute(413, "class", "sa-k");
                builder.AddAttribute(414, "id", "sa-brief-room");
                builder.AddContent(415, room);
                builder.CloseElement();
            }
            builder.OpenElement(416, "div");
            builder.AddAttribute(417, "class", "sa-brief-foot");
            builder.OpenElement(418, "span");
            builder.AddAttribute(419, "class", "sa-k sa-brief-note");
            // The note depends on whether the current draft is blank.
            builder.AddContent(420, string.IsNullOrWhiteSpace(_draft)
                ? "There is no wording yet, so this writes the clause."
                : "The wording above goes with it, so you can ask for a change to it or for something different.");
            builder.CloseElement();
            builder.OpenElement(422, "button");
            builder.AddAttribute(423, "type", "button");
            builder.AddAttribute(424, "class", "sa-link sa-muted");
            builder.AddAttribute(425, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _brief = false; }));
            builder.AddContent(426, "Cancel");
            builder.CloseElement();
            builder.OpenElement(428, "button");
            builder.AddAttribute(429, "type", "button");
            builder.AddAttribute(430, "class", "sa-ab");
            builder.AddAttribute(431, "disabled", _assisting != null);
            builder.AddAttribute(432, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AssistAsync("draft")));
            builder.AddContent(433, _assisting == "draft" ? "Drafting…" : "Draft it");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        // A suggestion is shown in place of any assist error. The else branch shows the error only
        // when there is no suggestion.
        if (_suggestion is { } suggestion)
        {
            builder.OpenElement(434, "div");
            builder.AddAttribute(435, "class", "sa-sugg");
            builder.OpenElement(436, "div");
            builder.AddAttribute(437, "class", "sa-sugg-head");
            builder.AddContent(438, _suggestionHeading);
            builder.CloseElement();
            builder.OpenElement(440, "div");
            builder.AddAttribute(441, "class", "sa-sugg-body");
            builder.AddContent(442, suggestion);
            builder.CloseElement();
            // The same warning as the tidy note, built from _tokensLost, and shown only when at
            // least one token is lost.
            if (_tokensLost.Count > 0)
            {
                builder.OpenElement(443, "div");
                builder.AddAttribute(444, "class", "sa-sugg-warn");
                builder.AddMarkupContent(445, "This drops ");
                builder.AddContent(446, string.Join(", ", _tokensLost.Select(t => "‹" + t + "›")));
                builder.AddMarkupContent(447, " — ");
                builder.AddContent(448, _tokensLost.Count == 1 ? "that placeholder" : "those placeholders");
                builder.AddMarkupContent(449, " would stop resolving on every agreement generated from now.");
                builder.CloseElement();
            }
            builder.OpenElement(450, "div");
            builder.AddAttribute(451, "class", "sa-sugg-foot");
            builder.AddMarkupContent(452, "<span class=\"sa-gap\"></span>");
            builder.OpenElement(453, "button");
            builder.AddAttribute(454, "type", "button");
            builder.AddAttribute(455, "class", "sa-link sa-muted");
            builder.AddAttribute(456, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DropSuggestion));
            builder.AddContent(457, "Discard");
            builder.CloseElement();
            builder.OpenElement(459, "button");
            builder.AddAttribute(460, "type", "button");
            builder.AddAttribute(461, "class", "sa-link");
            builder.AddAttribute(462, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UseSuggestion));
            builder.AddContent(463, "Use this");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (_assistError is { } assistError)
        {
            builder.OpenElement(464, "div");
            builder.AddAttribute(465, "class", "sa-sugg sa-sugg-failed");
            builder.AddMarkupContent(466, "<div class=\"sa-sugg-head\">Raldalio could not answer</div>");
            builder.OpenElement(467, "div");
            builder.AddAttribute(468, "class", "sa-sugg-body");
            builder.AddContent(469, assistError);
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.OpenElement(470, "div");
        builder.AddAttribute(471, "class", "sa-sec-foot");
        builder.OpenElement(472, "span");
        builder.AddAttribute(473, "class", "sa-k sa-scope");
        // The save scope text comes from the section, beside Cancel and Save the words.
        builder.AddContent(474, sec.SaveScope);
        builder.CloseElement();
        builder.OpenElement(476, "button");
        builder.AddAttribute(477, "type", "button");
        builder.AddAttribute(478, "class", "sa-link sa-muted");
        builder.AddAttribute(479, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddContent(480, "Cancel");
        builder.CloseElement();
        builder.OpenComponent<DsButtonPrimary>(482);
        builder.AddComponentParameter(483, "Label", "Save the words");
        builder.AddComponentParameter(484, "Hotkey", "save");
        builder.AddComponentParameter(485, "Size", "record");
        builder.AddComponentParameter(486, "Busy", _busy);
        builder.AddComponentParameter(487, "OnClick", EventCallback.Factory.Create(this, () => SaveWordsAsync(sec)));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws a plan section. When it is selected it shows its print options and removal.
    /// </summary>
    private void RenderPlan(RenderTreeBuilder builder, SaTemplateDetailDto doc, SaTemplateSectionDto sec, bool on)
    {
        builder.OpenElement(556, "div");
        builder.AddAttribute(557, "class", "sa-sec sa-plan");
        builder.AddAttribute(558, "data-on", on ? "1" : "0");
        builder.AddAttribute(559, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { Select(sec.Id); }));
        builder.OpenComponent<DsCardHead>(560);
        builder.AddComponentParameter(561, "Title", sec.Label);
        builder.AddComponentParameter(562, "Level", 0);
        builder.AddComponentParameter(563, "Size", "body");
        builder.AddComponentParameter(564, "Tight", true);
        builder.AddComponentParameter(565, "Note", sec.Note);
        builder.CloseComponent();

        // A printed document is shown through the document view when present. Otherwise the body
        // text shows, flagged with data-empty.
        if (sec.Printed is { } printed)
        {
            builder.OpenElement(566, "div");
            builder.AddAttribute(567, "class", "sa-plan-doc");
            builder.OpenComponent<AgreementDocView>(568);
            builder.AddComponentParameter(569, "Doc", printed);
            builder.AddComponentParameter(570, "PartsOnly", true);
            builder.CloseComponent();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(571, "div");
            builder.AddAttribute(572, "class", "sa-plan-body");
            builder.AddAttribute(573, "data-empty", sec.IsEmpty ? "1" : "0");
            builder.AddContent(574, sec.Body);
            builder.CloseElement();
        }
        // The print summary shows only for sections that have print options.
        if (sec.PrintOptions.Count > 0)
        {
            builder.OpenElement(575, "div");
            builder.AddAttribute(576, "class", "sa-print-sum");
            builder.AddContent(577, "Prints: ");
            builder.AddContent(578, sec.PrintSummary);
            builder.CloseElement();
        }
        if (on && sec.PrintOptions.Count > 0)
        {
            // The checkboxes are editable only for an author on a draft, and not while a write is
            // busy.
            var canEdit = _canAuthor && doc.HasDraft;
            builder.OpenElement(579, "div");
            builder.AddAttribute(580, "class", "sa-print");
            builder.AddMarkupContent(581, "<span class=\"sa-k\">What prints</span>");
            builder.OpenElement(582, "div");
            builder.AddAttribute(583, "class", "sa-print-list");
            foreach (var opt in sec.PrintOptions)
            {
                builder.OpenComponent<DsInputCheckbox>(584);
                builder.AddComponentParameter(585, "Label", opt.Label);
                builder.AddComponentParameter(586, "Checked", opt.On);
                builder.AddComponentParameter(587, "Disabled", !canEdit || _busy);
                // Each checkbox sends its own key and new value to SetPrintAsync.
                builder.AddComponentParameter(588, "CheckedChanged", EventCallback.Factory.Create<bool>(this, v => SetPrintAsync(sec, opt.Key, v)));
                builder.CloseComponent();
            }
            builder.CloseElement();
            if (sec.PrintFixedNote is { Length: > 0 } fixedNote)
            {
                builder.OpenElement(589, "span");
                builder.AddAttribute(590, "class", "sa-k sa-scope");
                builder.AddContent(591, fixedNote);
                builder.CloseElement();
            }
            // On a published template without a draft, authors are told to press Edit first.
            if (_canAuthor && doc.IsActive && !doc.HasDraft)
            {
                builder.AddMarkupContent(592, "<span class=\"sa-k sa-scope\">Press Edit to change what prints. Agreements already generated keep what they printed.</span>");
            }
            builder.CloseElement();
        }
        if (on)
        {
            builder.OpenElement(593, "div");
            builder.AddAttribute(594, "class", "sa-sec-foot");
            builder.OpenElement(595, "span");
            builder.AddAttribute(596, "class", "sa-k sa-scope");
            builder.AddContent(597, sec.SnapshotNote);
            builder.CloseElement();
            // Removal needs an author and a draft.
            if (_canAuthor && doc.HasDraft)
            {
                builder.OpenElement(598, "button");
                builder.AddAttribute(599, "type", "button");
                builder.AddAttribute(600, "class", "sa-link sa-muted");
                builder.AddAttribute(601, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveAsync(sec.Id)));
                builder.AddContent(602, "Remove from this template");
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
