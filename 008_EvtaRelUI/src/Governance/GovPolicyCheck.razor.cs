using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core.Governance;
using Raldalio.Core.Time;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;
using static Raldalio.Core.Governance.GovernanceRules;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Checks an imported policy's text against the pages of the file it came from. Every file line that
/// is missing from the text is shown as a gap that can be put back, left out, or marked as changed on
/// purpose; the text is then saved as a version of the policy or kept as a draft.
/// </summary>
public partial class GovPolicyCheck : ComponentBase, IDisposable
{
    /// <summary>How long after the last edit before the check is saved on its own, so a browser that
    /// dies between saves has lost little.</summary>
    public static readonly System.TimeSpan IdleSave = System.TimeSpan.FromSeconds(30);

    private static readonly (PolicyBlockKind Kind, string Name)[] Kinds =
    [
        (PolicyBlockKind.Heading, "Heading"),
        (PolicyBlockKind.Clause, "Clause"),
        (PolicyBlockKind.Paragraph, "Paragraph"),
        (PolicyBlockKind.Bullet, "Bullet"),
    ];

    /// <summary>
    /// One number, a dot and another number at the start, as in "4.1".
    /// </summary>
    private static readonly Regex ClauseNumber = new(@"^\d+\.\d+", RegexOptions.Compiled);
    private static readonly Regex BulletMark = new(@"^[•\-–·▪●○◦]\s", RegexOptions.Compiled);
    /// <summary>
    /// A number, an optional dot, then whitespace, as in "3 " or "3. ".
    /// </summary>
    private static readonly Regex HeadingNumber = new(@"^\d+\.?\s", RegexOptions.Compiled);

