/*
 * Edits one unapproved policy draft, kept as an ordered list of typed pieces, through three steps:
 * write, check and approve. Each change to the pieces first calls Remember to keep an undo
 * snapshot, then Edited, which marks the draft dirty and restarts a one-shot idle timer that saves
 * quietly. Any API call that must see the current text, such as tidying, asking for suggestions,
 * writing the summary or approving, first awaits SaveNowAsync and stops if that save fails. A
 * script module attached to the root element receives this component's reference, so it can call
 * the JSInvokable methods for splitting, joining, pasting and keyboard picking, and it places the
 * caret after each render. Picked ids, or else the focused piece, form the Targets that the layout
 * tools act on.
 */
using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core;
using Raldalio.Core.Forms;
using Raldalio.Core.Governance;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Where an unapproved policy draft is written, tidied, checked and approved. Writing puts the text in, with Undo. Checking reads the whole version against the one it comes from and lets Claude look at it. Recording names the approver and the day it comes into force, holding nothing live until then.
/// </summary>
public partial class GovPolicyEditor : ComponentBase, IAsyncDisposable
{
    /// <summary>
    /// Each Edited call pushes this back, so a quiet save happens only after a full 30 seconds with
    /// no change.
    /// </summary>
    public static readonly TimeSpan IdleSave = TimeSpan.FromSeconds(30);
    private const string Left = "Left as it is.";
    /// <summary>
    /// Remember drops the oldest snapshot once the undo list goes past this count.
    /// </summary>
    private const int MaxUndo = 100;
    // A paste of fewer pieces than this says nothing about where it went.
    private const int BroughtMin = 4;
    /// <summary>
    /// ImproveAsync sends this fixed request through the same AskAsync path as a typed ask.
    /// </summary>
    private const string ImproveAsk = "Improve the wording. Make each piece plain English that a support worker understands on first reading, fix spelling, grammar and New Zealand usage, and split a sentence that says two things. Keep every rule, duty, name, number and time limit exactly as it is.";

    /// <summary>
    /// The working list in display order, empty pieces included; Tidied is what gets saved and what
    /// counts as written.
    /// </summary>
    private List<PolicyBlock> _blocks = [];
    private bool _numbered = true;
    /// <summary>
    /// Ids rather than indexes, so a pick follows its piece when pieces move; Step trims it to the
    /// ids that still exist.
    /// </summary>
    private readonly HashSet<string> _picked = new(StringComparer.Ordinal);
    /// <summary>
    /// When set and something is picked, AskAsync sends only the picked ids.
    /// </summary>
    private bool _onlyPicked = true;
    /// <summary>
    /// Remember clears the redo list, so a new edit after an undo drops the steps that could have
    /// been redone.
    /// </summary>
    private readonly List<Snapshot> _undo = [];
    private readonly List<Snapshot> _redo = [];
    /// <summary>
    /// Copies of the draft's checks; they go out with a save only after one has been ticked.
    /// </summary>
    private List<PolicyCheckNote> _checks = [];
    /// <summary>
    /// Element references looked up by piece id, for focusing and wrapping the selection.
    /// </summary>
    private readonly Dictionary<string, ElementReference> _refs = new(StringComparer.Ordinal);
    /// <summary>
    /// The Draft instance last loaded; OnParametersSet reloads only when a different instance
    /// arrives.
    /// </summary>
    private GovPolicyDraftDto? _loaded;
    /// <summary>
    /// The fixed end of a picked run; _lead is the moving end, and Range between the two gives the
    /// run.
    /// </summary>
    private string? _anchor;
    private string? _lead;
    // Adjacent keystrokes in one piece are one undo step.
    private string? _typing;
    /// <summary>
    /// Stays false until Tick, so saves before that send null for the checks.
    /// </summary>
    private bool _checksTicked;
    private string _view = StepWrite;
    /// <summary>
    /// Set when the loaded draft tidies to no pieces at all.
    /// </summary>
    private bool _startedEmpty;

    /// <summary>A draft loaded with no text offers the ways to start it.</summary>
    private bool Starting => _startedEmpty;

    /// <summary>Approved by a Board decision, or by a named approver on a given day.</summary>
    private bool CanApprove => GovernanceRules.CanApproveVersion(_decisionItemId != 0, _approvedBy.Length > 0, _approvedOn is not null);
    /// <summary>
    /// The chosen way to start; PutIn sets it back to writing once text has gone in.
    /// </summary>
    private string _start = StartWrite;
    private string? _focus;
    /// <summary>
    /// A caret move that waits for the next render; the place goes to the script as it is, and
    /// moves and navigation pass -1.
    /// </summary>
    private (string id, int place)? _focusAfter;
    /// <summary>
    /// The piece count of the last paste, set only at BroughtMin or more.
    /// </summary>
    private int? _brought;
    private bool _tidying;
    private string _read = "changes";
    private string _pasteBox = "";
    private string _whatChanged = "";
    private string _summary = "";
    /// <summary>
    /// The summary held before the API wrote a new one, for SummaryBack; null when there is nothing
    /// to restore.
    /// </summary>
    private string? _summaryWas;
    /// <summary>
    /// True while the what-changed text is the person's own; while it is false, Said rewrites that
    /// text after each accept, undo or numbering change.
    /// </summary>
    private bool _whatTyped;
    private string? _changedWas;
    /// <summary>
    /// Which line is being written, so a second write request is ignored until this one ends.
    /// </summary>
    private GovPolicyWriteWhat? _writing;
    private string? _summaryNote;
    private string? _changedNote;
    /// <summary>
    /// One sentence for each accepted suggestion; Said joins them into the what-changed text.
    /// </summary>
    private readonly List<string> _accepted = [];
    private string _ask = "";
    private List<GovPolicySuggestionDto> _suggestions = [];
    /// <summary>
    /// Maps a suggestion id to its outcome text; AcceptAll skips ids already here.
    /// </summary>
    private readonly Dictionary<string, string> _answered = new(StringComparer.Ordinal);
    /// <summary>
    /// Id of the piece the last Replace or InsertAfter touched, so Accept can find its number; a
    /// Delete sets it to null.
    /// </summary>
    private string? _lastApplied;
    private string? _problem;
    private string? _saveLine;
    private string? _askNote;
    /// <summary>
    /// Sent with each save and approval, and replaced by the server's value after a save that
    /// succeeds.
    /// </summary>
    private DateTime _savedAt;
    private string _approvedBy = "";
    /// <summary>
    /// Zero means no Board decision item is chosen.
    /// </summary>
    private int _decisionItemId;
    private DateTime? _approvedOn;
    private DateTime? _inForceFrom;
    private DateTime? _nextReview;
    private bool _dirty;
    /// <summary>
    /// Guards quiet saves, sending, approving and discarding against running twice at once.
    /// </summary>
    private bool _busy;
    private bool _asking;
    private bool _discardAsk;
    /// <summary>
    /// Created on the first edit and then only rearmed.
    /// </summary>
    private Timer? _idle;
    /// <summary>
    /// The registration with the editor registry; disposing it ends the tracking.
    /// </summary>
    private IDisposable? _tracked;
    private ElementReference _root;
    private IJSObjectReference? _module;
    private IJSObjectReference? _attached;
    /// <summary>
    /// Stops a second attach from starting while the first is still awaited.
    /// </summary>
    private bool _attaching;
    private DotNetObjectReference<GovPolicyEditor>? _self;

