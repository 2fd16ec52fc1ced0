using Raldalio.Application.DTOs.Agreements;
using Raldalio.Client;
using Raldalio.Core.Agreements;
using Raldalio.Core.Clauses;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using EvtaRel.UI.Services.SaveStatus;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Agreements;

/// <summary>
/// The clause library — standard agreement sections authored with placeholders.
/// </summary>
/// <remarks>
/// <para>A clause is the repeated thing. It is held once and a template points at it, so
/// editing it edits every agreement it is used in; that is the point, and it is why this
/// pane says how many templates hold a clause before it lets anyone archive one.</para>
/// <para>Every placeholder in a wording has to resolve at generation, so the rail beside the
/// editor lists the vocabulary with what each token renders as for the preview client.</para>
/// <para>The Raldalio assistance beside the wording is <strong>draft and stay</strong>. It
/// proposes wording to be <em>used</em> or <em>discarded</em>; it never saves.</para>
/// </remarks>
public partial class ClausesPane : ComponentBase, IDisposable
{
    private KeptLoad? _kept;

    /// <summary>
    /// Created on first use rather than at construction, because Provider is only injected after
    /// the component is constructed.
    /// </summary>
    private KeptLoad Kept => _kept ??= KeptLoad.For(Provider);

    [Parameter]
    public bool CanAuthor { get; set; }

    [Parameter]
    public EventCallback<(int? Total, int? Missing)> CountChanged { get; set; }

    [Parameter]
    public EventCallback OnChanged { get; set; }

    private bool _canAuthor => CanAuthor;

    /// <summary>
    /// The tracker that asks this pane to read its table again when its data may have changed.
    /// </summary>
    [CascadingParameter]
    public FreshnessTracker? Freshness { get; set; }

    /// <summary>Taken when the freshness source is registered, so it can be given back.</summary>
    private FreshnessSource? _freshnessSource;

    /// <summary>The registration of this pane's unsaved edit with the editor registry.</summary>
    private IDisposable? _tracked;

    public void Dispose()
    {
        // Gives back the freshness registration and the editor tracking, so a closed pane no
        // longer receives refreshes or counts as unsaved.
        _freshnessSource?.Dispose();
        _tracked?.Dispose();
    }

    /// <summary>Whether the enclosing window is still open. Guards a task that finishes late.</summary>
    [CascadingParameter]
    public WindowLifetime? Lifetime { get; set; }

    /// <summary>Where an unsaved edit is reported.</summary>
    [Inject] private EditorRegistry Editors { get; set; } = default!;