    [Parameter, EditorRequired] public GovIndex Index { get; set; } = default!;
    [Parameter, EditorRequired] public GovDocumentDto Document { get; set; } = default!;
    [Parameter, EditorRequired] public GovPolicyDraftDto Draft { get; set; } = default!;
    [Parameter] public EventCallback OnClosed { get; set; }
    [Parameter] public EventCallback OnChanged { get; set; }
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }
    [Inject] EditorRegistry Editors { get; set; } = default!;
    [Inject] IFileOpener Files { get; set; } = default!;
    [Inject] IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>The text under review: the blocks the import made, plus any the user has made, in
    /// the order they stand.</summary>
    private List<PolicyBlock> _blocks = [];
    /// <summary>What has been decided not to put back, as pulled out of <see cref="Draft"/> on load.</summary>
    private HashSet<string> _leftOut = new(StringComparer.Ordinal);
    /// <summary>Keys of the file lines the user has changed on purpose; the check does not count them
    /// as missing.</summary>
    private HashSet<string> _changed = new(StringComparer.Ordinal);
    /// <summary>The ids of the blocks the user has rewritten.</summary>
    private readonly HashSet<string> _edited = new(StringComparer.Ordinal);
    /// <summary>The rows of the file's version history; and whether the newest row is the version this
    /// file itself is.</summary>
    private List<PolicyHistoryRow>? _history;
    private bool _newestIsThis = true;
    /// <summary>The history rows that become earlier versions of the policy, less those already in its
    /// history; empty while there is no history to read.</summary>
    private IReadOnlyList<PolicyHistoryRow> Earlier =>
        _history is null ? []
        : PolicyHistory.New(PolicyHistory.Earlier(PolicyHistory.Tidy(_history), _newestIsThis), Draft.HistoryAfter);
    /// <summary>The number this text will have: the draft's number, counted on past the earlier
    /// versions the file's history adds.</summary>
    private int ThisNumber => Draft.Number + Earlier.Count;
    /// <summary>What is wrong with the history rows, if anything; null while there is no history.</summary>
    private string? HistoryProblem => _history is null ? null
        : PolicyHistory.Problem(Earlier, _approval == ImportApproval.Yes ? _approvedOn : null, Index.Today);
    private void SetNewest(bool on) { _newestIsThis = on; Edited(); }
    private void AddRow()
    {
        // Rows are capped at 100. The Add button is disabled at the same count.
        if (_history is null || _history.Count >= 100) { return; }

        // Before this file's own row, which stays the version it is: a row added under it would
        // become the head, and number the policy behind the version already settled.
        var at = _newestIsThis && _history.Count > 0 ? _history.Count - 1 : _history.Count;
        _history.Insert(at, new PolicyHistoryRow(null, null, null, null, null));
        Edited();
    }
    private void RemoveRow(int i)
    {
        if (_history is null || i >= _history.Count) { return; }
        _history.RemoveAt(i); Edited();
    }
    private void SetRow(int i, Func<PolicyHistoryRow, PolicyHistoryRow> change)
    {
        if (_history is null || i >= _history.Count) { return; }
        _history[i] = change(_history[i]); Edited();
    }

    private int? _editing;
    private bool _editAdded;
    private bool _focusEdit;
    private string _editText = "";
    private Microsoft.AspNetCore.Components.ElementReference _editBox;
    private ImportApproval _approval = ImportApproval.None;
    private string _approvedBy = "";
    private DateTime? _approvedOn;
    private DateTime? _nextReview;
    /// <summary>Which "new:" gap the page is shown starting at.</summary>
    private int _at;
    /// <summary>The block whose location in the file is shown, or null while that drawer is closed.</summary>
    private int? _picked;
    private int _page = 1;

    private PolicyCheckResult _result = new([], [], []);
    private bool _numbered = true;
    private DateTime _savedAt;
    private bool _dirty;
    private bool _busy;
    private bool _discardAsk;
    private bool _relayAsk;
    private string? _problem;
    private string? _saveLine;
    private Timer? _idle;
    private IDisposable? _tracked;
    private GovPolicyDraftDto? _loaded;

    protected override void OnInitialized()
    {
        // The registry shows this editor by name only while it has unsaved work. Tracking ends
        // with the window's lifetime, or never if there is none.
        _tracked = Editors.Track(() => _dirty ? EditorRegistry.Name("Policy import", Document.Title) : null,
            Lifetime?.Closed ?? default);
    }

    protected override void OnParametersSet()
    {
        // A parent re-render passes the same draft object back; only a different draft resets the
        // work, so unsaved edits survive a refresh.
        if (ReferenceEquals(Draft, _loaded)) { return; }   // not a refresh of this work
        _loaded = Draft;

        _blocks = [.. Draft.Blocks];
        _numbered = Draft.Numbered ?? true;
        _leftOut = new HashSet<string>(Draft.LeftOut, StringComparer.Ordinal);
        _changed = new HashSet<string>(Draft.ChangedLines, StringComparer.Ordinal);
        _edited.Clear();
        _history = Draft.History is null ? null : [.. Draft.History];
        _newestIsThis = Draft.HistoryNewestIsThis;
        _editing = null;
        _approvedBy = Draft.ApprovedBy ?? "";
        _approval = ImportApproval.None;
        _approvedOn = Draft.ApprovedOn;
        // A next review date already today or past is dropped, so only a future one is carried
        // into the approval.
        _nextReview = Document.NextReview is { } review && review.Date > Index.Today ? review : null;
        _savedAt = Draft.SavedAt;
        _dirty = false;
        _picked = null;
        _at = 0;

        Recheck();
        // Opens on the page of the first gap, or on page 1 when nothing is missing.
        _page = _result.Missing.Count > 0 ? _result.Missing[0].Page : 1;
    }

    public void Dispose()
    {
        _idle?.Dispose();
        _idle = null;
        _tracked?.Dispose();
        // Unsaved work is sent once more as the component goes away. The call is not awaited,
        // because Dispose cannot wait.
        if (_dirty) { _ = SaveAsync(); }
    }

    /// <summary>Checks the text against the file's pages.</summary>
    private void Recheck() =>
        _result = PolicyCheck.Check(Draft.Pages, _blocks, _leftOut, _changed);

    private PolicyBlock? Picked => _picked is { } i && i < _blocks.Count ? _blocks[i] : null;

    /// <summary>Takes the next or previous file line that has nothing left in the text, and shows its
    /// page. Wraps, because a document reviewed to its end should not end there.</summary>
    private void Step(int by)
    {
        if (_result.Missing.Count == 0) { return; }
        // Wraps both ways. With 5 gaps, stepping +1 from 4 gives (4+1+5)%5 = 0, and stepping -1
        // from 0 gives (0-1+5)%5 = 4. The Min first pulls a stale index back into range when the
        // list has shrunk.
        _at = ((Math.Min(_at, _result.Missing.Count - 1)) + by + _result.Missing.Count) % _result.Missing.Count;
        _page = _result.Missing[_at].Page;
    }

    // ------------------------------------------------------------------ fixing

    /// <summary>Puts the file's line back in as a block of its own, of the kind the line's own text
    /// gives it, and opens the new block.</summary>
    private void PutBack(PolicyMissing m)
    {
        var text = _result.Lines.FirstOrDefault(l => l.Key == m.Keys[0])?.Text ?? m.Text;
        // InsertAfter of -1 puts the line before the first block. The clamp keeps the index in
        // 0..Count when blocks have been taken out since the check.
        var at = Math.Clamp(m.InsertAfter + 1, 0, _blocks.Count);
        _blocks.Insert(at, new PolicyBlock(PolicyText.NewId(), KindOf(text), m.Text));
        // The block put back becomes the picked one, so its place in the file is shown.
        _picked = at;
        Changed();
    }

    /// <summary>Marks the gap's file lines as left out on purpose, so the check no longer counts them
    /// as missing.</summary>
    private void LeaveOut(PolicyMissing m)
    {
        foreach (var key in m.Keys) { _leftOut.Add(key); }
        Changed();
    }

    private void Undo(string key)
    {
        _leftOut.Remove(key);
        Changed();
    }

    /// <summary>Marks the gap's file lines as changed on purpose, so the check no longer counts them
    /// as missing.</summary>
    private void ChangedOnPurpose(PolicyMissing m)
    {
        foreach (var key in m.Keys) { _changed.Add(key); }
        Changed();
    }

    private void UndoChanged(string key)
    {
        _changed.Remove(key);
        Changed();
    }

    // ----------------------------------------------------------------- editing

    private void StartEdit()
    {
        if (_picked is not { } i || i >= _blocks.Count) { return; }
        _editing = i;
        _editAdded = false;
        _editText = _blocks[i].Text;
        _focusEdit = true;
    }

    /// <summary>Adds an empty block after the open one, of its kind unless that is a heading, and
    /// opens it for editing.</summary>
    private void AddAfter()
    {
        var at = _picked is { } i && i < _blocks.Count ? i + 1 : _blocks.Count;
        var kind = _picked is { } p && p < _blocks.Count && _blocks[p].Kind != PolicyBlockKind.Heading
            ? _blocks[p].Kind
            : PolicyBlockKind.Paragraph;
        _blocks.Insert(at, new PolicyBlock(PolicyText.NewId(), kind, ""));
        _picked = at;
        _editing = at;
        _editAdded = true;
        _editText = "";
        _focusEdit = true;
    }

    /// <summary>Keeps the edited text. A file line the text covered before the edit and no longer
    /// covers is taken as changed on purpose; a block edited down to nothing is taken out.</summary>
    private void FinishEdit()
    {
        if (_editing is not { } i || i >= _blocks.Count) { return; }

        // Collapses every run of whitespace, newlines included, to one space and trims the ends.
        // For example "a\n   b " becomes "a b".
        var text = Regex.Replace(_editText, @"\s+", " ").Trim();
        // An edit that ends empty removes the block. A block just added is removed by CancelEdit;
        // an existing block is taken out here, and the index is checked again first.
        if (text.Length == 0)
        {
            var added = _editAdded;
            CancelEdit();
            if (!added && i < _blocks.Count) { TakeOutAt(i); }
            return;
        }

        // Taken before the edited text is written back, so it holds the lines the text covered
        // before this edit. Empty blocks are left out, as they are when saving.
        var before = PolicyCheck.Check(Draft.Pages, _blocks.Where(b => b.Text.Length > 0).ToList(), _leftOut, _changed);
        var was = before.Lines.Where(l => l.State == PolicyLineState.Matched).Select(l => l.Key)
            .ToHashSet(StringComparer.Ordinal);
        // Unchanged text on an existing block closes the editor without marking anything edited or
        // scheduling a save.
        if (_blocks[i].Text == text && !_editAdded)
        {
            _editing = null;
            return;
        }

        _blocks[i] = _blocks[i] with { Text = text };
        _edited.Add(_blocks[i].Id);
        _editing = null;
        Recheck();
        // A line matched before the edit and missing after it was dropped by this edit, so it is
        // recorded as changed on purpose and not shown as a gap.
        foreach (var line in _result.Lines.Where(l => l.State == PolicyLineState.Missing && was.Contains(l.Key)))
        {
            _changed.Add(line.Key);
        }
        Changed();
    }

    private void CancelEdit()
    {
        // Only a block added by AddAfter that is still empty is removed. A cancelled edit of an
        // existing block keeps its old text.
        if (_editing is { } i && _editAdded && i < _blocks.Count && _blocks[i].Text.Length == 0)
        {
            _blocks.RemoveAt(i);
            _picked = null;
        }
        _editing = null;
        _editAdded = false;
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Focus is given only after the render that creates the edit box, since the element
        // reference exists only then.
        if (!_focusEdit || _editing is null) { return; }
        _focusEdit = false;
        // The box can be gone, or the JS runtime unavailable, by the time focus is asked for;
        // either case is ignored.
        try { await _editBox.FocusAsync(); }
        catch (JSException) { }
        catch (InvalidOperationException) { }
    }

    // ----------------------------------------------------- keeping and splitting

    private void Pick(int at) => _picked = _picked == at ? null : at;
    /// <summary>
    /// Marks the work edited only when the value really changes.
    /// </summary>
    private void SetNumbered(bool on) { if (_numbered != on) { _numbered = on; Edited(); } }
    private void SetKind(PolicyBlockKind kind)
    {
        if (_picked is not { } i || i >= _blocks.Count || _blocks[i].Kind == kind) { return; }
        _blocks[i] = _blocks[i] with { Kind = kind };
        Changed();
    }

    /// <summary>Joins the open block to the one above it, for what the converter split that is one
    /// thing. Becomes one block and is edited as one.</summary>
    private void JoinBefore()
    {
        if (_picked is not { } i || i <= 0 || i >= _blocks.Count) { return; }
        // The two texts are joined with one space between them.
        _blocks[i - 1] = _blocks[i - 1] with { Text = $"{_blocks[i - 1].Text} {_blocks[i].Text}" };
        _blocks.RemoveAt(i);
        _picked = i - 1;
        Changed();
    }

    private void TakeOut()
    {
        if (_picked is not { } i || i >= _blocks.Count) { return; }
        TakeOutAt(i);
    }

    private void TakeOutAt(int i)
    {
        _blocks.RemoveAt(i);
        _picked = null;
        Changed();
    }

    /// <summary>After a change to the check's inputs: checks again, keeps the current gap in range
    /// and schedules a save.</summary>
    private void Changed()
    {
        Recheck();
        // Keeps the current gap index inside the new list after fixes remove gaps; it is left
        // alone when there are none.
        if (_result.Missing.Count > 0) { _at = Math.Min(_at, _result.Missing.Count - 1); }
        Edited();
    }

    private void Edited()
    {
        _dirty = true;
        _saveLine = null;
        // The timer is made once and reused. Its callback runs off the render thread, so the save
        // is marshalled back through InvokeAsync.
        _idle ??= new Timer(_ => _ = InvokeAsync(SaveQuietlyAsync));
        // A one-shot timer that every edit pushes back, so the save fires IdleSave after the last
        // edit, not after the first.
        _idle.Change(IdleSave, System.Threading.Timeout.InfiniteTimeSpan);
    }

    /// <summary>The numbering the converter would have given this text, so a line put back comes back
    /// as the document had it rather than as a third thing.</summary>
    private static PolicyBlockKind KindOf(string line)
    {
        var l = line.TrimStart();
        // Tested in this order. "1.2 Purpose" is a clause, "- item" is a bullet, and "3. Scope" is
        // a heading only when the line is at most 80 characters; anything else is a paragraph.
        if (ClauseNumber.IsMatch(l)) { return PolicyBlockKind.Clause; }
        if (BulletMark.IsMatch(l)) { return PolicyBlockKind.Bullet; }
        return HeadingNumber.IsMatch(l) && l.Length <= 80 ? PolicyBlockKind.Heading : PolicyBlockKind.Paragraph;
    }

    private async Task SaveQuietlyAsync()
    {
        // Skipped while an explicit save, approval, discard or relayout holds _busy, so the two do
        // not overlap.
        if (!_dirty || _busy) { return; }
        await SaveAsync();
        StateHasChanged();
    }

    /// <summary>Saves what is here, so that closing it does not lose it.</summary>
    public async Task<bool> SaveNowAsync() => !_dirty || await SaveAsync();

    private async Task<bool> SaveAsync()
    {
        // Stops the idle timer so it cannot start a second save while this one is in flight.
        _idle?.Change(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
        // Cleared before the call, so an edit made while it is awaited marks the check dirty again.
        _dirty = false;
        try
        {
            // Empty blocks are never saved.
            var saved = await Api.SaveGovPolicyDraftAsync(new SaveGovPolicyDraftRequest
            {
                DocumentId = Document.Id,
                Blocks = _blocks.Where(b => b.Text.Length > 0).ToList(),
                Numbered = Draft.Numbered is null ? null : _numbered,
                LeftOut = [.. _leftOut],
                ApprovedBy = _approvedBy.Length > 0 ? _approvedBy : null,
                ApprovedOn = _approvedOn,
                SavedAt = _savedAt,
                History = _history is null ? null : [.. _history],
                HistoryNewestIsThis = _newestIsThis,
                ChangedLines = Draft.History is null ? null : [.. _changed],
            });
            if (!saved.Ok) { _problem = saved.Problem; _dirty = true; return false; }

            // Keeps the previous save time when the reply carries none.
            _savedAt = saved.SavedAt ?? _savedAt;
            _problem = null;
            // Shown in New Zealand time, formatted with GovIndex.Nz.
            _saveLine = $"Saved {NzClock.FromUtc(_savedAt).ToString("h:mm tt", GovIndex.Nz)}. " +
                        "Nothing is the policy until it is saved as a version.";
            return true;
        }
        catch (Exception ex) { _problem = $"The check was not saved: {ex.ToUserMessage()}"; _dirty = true; return false; }
    }

    /// <summary>Saves and closes, so the check can be finished later.</summary>
    private async Task CheckLaterAsync()
    {
        if (_busy) { return; }
        _busy = true;
        // Closes only after a save that succeeded, or when there was nothing to save.
        try { if (await SaveNowAsync()) { await OnClosed.InvokeAsync(); } }
        finally { _busy = false; }
    }

    // --------------------------------------------------------------- approving

    private void Pick(ImportApproval approval) { _approval = approval; _problem = null; }

    /// <summary>
    /// Only an explicit No saves as a draft; any other answer is labelled as a version.
    /// </summary>
    private string SaveLabel => _approval == ImportApproval.No
        ? "Save as a draft"
        : $"Save as {GovernanceRules.VersionName(ThisNumber).ToLowerInvariant()}";

    private string FootLine => _approval switch
    {
        ImportApproval.Yes => $"Saving makes this text the live policy. The file is kept with {GovernanceRules.VersionName(ThisNumber).ToLowerInvariant()}, so it can always be opened beside it.",
        ImportApproval.No => $"Saving keeps this text as the draft of {GovernanceRules.VersionName(ThisNumber).ToLowerInvariant()} for the Board to approve. Nothing goes live, and the file stays with it.",
        _ => "Say whether the file is already approved before saving it.",
    };

    // ------------------------------------------------------------------ history

    private static string? Text(ChangeEventArgs e)
    {
        var text = e.Value?.ToString();
        // Blank or whitespace-only input clears the field to null; other input is trimmed.
        return text is null || text.Trim().Length <= 0 ? null : text.Trim();
    }

    /// <summary>
    /// Only an exact yyyy-MM-dd date parses. Anything else clears the date to null.
    /// </summary>
    private static DateTime? DateOf(ChangeEventArgs e) =>
        DateTime.TryParseExact(e.Value?.ToString(), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var day)
            ? day
            : null;

    /// <summary>The file's version history as rows that can be corrected, added to and taken out.</summary>
    private RenderFragment HistoryCard(IReadOnlyList<PolicyHistoryRow> earlier, int thisNumber) => builder =>
    {
        // Assumes _history is not null.
        var rows = _history!;
        var problem = HistoryProblem;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "gvm-card");
        builder.AddAttribute(2, "aria-label", "Version history from the file");

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "gvp-pager");
        builder.AddMarkupContent(5, "<span class=\"gvm-sh\">Version history from the file</span>");
        builder.OpenElement(6, "button");
        builder.AddAttribute(7, "type", "button");
        builder.AddAttribute(8, "class", "gv-btn");
        // Same 100-row cap as AddRow.
        builder.AddAttribute(9, "disabled", rows.Count >= 100);
        builder.AddAttribute(10, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRow));
        builder.AddContent(11, "Add a row");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(12, "span");
        builder.AddAttribute(13, "class", "gv-k");
        builder.AddContent(14, HistoryLine(rows.Count, earlier.Count, thisNumber));
        builder.CloseElement();

        if (rows.Count > 0)
        {
            builder.OpenComponent<DsInputCheckbox>(15);
            builder.AddComponentParameter(16, "Label", "The newest row is this file's own version");
            builder.AddComponentParameter(17, "Checked", _newestIsThis);
            builder.AddComponentParameter(18, "CheckedChanged", EventCallback.Factory.Create<bool>(this, SetNewest));
            builder.CloseComponent();

            builder.OpenElement(19, "div");
            builder.AddAttribute(20, "class", "gvp-hist");
            builder.AddMarkupContent(21, "<div class=\"gvp-hrow\" data-head=\"1\" aria-hidden=\"true\"><span>Version</span><span>Date</span><span>Who</span><span>Approved by</span><span class=\"gvp-hwide\">What changed</span><span></span></div>");
            for (var i = 0; i < rows.Count; i++)
            {
                // Copies the loop index, so each handler keeps its own row.
                var at = i;
                var row = rows[i];
                // Only the last row, and only while the flag is set, is this file's own version.
                var own = _newestIsThis && i == rows.Count - 1;
                var name = $"Row {i + 1}";

                builder.OpenElement(22, "div");
                builder.AddAttribute(23, "class", "gvp-hrow");
                // This file's own row is never dimmed, even when its date is already in the
                // policy's history.
                builder.AddAttribute(24, "data-off", !own && InPolicyAlready(row) ? "1" : null);

                builder.OpenElement(25, "input");
                builder.AddAttribute(26, "class", "gvm-inp");
                builder.AddAttribute(27, "aria-label", name + ": version, as the file has it");
                builder.AddAttribute(28, "maxlength", 20);
                builder.AddAttribute(29, "value", row.Version);
                builder.AddAttribute(30, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetRow(at, x => x with { Version = Text(e) })));
                builder.CloseElement();

                builder.OpenComponent<DsDateField<string>>(31);
                builder.AddComponentParameter(32, "class", "gvm-inp");
                builder.AddComponentParameter(33, "aria-label", name + ": date");
                builder.AddComponentParameter(34, "Max", Index.Today.ToString("yyyy-MM-dd"));
                builder.AddComponentParameter(35, "Value", row.Date?.ToString("yyyy-MM-dd"));
                builder.AddComponentParameter(36, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetRow(at, x => x with { Date = DateOf(e) })));
                builder.CloseComponent();

                builder.OpenElement(37, "input");
                builder.AddAttribute(38, "class", "gvm-inp");
                builder.AddAttribute(39, "aria-label", name + ": who wrote or changed it");
                builder.AddAttribute(40, "maxlength", 200);
                builder.AddAttribute(41, "value", row.By);
                builder.AddAttribute(42, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetRow(at, x => x with { By = Text(e) })));
                builder.CloseElement();

                builder.OpenElement(43, "input");
                builder.AddAttribute(44, "class", "gvm-inp");
                builder.AddAttribute(45, "aria-label", name + ": who approved it");
                builder.AddAttribute(46, "maxlength", 60);
                builder.AddAttribute(47, "value", row.ApprovedBy);
                builder.AddAttribute(48, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetRow(at, x => x with { ApprovedBy = Text(e) })));
                builder.CloseElement();

                builder.OpenElement(49, "input");
                builder.AddAttribute(50, "class", "gvm-inp gvp-hwide");
                builder.AddAttribute(51, "aria-label", name + ": what changed");
                builder.AddAttribute(52, "maxlength", 4000);
                builder.AddAttribute(53, "value", row.Changes);
                builder.AddAttribute(54, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this,
                    e => SetRow(at, x => x with { Changes = Text(e) })));
                builder.CloseElement();

                builder.OpenElement(55, "button");
                builder.AddAttribute(56, "type", "button");
                builder.AddAttribute(57, "class", "gvm-x");
                builder.AddAttribute(58, "aria-label", "Take " + name.ToLowerInvariant() + " out");
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRow(at)));
                builder.AddContent(60, "Take out");
                builder.CloseElement();

                var note = RowNote(row, own, thisNumber);
                if (note is not null)
                {
                    builder.OpenElement(61, "span");
                    builder.AddAttribute(62, "class", "gvp-hnote");
                    builder.AddContent(63, note);
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        if (problem is not null)
        {
            builder.OpenElement(64, "span");
            builder.AddAttribute(65, "class", "dbad");
            builder.AddAttribute(66, "role", "alert");
            builder.AddContent(67, problem);
            builder.CloseElement();
        }
        builder.CloseElement();
    };

    /// <summary>Whether the row is dated on or before the newest version already in the policy's
    /// history.</summary>
    private bool InPolicyAlready(PolicyHistoryRow r) =>
        r.Date is { } day && Draft.HistoryAfter is { } after && day.Date <= after.Date;

    private string? RowNote(PolicyHistoryRow r, bool own, int thisNumber)
    {
        if (own)
        {
            return $"This file's own version: its line goes with {GovernanceRules.VersionName(thisNumber).ToLowerInvariant()}.";
        }
        if (InPolicyAlready(r))
        {
            return $"Already in the policy's history (its newest version is from {GovIndex.Day(Draft.HistoryAfter!.Value)}), so it is not added again.";
        }
        return r.Date.HasValue ? null : "Give it a date, or take it out.";
    }

    private static string HistoryLine(int rows, int earlier, int thisNumber)
    {
        if (rows == 0)
        {
            return "No version history was found in the file. To keep the earlier versions in the policy's history, add a row for each.";
        }

        // For example, with thisNumber 7 and 3 earlier rows, the rows become versions 4 to 6.
        var become = earlier switch
        {
            0 => "No row becomes an earlier version.",
            1 => $"One row becomes {GovernanceRules.VersionName(thisNumber - 1).ToLowerInvariant()}, an earlier version.",
            _ => $"The rows become versions {thisNumber - earlier} to {thisNumber - 1}, oldest first.",
        };
        return become + $" This text is {GovernanceRules.VersionName(thisNumber).ToLowerInvariant()}. " +
               "An earlier version is only its line in the history: its words were not in the file, so it cannot be read or compared. Correct any row read wrongly.";
    }

    private static string DoneLine(int added, int changedLines)
    {
        if (added == 0 && changedLines == 0)
        {
            return "Nothing in the text is missing from the file. Say whether it is already approved, then save it.";
        }

        var parts = new List<string>();
        if (added > 0)
        {
            parts.Add($"{Pieces(added)} of the text {(added == 1 ? "is" : "are")} not as in the file");
        }
        if (changedLines > 0)
        {
            parts.Add($"{(changedLines == 1 ? "1 line" : $"{changedLines} lines")} of the file {(changedLines == 1 ? "was" : "were")} changed on purpose");
        }
        return string.Join(", and ", parts) + ". Check the changes are meant, say whether the text is already approved, then save it.";
    }

    private async Task ApproveAsync()
    {
        if (_busy) { return; }
        _busy = true;
        _problem = null;
        try
        {
            // Save first, so what is approved or kept is the work as it is.
            if (!await SaveNowAsync()) { return; }

            // Any answer other than No goes down the approval path.
            var result = _approval == ImportApproval.No
                ? await Api.KeepGovImportAsDraftAsync(new GovPolicyNotApprovedRequest
                {
                    DocumentId = Document.Id, NextReview = _nextReview, SavedAt = _savedAt,
                })
                : await Api.ApproveGovPolicyDraftAsync(new GovPolicyApproveRequest
                {
                    DocumentId = Document.Id, ApprovedBy = _approvedBy, ApprovedOn = _approvedOn,
                    NextReview = _nextReview, SavedAt = _savedAt,
                });
            if (!result.Ok) { _problem = result.Problem; return; }

            // Cleared so Dispose does not send the work again after it has been approved or kept.
            _dirty = false;
            await OnClosed.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>Throws away the work done in this check and closes it.</summary>
    private async Task DiscardAsync()
    {
        // The confirmation closes even when another operation is running and nothing is done.
        _discardAsk = false;
        if (_busy) { return; }
        _busy = true;
        try
        {
            var result = await Api.DiscardGovPolicyDraftAsync(new GovPolicyDocumentRequest { DocumentId = Document.Id });
            if (!result.Ok) { _problem = result.Problem; return; }
            // Cleared so Dispose does not save again what was just discarded.
            _dirty = false;
            await OnClosed.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    /// <summary>The gaps that belong after block <paramref name="after"/>, each a button that makes it
    /// the current gap.</summary>
    private RenderFragment Holes(PolicyCheckResult r, int after, HashSet<string> current) => builder =>
    {
        foreach (var gap in r.Missing.Where(m => m.InsertAfter == after))
        {
            builder.OpenElement(0, "button");
            builder.AddAttribute(1, "type", "button");
            builder.AddAttribute(2, "class", "gvp-hole");
            // A gap is marked current by its first key.
            builder.AddAttribute(3, "data-current", current.Contains(gap.Keys[0]) ? "1" : null);
            builder.AddAttribute(4, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Show(gap)));
            builder.OpenElement(5, "span");
            builder.AddContent(6, "Page ");
            builder.AddContent(7, gap.Page);
            builder.CloseElement();
            builder.OpenElement(8, "span");
            builder.AddMarkupContent(9, "From the file, missing here: “");
            builder.AddContent(10, Short(gap.Text));
            builder.AddMarkupContent(11, "”");
            builder.CloseElement();
            builder.CloseElement();
        }
    };

    /// <summary>Makes the gap the current one and shows its page.</summary>
    private void Show(PolicyMissing m)
    {
        // A gap no longer in the list leaves the current index alone, but its page is still shown.
        var i = _result.Missing.ToList().IndexOf(m);
        if (i >= 0) { _at = i; }
        _page = m.Page;
    }

    // ------------------------------------------------------------------ reading

    private static string Missing(PolicyCheckResult r) =>
        r.Missing.Count == 1 ? "1 passage in the file is not in the text" : $"{r.Missing.Count} passages in the file are not in the text";

    private static string Pieces(int n) => n == 1 ? "1 piece" : $"{n} pieces";

    private static string PagesLine(PolicyCheckResult r, int pages)
    {
        // For example, with 4 pages and gaps on pages 3 and 2: "Pages 1 and 4 match. Pages 2 and 3
        // have lines not in the text."
        var missed = r.Missing.Select(m => m.Page).Distinct().Order().ToList();
        if (missed.Count == 0) { return pages == 1 ? "The page matches." : $"All {pages} pages match."; }

        var matches = Enumerable.Range(1, pages).Except(missed).ToList();
        var gap = (missed.Count == 1 ? "Page " : "Pages ") + Join(missed) + (missed.Count == 1 ? " has" : " have") +
                  " lines not in the text.";
        return matches.Count == 0 ? gap : (matches.Count == 1 ? "Page " : "Pages ") + Join(matches) +
                                          (matches.Count == 1 ? " matches. " : " match. ") + gap;
    }

    /// <summary>
    /// For example, [1, 2, 4] gives "1, 2 and 4". It expects at least one number.
    /// </summary>
    private static string Join(IReadOnlyList<int> n) => n.Count switch
    {
        1 => n[0].ToString(GovIndex.Nz),
        _ => $"{string.Join(", ", n.Take(n.Count - 1).Select(x => x.ToString(GovIndex.Nz)))} and {n[^1].ToString(GovIndex.Nz)}",
    };

    /// <summary>
    /// 137 characters plus the ellipsis stays within the 140 limit.
    /// </summary>
    private static string Short(string s) => s.Length <= 140 ? s : s[..137] + "…";

    private static string State(PolicyLineState s) => s switch
    {
        PolicyLineState.Missing => "missing",
        PolicyLineState.LeftOut => "leftout",
        PolicyLineState.Furniture => "furniture",
        _ => null!,
    };

    private static string KindKey(PolicyBlockKind k) => k switch
    {
        PolicyBlockKind.Heading => "heading",
        PolicyBlockKind.Clause => "clause",
        PolicyBlockKind.Bullet => "bullet",
        _ => "paragraph",
    };

    /// <summary>Lays the file out again from its pages, replacing the text, what was left out and what
    /// was changed on purpose.</summary>
    private async Task RelayAsync()
    {
        _relayAsk = false;
        if (_busy) { return; }
        _busy = true;
        _problem = null;
        _saveLine = "Laying the file out again…";
        try
        {
            var layout = await Api.LayOutGovPolicyAsync(new GovPolicyLayoutRequest
            {
                FileName = Draft.SourceFile?.FileName ?? Document.Title,
                Pages = [.. Draft.Pages],
            });
            _blocks = [.. layout.Blocks];
            _leftOut = new HashSet<string>(layout.LeftOut, StringComparer.Ordinal);
            // The file has been read again, so what has been changed on purpose against the last
            // reading no longer stands against this one; leaving it would show drift nobody caused.
            _changed.Clear();
            _edited.Clear();
            _editing = null;
            // History is replaced only when the draft had one, and the new head row is taken as
            // this file's own version.
            if (_history is not null) { _history = [.. layout.History]; _newestIsThis = true; }
            _picked = null;
            _at = 0;
            Changed();
            _saveLine = layout.ByClaude ? "Laid out again by Claude. Its words are the file's." :
                        "Laid out again by the file's own numbering. Claude is not set up here.";
        }
        catch (Exception ex) { _saveLine = null; _problem = $"The file was not laid out again: {ex.ToUserMessage()}"; }
        finally { _busy = false; }
    }

    /// <summary>Opens a file the review refers to, so that the thing it does not match or does not
    /// cover can be looked at rather than taken on trust. The content is fetched on click, not carried
    /// on the review document, so that loading the check does not pull down a document that may never
    /// be opened.</summary>
    private async Task OpenFileAsync(int id)
    {
        try
        {
            var file = await Api.GetGovernanceFileAsync(id);
            // The content comes as base64 and is decoded before it is opened; a null reply opens
            // nothing.
            if (file is not null) { await Files.OpenAsync(file.FileName, file.ContentType, Convert.FromBase64String(file.Base64)); }
        }
        catch (Exception ex) { _problem = $"That file could not be opened: {ex.ToUserMessage()}"; }
    }
}