    /// <summary>
    /// ShowStep accepts only these three values.
    /// </summary>
    public const string StepWrite = "write";
    public const string StepCheck = "check";
    public const string StepApprove = "approve";

    // The three ways a new policy can begin.
    public const string StartWrite = "write";
    public const string StartPaste = "paste";
    public const string StartClaude = "claude";

    private static readonly List<DsSegmentScope.Segment> Starts = new()
    {
        new DsSegmentScope.Segment(StartWrite, "Write it myself"),
        new DsSegmentScope.Segment(StartPaste, "Paste its text"),
        new DsSegmentScope.Segment(StartClaude, "Have Claude draft it"),
    };

    /// <summary>
    /// The glyph and label for the button that sets each piece kind.
    /// </summary>
    private static readonly (PolicyBlockKind Kind, string Glyph, string Label)[] Kinds =
    [
        (PolicyBlockKind.Heading, "H", "Heading"),
        (PolicyBlockKind.Clause, "1.1", "Clause"),
        (PolicyBlockKind.Paragraph, "¶", "Paragraph"),
        (PolicyBlockKind.Bullet, "•", "Bullet"),
    ];

    /// <summary>
    /// Ready-made asks; each pairs a button label with the request text.
    /// </summary>
    private static readonly (string Label, string Ask)[] Asks =
    [
        ("Plain English", "Rewrite it in plain English that a support worker understands on first reading. Keep every rule as it is."),
        ("Check it against the Code of Rights", "Check it against the Code of Health and Disability Services Consumers' Rights, and suggest changes where it falls short."),
        ("Find what is out of date", "Find anything out of date: laws, agencies, roles or processes that have changed, and dates that have passed."),
    ];

    // The marker text names what it inserts, so the button and what is written cannot drift apart.
    private static readonly IReadOnlyList<DsInsertChips.Item> FieldChips =
        EmploymentDocuments.Fields.Select(f => new DsInsertChips.Item(EmploymentDocuments.Label(f), EmploymentDocuments.Mark(f))).ToList();

    [Parameter, EditorRequired] public GovIndex Index { get; set; } = null!;
    [Parameter, EditorRequired] public GovDocumentDto Document { get; set; } = null!;
    [Parameter, EditorRequired] public GovPolicyDraftDto Draft { get; set; } = null!;
    [Parameter] public EventCallback OnClosed { get; set; }
    // Fires after a draft is sent to a meeting, so the host reloads what it is showing.
    [Parameter] public EventCallback OnChanged { get; set; }
    [Parameter] public EventCallback OnReload { get; set; }
    [Parameter] public EventCallback<IReadOnlyList<PolicyBlock>> OnExport { get; set; }
    /// <summary>
    /// Its Closed token is passed to the editor registry, and it falls back to None when there is
    /// no cascade.
    /// </summary>
    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    // Where a new policy begins. Null inside an existing draft's drawer.
    [Parameter] public string? Start { get; set; }

    /// <summary>
    /// Raised by ShowStep after the step has changed.
    /// </summary>
    [Parameter] public EventCallback OnStep { get; set; }