    /// <summary>Where a failed save and its <em>Try again</em> appear.</summary>
    [Inject] private SaveStatusState SaveStatus { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;
    [Inject] private IServiceProvider Provider { get; set; } = default!;


    private List<SaClauseListDto> _rows = new();
    private List<IGrouping<string, SaClauseListDto>> _groups = new();
    private List<SaPlaceholderDto> _placeholders = new();
    private List<string> _categories = new();

    private int? _openId;
    private SaClauseDetailDto? _record;
    private bool _showArchived;
    private int _archivedCount;
    private bool _holders;

    private bool _new;
    /// <summary>The clause a new one was started from, when it is a copy rather than blank.</summary>
    private (int Id, string Name)? _copyOf;
    private bool _loading = true;
    private bool _busy;
    private bool _dirty;
    private string? _listFailure;
    private string? _error;

    private string _name = string.Empty;
    private string _title = string.Empty;
    private string _category = string.Empty;
    private string _content = string.Empty;

    private bool _brief;
    private string _briefText = string.Empty;

    private string? _assisting;
    private string? _suggestion;
    private string _suggestionHeading = string.Empty;
    private List<string> _tokensLost = new();
    private string? _assistError;

    private bool _naming;
    private string? _nameSuggestion;
    private string? _nameError;

    /// <inheritdoc/>
    protected override void OnInitialized() => _tracked = Editors.Track(() => _dirty ? EditorRegistry.Name("Agreement clause", _name) : null, Lifetime?.Closed ?? CancellationToken.None);

    /// <inheritdoc/>
    protected override void OnParametersSet() => _freshnessSource ??= Freshness?.Register(RefreshForPillAsync);

    /// <summary>Reads the table again when the freshness triggers have fired, if nothing is mid-edit.</summary>
    private async Task RefreshForPillAsync()
    {
        // A reload ends in OpenAsync, which overwrites the edit fields from the server. Skipping
        // it while dirty or new keeps unsaved typing from being lost.
        if (_dirty || _new)
        {
            return;
        }

        // The tracker may call this from outside the renderer's context, so the reload and the
        // re-render are marshalled through InvokeAsync.
        await InvokeAsync(ReloadAsync);
        await InvokeAsync(StateHasChanged);
    }

    /// <inheritdoc/>
    protected override async Task OnInitializedAsync()
    {
        await LoadAsync();
        // The placeholders are read after the list, and a failure here never reaches the list's
        // error state.
        await LoadPlaceholdersAsync();
    }

    /// <summary>Reloads the list and the open clause.</summary>
    public async Task ReloadAsync()
    {
        await LoadAsync();
        if (_openId is { } id)
        {
            // Reopening replaces the edit fields with the saved copy of the clause that was open.
            await OpenAsync(id);
        }
    }

    /// <summary>Loads the list, opening the first clause when none is open.</summary>
    /// <remarks>
    /// Kept with <see cref="KeptLoad"/>: this is visited one destination at a time, and a badge
    /// that flashed empty on every return would tell the user the library is empty when it is
    /// not. The archived count is read in the same reading as the list, so the two cannot
    /// disagree with each other either.
    /// </remarks>
    private async Task LoadAsync()
    {
        _loading = true;
        _listFailure = null;
        // Renders the loading state before the read begins.
        StateHasChanged();
        try
        {
            await Kept.RunAsync(
                KeptScreens.Key("agreements.clauses", _showArchived),
                async () =>
                {
                    var rows = await Api.GetAgreementClausesAsync(_showArchived);
                    // When archived clauses are shown, the count comes from the rows already read,
                    // so no second call is made. Otherwise a second read with includeArchived
                    // supplies it, and it belongs to the same ListRead as the rows.
                    var archived = _showArchived ? rows.Count : (await Api.GetAgreementClausesAsync(archived: true)).Count;
                    return new ListRead(rows, archived);
                },
                read =>
                {
                    _rows = read.Rows;
                    _groups = _rows.GroupBy(r => r.Category).ToList();
                    _categories = _rows.Select(r => r.Category).Distinct().OrderBy(c => c).ToList();
                    _archivedCount = read.Archived;
                },
                () =>
                {
                    _loading = false;
                    StateHasChanged();
                });
            // Tells the tracker the data is current as of this read.
            _freshnessSource?.Loaded();
            await CountChanged.InvokeAsync((_rows.Count, _rows.Count));

            // Opens the first row when nothing is open or the open clause is not in this list.
            // That happens after archiving or toggling, which both clear _openId.
            if (_rows.Count > 0 && (_openId is null || _rows.All(r => r.Id != _openId)))
            {
                await OpenAsync(_rows[0].Id);
            }
            else if (_rows.Count == 0)
            {
                // With an empty list there is nothing left to show in the editor.
                _record = null;
            }
        }
        catch (Exception ex)
        {
            // Clears the rows so an outdated list is not drawn beside the failure. The counts are
            // reported as unknown.
            _rows = [];
            _groups = [];
            _listFailure = ex.ToUserMessage();
            await CountChanged.InvokeAsync((null, null));
        }
        finally
        {
            _loading = false;
            StateHasChanged();
        }
    }

    /// <summary>Loads the placeholder vocabulary, which is everyone's and so is not versioned.</summary>
    private async Task LoadPlaceholdersAsync()
    {
        try
        {
            _placeholders = await Api.GetAgreementPlaceholdersAsync();
        }
        catch
        {
            // The rail is a convenience; a failure to read it does not block editing.
            _placeholders = [];
        }

        StateHasChanged();
    }

    /// <summary>Opens a clause in the editor.</summary>
    public async Task OpenAsync(int clauseId)
    {
        _error = null;
        _new = false;
        _copyOf = null;
        _openId = clauseId;
        _holders = false;
        // A suggestion belongs to the wording it was asked about, so it is dropped when another
        // clause opens.
        DropSuggestion();
        _nameSuggestion = null;
        _nameError = null;
        try
        {
            _record = await Api.GetAgreementClauseAsync(clauseId);
            // The fields are overwritten only when a record comes back, and _dirty is cleared only
            // then.
            if (_record is { } x)
            {
                _name = x.Name;
                _title = x.Title;
                _category = x.Category;
                // Display may be null; the empty string keeps the bound text non-null.
                _content = x.Display ?? string.Empty;
                _dirty = false;
            }
        }
        catch (Exception ex)
        {
            _record = null;
            _error = ex.ToUserMessage();
        }

        StateHasChanged();
    }

    /// <summary>Starts a new, unsaved clause.</summary>
    public void StartNew()
    {
        _new = true;
        _copyOf = null;
        _record = null;
        _openId = null;
        _name = string.Empty;
        _title = string.Empty;
        // Defaults to the first category in alphabetical order, or "General" when the library has
        // no categories yet.
        _category = _categories.FirstOrDefault() ?? "General";
        _content = string.Empty;
        _dirty = false;
        DropSuggestion();
        StateHasChanged();
    }

    /// <summary>
    /// Starts a new clause from the clause being viewed, instead of from a blank one.
    /// </summary>
    /// <remarks>
    /// This is how a variant of a clause gets made: a copy kept under its own name, not one
    /// clause that always has a part or never has it. The copy is unsaved until it is saved,
    /// like <see cref="StartNew"/>, and a different name is drafted for it so that two templates
    /// cannot end up holding two clauses called the same thing.
    /// </remarks>
    private void Duplicate()
    {
        if (_record is not { } source)
        {
            return;
        }

        _copyOf = (source.Id, source.Name);
        _new = true;
        // Clearing the record and setting _new sends the next save to CreateAsync, not to an
        // overwrite of the source.
        _record = null;
        _openId = null;
        _holders = false;
        // A copy is never a blind overwrite, so the name is the one thing the copy visibly
        // needs to be changed before it is kept.
        _name = ClauseRules.CopyName(_name);
        _dirty = false;
        DropSuggestion();
        _nameSuggestion = null;
        _nameError = null;
        _error = null;
    }

    /// <summary>Leaves the copy that was being started, and returns to the clause it was taken from.</summary>
    private async Task CancelNewAsync()
    {
        (int Id, string Name)? copied = _copyOf;
        _new = false;
        _copyOf = null;
        // A blank new clause has no source, so cancelling it leaves the card empty.
        if (copied is { } c)
        {
            await OpenAsync(c.Id);
        }
    }

    /// <summary>Shows or hides archived clauses.</summary>
    private async Task ToggleArchivedAsync()
    {
        _showArchived = !_showArchived;
        // Cleared so the reload opens the first row of the other list.
        _openId = null;
        await LoadAsync();
    }

    /// <summary>Marks the open clause as edited.</summary>
    private void MarkDirty() => _dirty = true;

    /// <summary>Saves the open clause as a new one.</summary>
    private async Task CreateAsync()
    {
        _busy = true;
        _error = null;
        try
        {
            var id = await Api.CreateAgreementClauseAsync(new SaClauseSaveRequest
            {
                Name = _name, Title = _title, Category = _category, Content = _content,
            });
            // _new is cleared before the reload, so the refresh guard no longer blocks, and the
            // new id is then opened.
            _new = false;
            await LoadAsync();
            await OpenAsync(id);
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

    /// <summary>Saves the open clause's edits.</summary>
    private async Task SaveAsync()
    {
        if (_record is not { } x)
        {
            return;
        }

        _busy = true;
        _error = null;
        // The using ends the status scope on every path, including a thrown save.
        using var status = SaveStatus.Begin("Clause");
        try
        {
            await Api.SaveAgreementClauseAsync(x.Id, new SaClauseSaveRequest
            {
                Name = _name, Title = _title, Category = _category, Content = _content,
            });
            // Success is reported as soon as the server accepts the save. The reload that follows
            // catches its own failure.
            await status.SucceededAsync();
            _dirty = false;
            await LoadAsync();
            await OpenAsync(x.Id);
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _error = ex.ToUserMessage();
            // Falls back to fixed text when no message was produced.
            await status.FailedAsync(_error ?? "It did not save.");
        }
        finally
        {
            _busy = false;
            StateHasChanged();
        }
    }

    /// <summary>Archives or restores the open clause.</summary>
    private async Task SetArchivedAsync(bool archived)
    {
        if (_record is not { } x)
        {
            return;
        }

        _busy = true;
        _error = null;
        try
        {
            await Api.SetAgreementClauseArchivedAsync(x.Id, archived);
            // The clause leaves the current list once archived or restored. Clearing the id lets
            // LoadAsync open the first remaining row.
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
    /// Asks Raldalio to redraft the wording, or draft it from a brief.
    /// </summary>
    /// <remarks>
    /// The answer is only ever shown beneath the editor to be used or discarded; it is never
    /// written to the field by this call.
    /// </remarks>
    private async Task AssistAsync(string kind)
    {
        _assisting = kind;
        // Any earlier suggestion or assist error is cleared before the new request.
        DropSuggestion();
        StateHasChanged();

        try
        {
            var result = await Api.SuggestClauseWordingAsync(new SaClauseAssistRequest
            {
                Kind = kind,
                Text = _content,
                Brief = _briefText,
            });

            _suggestion = result.Suggestion;
            _suggestionHeading = result.Heading;
            _tokensLost = result.TokensLost;
            // The brief closes only on success, so its text stays for another try after a failure.
            _brief = false;
        }
        catch (Exception ex)
        {
            _assistError = ex.ToUserMessage();
        }
        finally
        {
            _assisting = null;
            StateHasChanged();
        }
    }

    /// <summary>
    /// Proposes the clause wording's own good style, shown through <see cref="DsGrammar"/>'s
    /// differences view.
    /// </summary>
    /// <remarks>
    /// Asks the server to tidy the wording into house style. Nothing is written until the user
    /// takes the change, and a change that drops a placeholder says so.
    /// </remarks>
    private async Task<DsGrammarProposal?> TidyAsync(string text, string label)
    {
        var result = await Api.SuggestClauseWordingAsync(new SaClauseAssistRequest { Kind = "tidy", Text = text });
        // A null warning means the tidy kept every placeholder. With several dropped, the message
        // lists each one and uses the plural.
        var breaks = result.TokensLost.Count == 0
            ? null
            : $"This drops {string.Join(", ", result.TokensLost.Select(t => "‹" + t + "›"))}: {(result.TokensLost.Count == 1 ? "that placeholder" : "those placeholders")} would stop resolving on every agreement generated from now.";
        // When no suggestion comes back, the original text is used, so the proposal holds only the
        // house-style changes.
        return DsGrammarProposal.From(text, Raldalio.Client.Profile.PlanGrammar.HouseStyle(result.Suggestion ?? text), breaks);
    }

    /// <summary>Takes the suggestion as the new wording, for the user to save if they choose.</summary>
    private void UseSuggestion()
    {
        if (_suggestion is { } x)
        {
            _content = x;
            // Marks the pane edited; nothing is saved until the user saves.
            _dirty = true;
        }

        DropSuggestion();
    }

    /// <summary>Throws the suggestion away.</summary>
    private void DropSuggestion()
    {
        _suggestion = null;
        _suggestionHeading = string.Empty;
        _tokensLost = [];
        _assistError = null;
    }

    /// <summary>Asks Raldalio for a clause name drafted from the wording.</summary>
    private async Task SuggestNameAsync()
    {
        _naming = true;
        _nameSuggestion = null;
        _nameError = null;
        StateHasChanged();
        try
        {
            var result = await Api.SuggestClauseNameAsync(new SaClauseNameRequest { Text = _content });
            _nameSuggestion = result.Name;
        }
        catch (Exception ex)
        {
            // The name stays editable by hand whatever this does.
            _nameError = ex.ToUserMessage();
        }
        finally
        {
            _naming = false;
            StateHasChanged();
        }
    }

    /// <summary>Takes the suggested name as the clause's name, for the user to save if they choose.</summary>
    private void UseName()
    {
        if (_nameSuggestion is { } x)
        {
            _name = x;
            _dirty = true;
        }

        // The offer is dismissed whether or not it was taken.
        _nameSuggestion = null;
    }

    /// <summary>Appends a placeholder to the wording, separated from what is there.</summary>
    private void AppendToken(string key)
    {
        var token = "‹" + key + "›";
        // Trailing whitespace is trimmed and a single space is added: "Pay the fee  " with key Fee
        // becomes "Pay the fee ‹Fee›". An empty wording takes the token alone.
        _content = _content.Length == 0 ? token : _content.TrimEnd() + " " + token;
        _dirty = true;
    }

    private static string PlaceholderTitle(SaPlaceholderDto placeholder) => placeholder.Resolved
        ? $"Add {placeholder.Key} to the end of the wording — it resolves to {placeholder.Example} for the preview client"
        : $"Add {placeholder.Key} to the end of the wording — it does not resolve for the preview client";

    /// <summary>One reading of the list together with the archived count.</summary>
    private sealed record ListRead(List<SaClauseListDto> Rows, int Archived);
}
