using Raldalio.Application.DTOs.Governance;
using Raldalio.Client;
using Raldalio.Client.Governance;
using Raldalio.Core;
using Raldalio.Core.Governance;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Services;
using EvtaRel.UI.Services.Editors;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Governance;

/// <summary>
/// Claude writes the whole policy. Two phases, chosen by whether a draft exists:
/// none -> the intake (a purpose, cover areas, a length, optional source notes, the house
/// style), then the draft and a prompt back; some -> the draft itself, with a change prompt
/// that revises it and keeps it until the new one is back.
///
/// A held draft is shown under the top-of-page band with its Use-it action.
/// </summary>
public partial class GovPolicyWhole : ComponentBase, IDisposable
{
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;
    [Inject] private EditorRegistry Editors { get; set; } = null!;
    private string Noun => GovernanceRules.Word(Document.Kind).ToLowerInvariant();

    [Parameter, EditorRequired] public GovDocumentDto Document { get; set; } = null!;

    /// <summary>Its proposal is null until a whole-policy draft is held; then the band and the checks.</summary>
    [Parameter, EditorRequired] public GovPolicyDraftDto Draft { get; set; } = null!;

    /// <summary>The policy's own draft has unsaved edits; save it before the AI writes the policy.</summary>
    [Parameter, EditorRequired] public Func<Task<bool>> SaveFirst { get; set; } = null!;

    [Parameter] public EventCallback OnReload { get; set; }

    // Intake fields.
    private string _purpose = "";
    /// <summary>
    /// Every cover area starts ticked except "Related policies"; a click toggles one on or off.
    /// </summary>
    private readonly HashSet<string> _covers = new(PolicyWhole.Covers.Where(c => c != "Related policies"), StringComparer.Ordinal);
    private PolicyDraftLength _length = PolicyDraftLength.Standard;
    private string _laws = "";
    private string _notes = "";
    private bool _likeOurs = true;
    private bool _numbered;
    private bool _numberedSet;
    private string _changes = "";
    private bool _busy, _drafting, _leaveAsk, _gone;
    private string? _problem;
    private IDisposable? _tracked;

    protected override void OnParametersSet()
    {
        // Only the first parameter set seeds the numbering choice from the held draft, so a reload
        // after a draft doesn't overwrite what the user since ticked.
        if (_numberedSet) return;
        _numberedSet = true;
        _numbered = Draft.Numbered == true;
    }

    [CascadingParameter] public WindowLifetime? Lifetime { get; set; }

    /// <summary>
    /// The tracked name is null while purpose, notes and changes are all blank, so only a brief
    /// with typed text counts as unsaved work.
    /// </summary>
    protected override void OnInitialized() => _tracked = Editors.Track(
        () => _purpose.Trim().Length == 0 && _notes.Trim().Length == 0 && _changes.Trim().Length == 0
            ? null
            : EditorRegistry.Name("Brief for Claude", Document.Title),
        Lifetime?.Closed ?? default);
    public void Dispose() { _gone = true; _tracked?.Dispose(); }

    private void Toggle(string cover)
    {
        if (!_covers.Remove(cover)) _covers.Add(cover);
    }

    private Task DraftAsync() => AskAsync(new PolicyBrief
    {
        Purpose = _purpose,
        Covers = [.. PolicyWhole.Covers.Where(_covers.Contains)],
        Laws = _laws,
        Length = _length,
        Notes = _notes,
        LikeOurs = _likeOurs,
        Numbered = _numbered,
    });

    /// <summary>The same brief with the change prompt added: a revision of the held draft.</summary>
    private Task AgainAsync()
    {
        var held = Draft.Proposal;
        if (held is null) return Task.CompletedTask;
        var brief = held.Brief; // asked again exactly as it was asked before, plus the changes
        return AskAsync(new PolicyBrief
        {
            Purpose = brief.Purpose, Covers = brief.Covers, Laws = brief.Laws, Length = brief.Length,
            Notes = brief.Notes, LikeOurs = brief.LikeOurs, Numbered = held.Numbered,
            Changes = _changes,
        });
    }

    private async Task AskAsync(PolicyBrief brief)
    {
        if (_busy) return;
        // A brief over the limits sets the problem and returns before _busy is set, so nothing is
        // saved and nothing is sent.
        if (PolicyWhole.BriefProblem(brief) is { } overLimit) { _problem = overLimit; return; } // nothing sent
        _busy = _drafting = true;
        _problem = null;
        try
        {
            // The policy is saved before the request; when saving fails, nothing is drafted.
            if (!await SaveFirst()) return; // saving reloaded the policy and it is gone, or said why
            var proposal = await Api.DraftWholeGovPolicyAsync(
                new GovPolicyWholeRequest { DocumentId = Document.Id, Brief = brief });
            // The draft is stored as the held proposal before the reload, so the page shows it and
            // a change request can revise it.
            var saved = await Api.SaveGovPolicyProposalAsync(
                new GovPolicyProposalRequest { DocumentId = Document.Id, Proposal = proposal });
            if (!saved.Ok) { _problem = saved.Problem; return; } // said why
            // Laws, length and covers stay as set; only the free-text prompts are cleared.
            _changes = _purpose = _notes = ""; // they are used in the draft; asked again they are asked fresh
            // _gone is set by Dispose; after the window closes no reload or render is attempted.
            if (!_gone) await OnReload.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = _drafting = false; if (!_gone) StateHasChanged(); }
    }

    private async Task UseAsync()
    {
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            var saved = await Api.UseGovPolicyProposalAsync(new GovPolicyDocumentRequest { DocumentId = Document.Id });
            if (!saved.Ok) { _problem = saved.Problem; return; } // said why; nothing saved, nothing else left undone
            await OnReload.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private async Task LeaveAsync()
    {
        // The confirm closes first, even when a request is still running and nothing is done.
        _leaveAsk = false;
        if (_busy) return;
        _busy = true;
        _problem = null;
        try
        {
            // A null proposal clears the held draft; the policy's own draft is not touched.
            var cleared = await Api.SaveGovPolicyProposalAsync(new GovPolicyProposalRequest { DocumentId = Document.Id, Proposal = null });
            if (!cleared.Ok) { _problem = cleared.Problem; return; }
            await OnReload.InvokeAsync();
        }
        catch (Exception ex) { _problem = ex.ToUserMessage(); }
        finally { _busy = false; }
    }

    private static string When(DateTime utc) => NzClock.FromUtc(utc).ToString("d MMM yyyy, h:mm tt", GovIndex.Nz);
}