    [Inject] private EditorRegistry Editors { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    /// <summary>
    /// The focused piece's element, or a default reference when nothing is focused or the element
    /// is not known.
    /// </summary>
    private ElementReference FieldTarget() =>
        _focus is { } id && _refs.TryGetValue(id, out var el) ? el : default;

    public string AtStep => _view;

    /// <summary>
    /// A viewer with either ordinary or Board change rights may go on to the approve step.
    /// </summary>
    public bool CanRecord => Index.Viewer.CanChange || Index.Viewer.CanBoardChange;

    /// <summary>
    /// Lower-cased so it reads mid-sentence; a draft with no base number passes 0.
    /// </summary>
    private string BaseName => GovernanceRules.VersionName(Draft.BaseNumber.GetValueOrDefault()).ToLowerInvariant();

    /// <summary>
    /// Refuses the step in a set order: an unknown name, a proposed draft, approve without rights,
    /// then check or approve with nothing written.
    /// </summary>
    public void ShowStep(string step)
    {
        if (step is not (StepWrite or StepCheck or StepApprove))
        {
            return;
        }
        // A proposed policy has no editor to show.
        if (Draft.Proposal is not null)
        {
            return;
        }
        if (step == StepApprove && !CanRecord)
        {
            return;
        }
        // With nothing written there is nothing to check or approve.
        if (step != StepWrite && Tidied.Count == 0)
        {
            return;
        }

        _view = step;
        if (step == StepApprove)
        {
            StartApproving();
        }
        // Not awaited, so the host's handler does not hold up the step change.
        _ = OnStep.InvokeAsync();
        StateHasChanged();
    }

    // Empty when it has not been written, which is when people get no summary above the policy.
    public string InShort => _summary;

    /// <summary>
    /// The registry reads the name only while the draft is dirty; null means there is nothing
    /// unsaved to warn about.
    /// </summary>
    protected override void OnInitialized() =>
        _tracked = Editors.Track(
            () => _dirty ? EditorRegistry.Name("Policy draft", Document.Title) : null,
            Lifetime?.Closed ?? CancellationToken.None);

    /// <summary>
    /// Loads the draft each time a new Draft instance arrives, and throws away unsaved local edits
    /// and undo history.
    /// </summary>
    protected override void OnParametersSet()
    {
        if (ReferenceEquals(Draft, _loaded))
        {
            return;
        }
        var previous = _loaded;
        _loaded = Draft;
        _blocks = Draft.Blocks.ToList();
        // A new instance with the same number is a reload of the same draft, so the step, the
        // start choice and the suggestion state survive; a different draft resets them.
        var sameDraft = previous is not null && previous.Number == Draft.Number;
        _startedEmpty = PolicyText.Tidy(Draft.Blocks).Count == 0;
        if (!sameDraft)
        {
            _view = StepWrite;
            _start = Start is StartPaste or StartClaude ? Start : StartWrite;
            _brought = null;
            _pasteBox = "";
            _accepted.Clear();
            _suggestions = [];
            _answered.Clear();
            _lastApplied = null;
        }
        else if (_view is not StepWrite && _startedEmpty)
        {
            _view = StepWrite;
        }

        // A draft that does not say whether it is numbered is shown numbered.
        _numbered = Draft.Numbered ?? true;
        // An empty draft begins on one heading line.
        if (_blocks.Count == 0)
        {
            _blocks.Add(new PolicyBlock(PolicyText.NewId(), PolicyBlockKind.Heading, ""));
        }

        _whatChanged = Draft.WhatChanged ?? "";
        _summary = Draft.Summary ?? "";
        // Any earlier text kept for Back, and any notes from writing, belong to the old load and
        // are cleared.
        _summaryWas = _changedWas = _summaryNote = _changedNote = null;
        _whatTyped = _whatChanged.Length > 0;
        _savedAt = Draft.SavedAt;
        _dirty = false;
        _checks = Draft.Checks.Select(c => new PolicyCheckNote { Id = c.Id, Title = c.Title, Detail = c.Detail, Done = c.Done }).ToList();
        _checksTicked = false;
        _picked.Clear();
        _anchor = _lead = null;
        _undo.Clear();
        _redo.Clear();
        _typing = null;
        // A date already past would otherwise sit in the picker.
        _nextReview = Document.NextReview is { } d && d.Date > Index.Today ? d : null;
    }

    // Focus moves after the render that ordered it, because the element does not exist until that render has happened.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Only a draft that is not a proposal has the script attached; a draft that becomes a
        // proposal is detached here.
        var writing = Draft.Proposal is null;
        if (!writing && _attached is not null)
        {
            try
            {
                await _attached.InvokeVoidAsync("dispose");
                await _attached.DisposeAsync();
            }
            catch (JSException) { }
            catch (JSDisconnectedException) { }
            _attached = null;
        }
        if (writing && _attached is null && !_attaching)
        {
            _attaching = true;
            try
            {
                // The module is imported once and kept for focusing and wrapping.
                _module ??= await Js.InvokeAsync<IJSObjectReference>("import", "./_content/EvtaRel.UI/policy-editor.js");
                _self ??= DotNetObjectReference.Create(this);
                _attached = await _module.InvokeAsync<IJSObjectReference>("attach", _root, _self);
            }
            catch (JSException) { }
            catch (InvalidOperationException) { }
            finally
            {
                _attaching = false;
            }
        }
        // _focusAfter is cleared only once its element is known, so a move whose element is not
        // rendered yet is tried again after a later render.
        if (_focusAfter is { } after && _module is not null && _refs.TryGetValue(after.id, out var el))
        {
            _focusAfter = null;
            try
            {
                await _module.InvokeVoidAsync("focusAt", el, after.place);
            }
            catch (JSException) { }
        }
    }

    /// <summary>
    /// The timer goes first so no quiet save starts during teardown; a dirty draft then gets one
    /// last save that is not awaited.
    /// </summary>
    public async ValueTask DisposeAsync()
    {
        _idle?.Dispose();
        _idle = null;
        _tracked?.Dispose();
        if (_dirty)
        {
            _ = SaveAsync();
        }
        try
        {
            if (_attached is not null)
            {
                await _attached.InvokeVoidAsync("dispose");
                await _attached.DisposeAsync();
            }
            if (_module is not null)
            {
                await _module.DisposeAsync();
            }
        }
        catch (JSDisconnectedException) { }
        catch (JSException) { }
        _self?.Dispose();
    }

    /// <summary>
    /// Worked out again on every read, so it always reflects the current pieces.
    /// </summary>
    private List<PolicyBlock> Tidied => PolicyText.Tidy(_blocks);

    public bool Numbered => _numbered;

    /// <summary>
    /// Only a draft built on a base version can be renumbered, and only when its numbering differs
    /// from that base.
    /// </summary>
    private bool Renumbered => Draft.BaseVersionId is not null && Draft.BaseNumbered != _numbered;

    private string NumberingChange => _numbered
        ? "Numbers added: " + BaseName + " had none."
        : "Numbers taken off: " + BaseName + " was numbered.";

    /// <summary>
    /// The snapshot comes before the flag changes, so Undo restores the numbering too.
    /// </summary>
    private void SetNumbered(bool on)
    {
        if (_numbered == on)
        {
            return;
        }
        Remember();
        _numbered = on;
        if (!_whatTyped)
        {
            _whatChanged = Said();
        }
        Edited();
    }

    // What changed, as the accepted suggestions and the numbering say it.
    private string Said() =>
        string.Join(" ", Renumbered ? _accepted.Append(_numbered ? "Numbers added." : "Numbers taken off.") : _accepted);

    /// <summary>
    /// Null when nothing is focused or the focused id has gone from the list.
    /// </summary>
    private int? FocusedAt
    {
        get
        {
            if (_focus is not { } id)
            {
                return null;
            }
            var at = _blocks.FindIndex(b => b.Id == id);
            return at >= 0 ? at : null;
        }
    }

    private PolicyBlock? Focused => FocusedAt is { } at ? _blocks[at] : null;

    /// <summary>
    /// Line breaks become spaces so a piece stays one line. A snapshot is taken only when typing
    /// moves to a different piece, so a run of keystrokes undoes as one step.
    /// </summary>
    private void Typed(string id, ChangeEventArgs e)
    {
        var at = _blocks.FindIndex(b => b.Id == id);
        if (at < 0)
        {
            return;
        }
        var text = (e.Value?.ToString() ?? "").Replace("\r", " ").Replace('\n', ' ');
        if (_typing != id)
        {
            Remember();
            _typing = id;
        }
        _blocks[at] = _blocks[at] with { Text = text };
        Edited();
    }

    // A heading is followed by a clause; anything else by its own kind.
    private static PolicyBlockKind NextKind(PolicyBlockKind k) =>
        k == PolicyBlockKind.Heading ? PolicyBlockKind.Clause : k;

    /// <summary>
    /// Splits a piece at the selection and drops any selected text. With "Staff must report" and
    /// the caret at 5, a heading keeps "Staff" and a new clause "must report" follows with the
    /// caret at its start.
    /// </summary>
    [JSInvokable]
    public Task Split(string id, string value, int start, int end) => InvokeAsync(() =>
    {
        var at = _blocks.FindIndex(b => b.Id == id);
        if (at < 0)
        {
            return;
        }
        var block = _blocks[at];
        // end is clamped to at least start, so a reversed or out-of-range selection still cuts
        // cleanly.
        start = Math.Clamp(start, 0, value.Length);
        end = Math.Clamp(end, start, value.Length);
        Remember();
        if (value.Trim().Length == 0 && block.Kind == PolicyBlockKind.Bullet)
        {
            // Enter on an empty bullet ends the list.
            _blocks[at] = block with { Kind = PolicyBlockKind.Paragraph, Text = "" };
            _focusAfter = (id, 0);
        }
        else
        {
            _blocks[at] = block with { Text = value[..start].TrimEnd() };
            var next = new PolicyBlock(PolicyText.NewId(), NextKind(block.Kind), value[end..].TrimStart());
            _blocks.Insert(at + 1, next);
            _focus = next.Id;
            _focusAfter = (next.Id, 0);
        }
        Edited();
        StateHasChanged();
    });

    /// <summary>
    /// Joins a piece onto the one before it. The first piece or an unknown id does nothing. "Call"
    /// and "the manager" become "Call the manager" with the caret at 5, where they meet.
    /// </summary>
    [JSInvokable]
    public Task JoinBack(string id, string value) => InvokeAsync(() =>
    {
        var at = _blocks.FindIndex(b => b.Id == id);
        if (at <= 0)
        {
            return;
        }
        Remember();
        var before = _blocks[at - 1];
        // The space goes in only when both sides have text, so joining onto an empty piece adds no
        // space.
        var gap = before.Text.Length > 0 && value.Length > 0 ? " " : "";
        _blocks[at - 1] = before with { Text = before.Text + gap + value };
        _blocks.RemoveAt(at);
        _focus = before.Id;
        _focusAfter = (before.Id, before.Text.Length + gap.Length);
        Edited();
        StateHasChanged();
    });

    /// <summary>
    /// Text before the selection is merged into the first pasted piece, or, if it is blank, the
    /// current piece takes that piece's kind and text; text after the selection joins the last
    /// piece.
    /// </summary>
    [JSInvokable]
    public Task Paste(string id, string value, int start, int end, string text) => InvokeAsync(() =>
    {
        var at = _blocks.FindIndex(b => b.Id == id);
        if (at < 0)
        {
            return;
        }
        var first = Tidied.Count == 0;
        var block = _blocks[at];
        // Into an empty draft the reader gets the document title and starts from paragraphs;
        // otherwise it continues from the current piece's kind.
        var pasted = PolicyPaste.Read(text, first ? Document.Title : null, first ? PolicyBlockKind.Paragraph : NextKind(block.Kind));
        var pieces = pasted.Blocks;
        if (pieces.Count == 0)
        {
            return;
        }
        Remember();
        start = Math.Clamp(start, 0, value.Length);
        end = Math.Clamp(end, start, value.Length);
        var before = value[..start];
        var after = value[end..];
        _blocks[at] = before.Trim().Length != 0
            ? block with { Text = (before + pieces[0].Text).Trim() }
            : block with { Kind = pieces[0].Kind, Text = pieces[0].Text };
        var last = at;
        foreach (var piece in pieces.Skip(1))
        {
            _blocks.Insert(++last, piece);
        }
        var tail = _blocks[last];
        // With "See policy", the caret at 4 and pasted pieces "A" and "B", this leaves "See A" and
        // "B policy".
        _blocks[last] = tail with { Text = after.Trim().Length == 0 ? tail.Text : (tail.Text + " " + after.TrimStart()).Trim() };
        _focus = tail.Id;
        // tail holds the text from before the join, so the caret lands at the end of the pasted
        // text, ahead of what followed it; in the example that is 1 in "B policy".
        _focusAfter = (tail.Id, tail.Text.Length);
        Brought(pieces.Count, first && pasted.Numbered);
        Edited();
        StateHasChanged();
    });

    [JSInvokable]
    public Task PasteWhole(string text) => InvokeAsync(() =>
    {
        PutIn(text);
        StateHasChanged();
    });

    /// <summary>
    /// Into an empty draft the pasted pieces replace everything; otherwise they go after the tidied
    /// pieces, so empty pieces are dropped along the way.
    /// </summary>
    private void PutIn(string text)
    {
        var first = Tidied.Count == 0;
        var pasted = PolicyPaste.Read(text, first ? Document.Title : null, PolicyBlockKind.Paragraph);
        if (pasted.Blocks.Count == 0)
        {
            return;
        }
        Remember();
        _blocks = first ? pasted.Blocks.ToList() : [.. Tidied, .. pasted.Blocks];
        ClearPicked();
        _pasteBox = "";
        _start = StartWrite;
        _focus = pasted.Blocks[0].Id;
        _focusAfter = (pasted.Blocks[0].Id, 0);
        Brought(pasted.Blocks.Count, first && pasted.Numbered);
        Edited();
    }

    /// <summary>
    /// Turns numbering on for a numbered paste only when the draft records numbering at all, since
    /// saves send null numbering for a draft that does not.
    /// </summary>
    private void Brought(int pieces, bool numbered)
    {
        if (numbered && Draft.Numbered is not null)
        {
            _numbered = true;
        }
        if (pieces >= BroughtMin)
        {
            _brought = pieces;
        }
    }

    private Task ImproveAsync()
    {
        _ask = ImproveAsk;
        return AskAsync();
    }

    /// <summary>
    /// Saves first so the API lays out the saved text. It then changes only the kinds it returns
    /// for ids still present, and takes a snapshot only when something changes.
    /// </summary>
    private async Task TidyAsync()
    {
        if (_tidying || _asking)
        {
            return;
        }
        _tidying = true;
        _askNote = null;
        _problem = null;
        try
        {
            if (!await SaveNowAsync())
            {
                return;
            }
            var tidy = await Api.TidyGovPolicyLayoutAsync(new GovPolicyDocumentRequest { DocumentId = Document.Id });
            // Kinds outside the enum are dropped rather than applied.
            var kinds = tidy.Pieces
                .Where(p => Enum.IsDefined(p.Kind))
                .ToDictionary(p => p.BlockId, p => p.Kind, StringComparer.Ordinal);
            var changed = Enumerable.Range(0, _blocks.Count)
                .Where(i => kinds.TryGetValue(_blocks[i].Id, out var k) && k != _blocks[i].Kind)
                .ToList();
            if (changed.Count == 0)
            {
                _askNote = tidy.Note ?? "Claude found the layout right as it is.";
                return;
            }
            Remember();
            foreach (var i in changed)
            {
                _blocks[i] = _blocks[i] with { Kind = kinds[_blocks[i].Id] };
            }
            _askNote = (changed.Count == 1 ? "Claude changed what 1 piece is." : $"Claude changed what {changed.Count} pieces are.") + " No word was changed. Undo puts it back.";
            Edited();
        }
        catch (Exception ex)
        {
            _askNote = ex.ToUserMessage();
        }
        finally
        {
            _tidying = false;
        }
    }

    // The pieces a tool acts on: what is picked, or the piece being written.
    private List<int> Targets
    {
        get
        {
            if (_picked.Count > 0)
            {
                return Enumerable.Range(0, _blocks.Count).Where(i => _picked.Contains(_blocks[i].Id)).ToList();
            }
            if (FocusedAt is { } at)
            {
                return [at];
            }
            return [];
        }
    }

    /// <summary>
    /// Copies the list, so later inserts and removals on _blocks do not reach the snapshot.
    /// </summary>
    private void Remember()
    {
        _undo.Add(new Snapshot(_blocks.ToList(), _numbered));
        if (_undo.Count > MaxUndo)
        {
            _undo.RemoveAt(0);
        }
        _redo.Clear();
        _typing = null;
    }

    private void Undo() => Step(_undo, _redo);

    private void Redo() => Step(_redo, _undo);

    /// <summary>
    /// The current state goes onto the other list first, so undo and redo mirror each other; picks
    /// and focus are then trimmed to the ids the restored list still has.
    /// </summary>
    private void Step(List<Snapshot> from, List<Snapshot> to)
    {
        if (from.Count == 0)
        {
            return;
        }
        to.Add(new Snapshot(_blocks.ToList(), _numbered));
        var back = from[^1];
        from.RemoveAt(from.Count - 1);
        _blocks = back.Blocks.ToList();
        _numbered = back.Numbered;
        _typing = null;
        var ids = _blocks.Select(b => b.Id).ToHashSet(StringComparer.Ordinal);
        _picked.IntersectWith(ids);
        if (_focus is { } focus && !ids.Contains(focus))
        {
            _focus = null;
        }
        if (!_whatTyped)
        {
            _whatChanged = Said();
        }
        Edited();
    }

    // Click the mark on a piece to pick it; Shift and click picks the run between, Ctrl adds to what is picked.
    private void Pick(string id, MouseEventArgs e)
    {
        if (e.ShiftKey && _anchor is { } anchor && Range(anchor, id) is { } run)
        {
            if (!e.CtrlKey && !e.MetaKey)
            {
                _picked.Clear();
            }
            _picked.UnionWith(run);
            _lead = id;
            return;
        }
        if (e.CtrlKey || e.MetaKey)
        {
            if (!_picked.Remove(id))
            {
                _picked.Add(id);
            }
        }
        else if (_picked.Count == 1 && _picked.Contains(id))
        {
            _picked.Clear();
        }
        else
        {
            _picked.Clear();
            _picked.Add(id);
        }
        _anchor = _lead = id;
    }

    /// <summary>
    /// Inclusive and in either order: with from at 5 and to at 2 it gives the ids at 2, 3, 4 and 5.
    /// Null if either id has gone.
    /// </summary>
    private List<string>? Range(string from, string to)
    {
        var a = _blocks.FindIndex(b => b.Id == from);
        var z = _blocks.FindIndex(b => b.Id == to);
        if (a < 0 || z < 0)
        {
            return null;
        }
        return _blocks.Skip(Math.Min(a, z)).Take(Math.Abs(a - z) + 1).Select(b => b.Id).ToList();
    }

    /// <summary>
    /// Grows or shrinks a run from the keyboard. The anchor restarts at id when nothing is picked
    /// or id lies outside the pick. With the anchor at 2, by +1 moves the lead to 3 and picks 2 to
    /// 3; by -1 then picks 2 alone.
    /// </summary>
    [JSInvokable]
    public Task PickStep(string id, int by) => InvokeAsync(() =>
    {
        if (_picked.Count == 0 || _anchor is null || _lead is null || (!_picked.Contains(id) && _anchor != id))
        {
            _anchor = _lead = id;
        }
        var at = _blocks.FindIndex(b => b.Id == _lead);
        if (at < 0)
        {
            return;
        }
        _lead = _blocks[Math.Clamp(at + Math.Sign(by), 0, _blocks.Count - 1)].Id;
        _picked.Clear();
        if (Range(_anchor!, _lead) is { } run)
        {
            _picked.UnionWith(run);
        }
        StateHasChanged();
    });

    /// <summary>
    /// With nothing picked, the given piece becomes the focused target; the move is one place in
    /// the sign's direction.
    /// </summary>
    [JSInvokable]
    public Task MoveStep(string id, int by) => InvokeAsync(() =>
    {
        if (_picked.Count == 0)
        {
            _focus = id;
        }
        Move(Math.Sign(by));
        StateHasChanged();
    });

    [JSInvokable]
    public Task Unpick() => InvokeAsync(() =>
    {
        if (_picked.Count == 0)
        {
            return;
        }
        ClearPicked();
        StateHasChanged();
    });

    private void ClearPicked()
    {
        _picked.Clear();
        _anchor = _lead = null;
    }

    // The section a piece is in: from its heading up to the next heading.
    private (int From, int To) SectionAt(int i)
    {
        var from = i;
        while (from > 0 && _blocks[from].Kind != PolicyBlockKind.Heading)
        {
            from--;
        }
        var to = i + 1;
        while (to < _blocks.Count && _blocks[to].Kind != PolicyBlockKind.Heading)
        {
            to++;
        }
        return (from, to);
    }

    /// <summary>
    /// Uses the focused piece, or else the first target, and picks its section with the anchor at
    /// the top and the lead at the bottom.
    /// </summary>
    private void PickSection()
    {
        var at = FocusedAt;
        if (at is null && Targets is { Count: > 0 } targets)
        {
            at = targets[0];
        }
        if (at is not { } i)
        {
            return;
        }
        var (from, to) = SectionAt(i);
        _picked.Clear();
        for (var n = from; n < to; n++)
        {
            _picked.Add(_blocks[n].Id);
        }
        _anchor = _blocks[from].Id;
        _lead = _blocks[to - 1].Id;
    }

    /// <summary>
    /// Each heading's index, its number for the current numbering, and its text passed through
    /// Unmarked.
    /// </summary>
    private List<(int At, string Number, string Title)> Headings
    {
        get
        {
            var numbers = PolicyText.Numbers(_blocks, _numbered);
            var headings = new List<(int At, string Number, string Title)>();
            for (var i = 0; i < _blocks.Count; i++)
            {
                if (_blocks[i].Kind == PolicyBlockKind.Heading)
                {
                    headings.Add((i, numbers[i], PolicyText.Unmarked(_blocks[i].Text)));
                }
            }
            return headings;
        }
    }

    /// <summary>
    /// Null for pieces above the first heading, because they belong to no heading.
    /// </summary>
    private int? SectionOfFocus
    {
        get
        {
            if (FocusedAt is not { } at)
            {
                return null;
            }
            var from = SectionAt(at).From;
            return _blocks[from].Kind == PolicyBlockKind.Heading ? from : null;
        }
    }

    private void GoTo(string id)
    {
        _focus = id;
        _focusAfter = (id, -1);
    }

    /// <summary>
    /// nth counts headings, not pieces. Pieces above the first heading stay at the top. The two
    /// sections swap places: with sections S0, S1 and S2, moving 1 by -1 gives S1, S0, S2. Focus
    /// follows the moved heading.
    /// </summary>
    private void MoveSection(int nth, int by)
    {
        var starts = Enumerable.Range(0, _blocks.Count).Where(i => _blocks[i].Kind == PolicyBlockKind.Heading).ToList();
        var to = nth + by;
        if (nth < 0 || nth >= starts.Count || to < 0 || to >= starts.Count)
        {
            return;
        }
        Remember();
        var sections = Enumerable.Range(0, starts.Count)
            .Select(k => _blocks.GetRange(starts[k], (k + 1 < starts.Count ? starts[k + 1] : _blocks.Count) - starts[k]))
            .ToList();
        (sections[nth], sections[to]) = (sections[to], sections[nth]);
        var moved = sections[to][0].Id;
        _blocks = [.. _blocks.Take(starts[0]), .. sections.SelectMany(s => s)];
        _focus = moved;
        _focusAfter = (moved, -1);
        Edited();
    }

    /// <summary>
    /// Changes the shared note itself and marks the checks as ticked, so the next save includes
    /// them.
    /// </summary>
    private void Tick(PolicyCheckNote check, bool done)
    {
        check.Done = done;
        _checksTicked = true;
        Edited();
    }

    /// <summary>
    /// Only pieces of another kind change, so pressing the current kind adds no undo step. Focus is
    /// moved back only when acting on the focused piece rather than a pick.
    /// </summary>
    private void SetKind(PolicyBlockKind kind)
    {
        var changing = Targets.Where(i => _blocks[i].Kind != kind).ToList();
        if (changing.Count == 0)
        {
            return;
        }
        Remember();
        foreach (var i in changing)
        {
            _blocks[i] = _blocks[i] with { Kind = kind };
        }
        if (_picked.Count == 0)
        {
            _focusAfter = (_blocks[changing[0]].Id, -1);
        }
        Edited();
    }

    /// <summary>
    /// Does nothing without a focused piece, the loaded module or its element.
    /// </summary>
    private async Task WrapAsync(string mark)
    {
        if (_focus is not { } id || _module is null || !_refs.TryGetValue(id, out var el))
        {
            return;
        }
        try
        {
            await _module.InvokeVoidAsync("wrapSelection", el, mark);
        }
        catch (JSException) { }
    }

    /// <summary>
    /// Moves all targets one place together, and refuses if any would pass an edge. Going up swaps
    /// from the top and going down from the bottom, so targets [2, 3] moved by +1 end at 3 and 4.
    /// </summary>
    private void Move(int by)
    {
        var targets = Targets;
        if (targets.Count == 0 || by == 0 || (by < 0 ? targets[0] == 0 : targets[^1] >= _blocks.Count - 1))
        {
            return;
        }
        Remember();
        foreach (var i in by < 0 ? targets : Enumerable.Reverse(targets))
        {
            (_blocks[i], _blocks[i + by]) = (_blocks[i + by], _blocks[i]);
        }
        if (_picked.Count == 0)
        {
            _focusAfter = (_blocks[targets[0] + by].Id, -1);
        }
        Edited();
    }

    /// <summary>
    /// Removes from the end so earlier indexes stay valid, never leaves the list empty, and focuses
    /// the piece before the first one removed, or the first piece.
    /// </summary>
    private void TakeOut()
    {
        var targets = Targets;
        if (targets.Count == 0)
        {
            return;
        }
        Remember();
        foreach (var i in Enumerable.Reverse(targets))
        {
            _blocks.RemoveAt(i);
        }
        if (_blocks.Count == 0)
        {
            _blocks.Add(new PolicyBlock(PolicyText.NewId(), PolicyBlockKind.Paragraph, ""));
        }
        ClearPicked();
        var near = _blocks[Math.Clamp(targets[0] - 1, 0, _blocks.Count - 1)];
        _focus = near.Id;
        _focusAfter = (near.Id, -1);
        Edited();
    }

    /// <summary>
    /// A new piece follows the last piece's kind; only an empty list starts with a heading.
    /// </summary>
    private void AddAtEnd()
    {
        Remember();
        var kind = _blocks.Count != 0 ? NextKind(_blocks[^1].Kind) : PolicyBlockKind.Heading;
        var block = new PolicyBlock(PolicyText.NewId(), kind, "");
        _blocks.Add(block);
        _focus = block.Id;
        _focusAfter = (block.Id, 0);
        Edited();
    }

    /// <summary>
    /// Clearing the text to blanks hands it back to Said on the next change.
    /// </summary>
    private void WhatTyped(ChangeEventArgs e)
    {
        _whatChanged = e.Value?.ToString() ?? "";
        _whatTyped = _whatChanged.Trim().Length > 0;
        Edited();
    }

    private void SummaryTyped(ChangeEventArgs e)
    {
        _summary = e.Value?.ToString() ?? "";
        Edited();
    }

    /// <summary>
    /// Restores the earlier text once; after that Back has nothing to bring back.
    /// </summary>
    private void SummaryBack()
    {
        _summary = _summaryWas ?? _summary;
        _summaryWas = null;
        Edited();
    }

    private void ChangedBack()
    {
        _whatChanged = _changedWas ?? _whatChanged;
        _whatTyped = _whatChanged.Trim().Length > 0;
        _changedWas = null;
        Edited();
    }

    /// <summary>
    /// Saves first so the API writes from the current draft, and keeps the old text for Back only
    /// when it was not blank.
    /// </summary>
    private async Task WriteAsync(GovPolicyWriteWhat what)
    {
        if (_writing is not null)
        {
            return;
        }
        _writing = what;
        var inShort = what == GovPolicyWriteWhat.InShort;
        if (inShort)
        {
            _summaryNote = null;
        }
        else
        {
            _changedNote = null;
        }
        try
        {
            if (!await SaveNowAsync())
            {
                return;
            }
            var written = await Api.WriteGovPolicyLinesAsync(new GovPolicyWriteRequest { DocumentId = Document.Id, What = what });
            if (inShort)
            {
                _summaryWas = _summary.Trim().Length > 0 ? _summary : null;
                _summary = written.Text;
                _summaryNote = "Claude wrote this from the draft. Read it against the policy before it is approved.";
            }
            else
            {
                _changedWas = _whatChanged.Trim().Length > 0 ? _whatChanged : null;
                _whatChanged = written.Text;
                _whatTyped = true;
                _changedNote = "Claude wrote this from the changes. Read it against them before it is approved.";
            }
            Edited();
        }
        catch (Exception ex)
        {
            if (inShort)
            {
                _summaryNote = ex.ToUserMessage();
            }
            else
            {
                _changedNote = ex.ToUserMessage();
            }
        }
        finally
        {
            _writing = null;
        }
    }

    // Every change marks the draft dirty and restarts the idle save.
    private void Edited()
    {
        _dirty = true;
        _saveLine = null;
        // The timer fires on a thread-pool thread, so InvokeAsync brings the save back to the
        // component's context; Change arms it to fire once with no period.
        _idle ??= new Timer(_ => _ = InvokeAsync(SaveQuietlyAsync));
        _idle.Change(IdleSave, Timeout.InfiniteTimeSpan);
    }

    /// <summary>
    /// Saves first, then replaces the whole list of suggestions and forgets how the earlier ones
    /// were answered.
    /// </summary>
    private async Task AskAsync()
    {
        if (_asking)
        {
            return;
        }
        _asking = true;
        _askNote = null;
        _problem = null;
        try
        {
            if (!await SaveNowAsync())
            {
                return;
            }
            var only = _onlyPicked && _picked.Count > 0
                ? _blocks.Where(b => _picked.Contains(b.Id)).Select(b => b.Id).ToList()
                : null;
            var result = await Api.SuggestGovPolicyChangesAsync(new GovPolicySuggestRequest { DocumentId = Document.Id, Ask = _ask.Trim(), Only = only });
            _suggestions = result.Suggestions;
            _answered.Clear();
            _askNote = result.Note ?? (result.Suggestions.Count == 0 ? "Claude suggested no changes." : null);
        }
        catch (Exception ex)
        {
            _askNote = ex.ToUserMessage();
        }
        finally
        {
            _asking = false;
        }
    }

    /// <summary>
    /// Numbers are worked out after the change, so the sentence names the piece's new place: "Add a
    /// phone contact." on clause 2.3 becomes "Add a phone contact (2.3)."; a delete gets no number.
    /// </summary>
    private void Accept(GovPolicySuggestionDto s)
    {
        Remember();
        if (Apply(s) is { } why)
        {
            _answered[s.Id] = why;
            return;
        }
        _answered[s.Id] = "Accepted.";
        var numbers = PolicyText.Numbers(_blocks, _numbered);
        var at = s.Action == GovPolicyEditAction.Delete ? -1 : _blocks.FindIndex(b => b.Id == _lastApplied);
        var number = at >= 0 ? numbers[at] : "";
        _accepted.Add(s.Title.TrimEnd('.') + (number.Length > 0 ? " (" + number + ")" : "") + ".");
        if (!_whatTyped)
        {
            _whatChanged = Said();
        }
        Edited();
    }

    /// <summary>
    /// The unanswered suggestions are listed first, because Accept writes to _answered during the
    /// loop.
    /// </summary>
    private void AcceptAll()
    {
        foreach (var s in _suggestions.Where(s => !_answered.ContainsKey(s.Id)).ToList())
        {
            Accept(s);
        }
    }

    // Null when the suggestion went in, otherwise why it could not.
    private string? Apply(GovPolicySuggestionDto s)
    {
        var at = _blocks.FindIndex(b => b.Id == s.BlockId);
        switch (s.Action)
        {
            case GovPolicyEditAction.Replace:
                if (at < 0)
                {
                    return "That piece is no longer in the draft.";
                }
                _blocks[at] = _blocks[at] with { Kind = Enum.IsDefined(s.Kind) ? s.Kind : _blocks[at].Kind, Text = s.Text };
                _lastApplied = _blocks[at].Id;
                return null;
            case GovPolicyEditAction.InsertAfter:
                if (s.BlockId.Length > 0 && at < 0)
                {
                    return "The piece it follows is no longer in the draft.";
                }
                var added = new PolicyBlock(PolicyText.NewId(), Enum.IsDefined(s.Kind) ? s.Kind : PolicyBlockKind.Clause, s.Text);
                _blocks.Insert(at + 1, added);
                _lastApplied = added.Id;
                return null;
            case GovPolicyEditAction.Delete:
                if (at < 0)
                {
                    return "That piece is no longer in the draft.";
                }
                _blocks.RemoveAt(at);
                if (_blocks.Count == 0)
                {
                    _blocks.Add(new PolicyBlock(PolicyText.NewId(), PolicyBlockKind.Paragraph, ""));
                }
                _lastApplied = null;
                return null;
            default:
                return "Claude's suggestion could not be read.";
        }
    }

    /// <summary>
    /// Skipped when there is nothing to save or another operation holds _busy.
    /// </summary>
    private async Task SaveQuietlyAsync()
    {
        if (!_dirty || _busy)
        {
            return;
        }
        await SaveAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Returns true when nothing needs saving.
    /// </summary>
    public async Task<bool> SaveNowAsync() => !_dirty || await SaveAsync();

    /// <summary>
    /// Stops the timer and sends the tidied pieces. Numbering and summary go only when the draft
    /// already records them. On failure the draft stays dirty, and the next edit rearms the timer.
    /// </summary>
    private async Task<bool> SaveAsync()
    {
        _idle?.Change(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
        // Cleared before the call, so an edit made while it is awaited marks the draft dirty again.
        _dirty = false;
        try
        {
            var saved = await Api.SaveGovPolicyDraftAsync(new SaveGovPolicyDraftRequest
            {
                DocumentId = Document.Id,
                Blocks = Tidied,
                Numbered = Draft.Numbered is null ? null : _numbered,
                WhatChanged = _whatChanged.Trim().Length > 0 ? _whatChanged.Trim() : null,
                SavedAt = _savedAt,
                Checks = _checksTicked ? _checks : null,
                Summary = Draft.Summary is null ? null : _summary,
            });
            if (!saved.Ok)
            {
                _problem = saved.Problem;
                _dirty = true;
                return false;
            }
            _savedAt = saved.SavedAt ?? _savedAt;
            _problem = null;
            // The time is shown on the New Zealand clock.
            _saveLine = "Saved " + NzClock.FromUtc(_savedAt).ToString("h:mm tt", GovIndex.Nz) + ". This draft is not live: only positions with Governance access read it until it is approved.";
            return true;
        }
        catch (Exception ex)
        {
            _problem = "The draft was not saved: " + ex.ToUserMessage();
            _dirty = true;
            return false;
        }
    }

    /// <summary>
    /// The meeting id comes from the chosen value; anything other than a positive number sends
    /// null.
    /// </summary>
    private async Task SendAsync(ChangeEventArgs e)
    {
        if (_busy)
        {
            return;
        }
        _busy = true;
        _problem = null;
        try
        {
            int? meetingId = int.TryParse(e.Value?.ToString(), out var id) && id > 0 ? id : null;
            var result = await Api.SendGovPolicyDraftAsync(new GovPolicySendRequest { DocumentId = Document.Id, MeetingId = meetingId });
            if (!result.Ok)
            {
                _problem = result.Problem;
                return;
            }
            await OnChanged.InvokeAsync();
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    // A draft sent to a meeting is approved by the Board unless someone picks otherwise.
    private void StartApproving()
    {
        // Fills in only an empty approver, so a choice made earlier survives going back and forth
        // between steps.
        if (_approvedBy.Length == 0 && Document.Draft?.ForMeetingId is not null && Index.Viewer.CanBoardChange)
        {
            _approvedBy = GovernanceRules.Approvers[0];
        }
    }

    /// <summary>
    /// A decision item belongs only to the first approver, so picking any other approver drops it.
    /// </summary>
    private void ApproverPicked()
    {
        if (_approvedBy != GovernanceRules.Approvers[0])
        {
            _decisionItemId = 0;
        }
    }

    /// <summary>
    /// Sends either the decision item or the named approver and day, never both. _dirty is cleared
    /// before closing so DisposeAsync does not save again.
    /// </summary>
    private async Task ApproveAsync()
    {
        if (_busy)
        {
            return;
        }
        _busy = true;
        _problem = null;
        try
        {
            if (!await SaveNowAsync())
            {
                return;
            }
            var result = await Api.ApproveGovPolicyDraftAsync(new GovPolicyApproveRequest
            {
                DocumentId = Document.Id,
                DecisionItemId = _decisionItemId == 0 ? null : _decisionItemId,
                ApprovedBy = _decisionItemId != 0 ? null : _approvedBy,
                ApprovedOn = _decisionItemId == 0 ? _approvedOn : null,
                InForceFrom = _inForceFrom,
                NextReview = _nextReview,
                WhatChanged = _whatChanged.Trim().Length > 0 ? _whatChanged.Trim() : null,
                SavedAt = _savedAt,
            });
            if (!result.Ok)
            {
                _problem = result.Problem;
                return;
            }
            _dirty = false;
            await OnClosed.InvokeAsync();
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    private async Task DiscardAsync()
    {
        // The confirmation closes first, even when the discard is then refused as busy.
        _discardAsk = false;
        if (_busy)
        {
            return;
        }
        _busy = true;
        try
        {
            var result = await Api.DiscardGovPolicyDraftAsync(new GovPolicyDocumentRequest { DocumentId = Document.Id });
            if (!result.Ok)
            {
                _problem = result.Problem;
                return;
            }
            _dirty = false;
            await OnClosed.InvokeAsync();
        }
        catch (Exception ex)
        {
            _problem = ex.ToUserMessage();
        }
        finally
        {
            _busy = false;
        }
    }

    /// <summary>
    /// TrimEnd removes the trailing space when there is no number, so an unnumbered clause reads
    /// "Clause".
    /// </summary>
    private static string PieceLabel(PolicyBlock b, string number) => b.Kind switch
    {
        PolicyBlockKind.Heading => ("Heading " + number).TrimEnd(),
        PolicyBlockKind.Clause => ("Clause " + number).TrimEnd(),
        PolicyBlockKind.Bullet => "Bullet",
        _ => "Paragraph",
    };

    private static string KindKey(PolicyBlockKind k) => k switch
    {
        PolicyBlockKind.Heading => "heading",
        PolicyBlockKind.Clause => "clause",
        PolicyBlockKind.Bullet => "bullet",
        _ => "paragraph",
    };

    /// <summary>
    /// One undo step: the piece list and the numbering flag.
    /// </summary>
    private sealed record Snapshot(List<PolicyBlock> Blocks, bool Numbered);
}
