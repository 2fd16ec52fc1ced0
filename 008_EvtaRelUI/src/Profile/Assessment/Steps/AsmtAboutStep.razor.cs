/*
 * Edits one "about me" section of an assessment, picked by the session's place, and sets that
 * answer beside a newest-first timeline of the same section in the client's earlier plans. Earlier
 * plans are fetched once per session and shared through a weak table, and that load must finish
 * before the checkpoint default can adopt the newest earlier answer. The session's extras record
 * whether a section carries an earlier answer unchanged and which row it came from. Two
 * per-section dictionaries remember the text before an adjust or put-in, so either can be undone.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Client;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;
using System.Runtime.CompilerServices;

namespace EvtaRel.UI.Profile.Assessment.Steps;

public partial class AsmtAboutStep : ComponentBase
{
    /// <summary>
    /// Open side panel per section key; a stored null means the user closed it, while a missing key
    /// falls back to the width default.
    /// </summary>
    private readonly Dictionary<string, string> _side = [];
    /// <summary>
    /// Box text just before an adjust or put-in, per section, which is what UndoAdjust restores.
    /// </summary>
    private readonly Dictionary<string, string> _beforeAdjust = [];
    /// <summary>
    /// Row id a section was carrying before a put-in replaced it, so UndoAdjust can mark it carried
    /// again.
    /// </summary>
    private readonly Dictionary<string, int> _carriedBefore = [];
    /// <summary>
    /// Starts wide so that, until measured, the timeline opens beside the answer.
    /// </summary>
    private bool _wide = true;

    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = null!;
    [Inject] private IJSRuntime Js { get; set; } = null!;
    [Inject] private IRaldalioApiClient Api { get; set; } = null!;

    protected override async Task OnParametersSetAsync()
    {
        // Must finish first: ApplyCheckpointDefault does nothing while history is loading and
        // reads TimelineRows.
        await LoadHistoryAsync();
        ApplyCheckpointDefault();
    }

    //One read of the step's body width, which decides whether the timeline opens beside the answer.
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        try
        {
            // The expression yields 0 when the element is missing.
            var width = await Js.InvokeAsync<double>("eval", "(document.querySelector('.asmt .pg[data-step=\"about\"] .cb')||{}).clientWidth||0");
            //Zero means the body was not measured, and zero is not "narrow".
            var wide = width <= 0 || width >= 760;
            // Re-renders only when the measurement changes the layout.
            if (wide != _wide) { _wide = wide; StateHasChanged(); }
        }
        catch (JSException) { }
    }

    private AboutMeSection Section => AssessmentAboutMe.Find(Session.Place.AboutKey) ?? AssessmentAboutMe.All[0];
    private int SectionIndex => AssessmentAboutMe.All.ToList().FindIndex(s => s.Key == Section.Key);
    private string SectionOf => $"Section {SectionIndex + 1} of {AssessmentAboutMe.All.Count}";

    private AsmtStripSide? Neighbour(int step)
    {
        var all = AssessmentAboutMe.All;
        if (all.Count < 2) return null;
        // Wraps both ways: with 5 sections, index 0 and step -1 gives ((-1 % 5) + 5) % 5 = 4, the
        // last; index 4 and step +1 gives 0.
        var to = all[((SectionIndex + step) % all.Count + all.Count) % all.Count];
        return new AsmtStripSide(to.Label, (step < 0 ? "Previous" : "Next") + " section: " + to.Label,
            () => Session.GoTo(new AssessmentPlace(AssessmentStep.About, to.Key, null,
                                                   DomainPart.Overview, DomainPage.List, null, null)), false);
    }

    private string Key => Section.Key;
    private string Box => Session.AboutMeText(Key);
    private bool Kept => Session.Assessment.Extras.AboutMeUnchanged.Contains(Key);

    /// <summary>
    /// An explicit choice wins; otherwise a wide layout opens the "time" panel and a narrow one
    /// opens none.
    /// </summary>
    private string? Side => _side.TryGetValue(Key, out var s) ? s : _wide ? "time" : null;
    private void SetSide(string? side) => _side[Key] = side!;
    private bool ReadOnly => Session.IsViewOnly;

    /// <summary>
    /// A null separator array splits on whitespace, so "a  b\nc" counts 3.
    /// </summary>
    private static int Words(string? text) =>
        string.IsNullOrWhiteSpace(text) ? 0 : text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    //--------------------------------------------------- writing in ---

    private void OnBox(ChangeEventArgs e)
    {
        //Writing abandons an adjust-undo: a revert afterwards would replace what was written since.
        _beforeAdjust.Remove(Key);
        _carriedBefore.Remove(Key);
        // A null event value passes null through as the new text.
        Session.SetAboutMeText(Key, e.Value?.ToString());
    }

    /// <summary>
    /// Carries a timeline row: records its id, marks the section unchanged without adding a
    /// duplicate key, drops any pending undo and copies the row's text in.
    /// </summary>
    private void UseRow(TimelineRow row)
    {
        var extras = Session.Assessment.Extras;
        extras.AboutMeUsed[Key] = row.Id;
        if (!extras.AboutMeUnchanged.Contains(Key)) extras.AboutMeUnchanged.Add(Key);
        _beforeAdjust.Remove(Key);
        Session.SetAboutMeText(Key, row.Text);
    }

    private void StopUsing()
    {
        var extras = Session.Assessment.Extras;
        extras.AboutMeUnchanged.Remove(Key);
        // Storing 0 rather than removing the key still counts as a choice, so
        // ApplyCheckpointDefault will not re-adopt the newest answer; the box text is left as it
        // is.
        extras.AboutMeUsed[Key] = 0;
        Session.MarkChanged();
    }

    private TimelineRow? UsedRow
    {
        get
        {
            var rows = TimelineRows;
            // A recorded id that is no longer in the history falls back to the newest row that has
            // text.
            if (Session.Assessment.Extras.AboutMeUsed.TryGetValue(Key, out var id) && id > 0)
                return rows.FirstOrDefault(r => r.Id == id) ?? rows.FirstOrDefault(r => r.Text is not null);
            //Unknown means the newest that HAS the field.
            return rows.FirstOrDefault(r => r.Text is not null);
        }
    }

    //------------------------------------------------ the checkpoint ---

    private void ApplyCheckpointDefault()
    {
        if (ReadOnly || !Session.IsCheckpoint || Kept || HistoryLoading) return;
        var used = Session.Assessment.Extras.AboutMeUsed;
        // Any entry, including the 0 left by StopUsing or PutIn, means a choice was already made.
        if (used.ContainsKey(Key)) return;
        var newest = TimelineRows.FirstOrDefault();
        if (newest?.Text is null) return;
        var current = Box;
        // Adopts only an empty box or one matching the newest text after trimming, so written text
        // is never replaced.
        if (string.IsNullOrWhiteSpace(current) || current.Trim() == newest.Text.Trim())
            UseRow(newest);
    }

    private string KeptLine
    {
        get
        {
            var used = UsedRow;
            var who = Session.Assessment.AuthorName is { Length: > 0 } name ? " by " + name : string.Empty;
            // Without a matching row the line still names the earlier plan generically.
            return used is not null
                ? "The " + used.When + " answer" + (used.Author is { Length: > 0 } au ? ", written by " + au : string.Empty) + " · reviewed unchanged" + who
                : "The earlier plan's answer · reviewed unchanged" + who;
        }
    }

    //--------------------------------------------------------- adjust ---

    private void UseAdjusted(string text)
    {
        // Keeps the text being replaced; the carried state is not touched here, so any older
        // carried id is dropped.
        _beforeAdjust[Key] = Box;
        _carriedBefore.Remove(Key);
        Session.SetAboutMeText(Key, text);
    }

    private void UndoAdjust()
    {
        // Nothing is stored when there is nothing to undo, or after the user has written since.
        if (!_beforeAdjust.Remove(Key, out var before)) return;
        // Present only when a put-in replaced a carried answer; restores the carry before the
        // text.
        if (_carriedBefore.Remove(Key, out var carried))
        {
            var extras = Session.Assessment.Extras;
            extras.AboutMeUsed[Key] = carried;
            if (!extras.AboutMeUnchanged.Contains(Key)) extras.AboutMeUnchanged.Add(Key);
        }
        Session.SetAboutMeText(Key, before);
    }

    private Task<DsGrammarProposal?> GrammarCheck(string text, string label) =>
        AsmtGrammarCheck.RunAsync(Api, text, label);

    //----------------------------------------------------- rendering ---

    private bool Adds => !Kept && !string.IsNullOrWhiteSpace(Box);
    /// <summary>
    /// The last put-in, keyed by section and row, driving a short-lived "Added in"/"Copied in"
    /// label.
    /// </summary>
    private (string section, int id, bool added)? _putIn;

    /// <summary>
    /// Appending applies when the section is not carried and already has text; otherwise the row
    /// text replaces it.
    /// </summary>
    private string PutInLabel(int rowId) =>
        _putIn is (var section, var id, var added) && section == Key && id == rowId
            ? (added ? "Added in" : "Copied in")
            : Adds ? "Add to the answer" : "Copy into the answer";

    //Puts an earlier answer into this plan's text: added after what is written, or in place of a
    //carried answer, which then stops being carried.
    private void PutIn(TimelineRow row, string text)
    {
        var extras = Session.Assessment.Extras;
        var before = Box ?? string.Empty;
        var wasKept = Kept;
        _beforeAdjust[Key] = before;
        _carriedBefore.Remove(Key);
        if (wasKept)
        {
            // Remembers the recorded positive id, else the row shown as used, else 0.
            _carriedBefore[Key] = extras.AboutMeUsed.TryGetValue(Key, out var existing) && existing > 0
                ? existing : UsedRow?.Id ?? 0;
            extras.AboutMeUnchanged.Remove(Key);
            extras.AboutMeUsed[Key] = 0;
        }
        // A carried answer is replaced whole; otherwise the row is appended after a blank line, so
        // "Likes music  " becomes "Likes music\n\n" plus the row text.
        var stem = wasKept ? string.Empty : before.TrimEnd();
        var putInLabel = (Key, row.Id, stem.Length > 0);
        Session.SetAboutMeText(Key, stem.Length > 0 ? stem + "\n\n" + text : text);
        _putIn = putInLabel;
        // Not awaited, so the click returns at once while the label clears later.
        _ = ClearPutInAsync(putInLabel);
    }

    private async Task ClearPutInAsync((string section, int id, bool added) label)
    {
        await Task.Delay(1800);
        // A later put-in has replaced the label, and its own timer will clear it.
        if (_putIn != label) return;
        _putIn = null;
        // Runs through InvokeAsync because the delay's continuation may not be on the renderer's
        // context.
        await InvokeAsync(StateHasChanged);
    }

    //--------------------------------------- the notes, at the coverage ---

    private PlanNotesCoverageRowDto? NotesRow => Kept ? null : AsmtNotesCoverageStore.Section(Session, Key);

    private async Task CopyAsync(int id, string text)
    {
        try
        {
            await Js.InvokeVoidAsync("navigator.clipboard.writeText", text ?? string.Empty);
            // Remembers which row was copied; a script failure clears it.
            _copied = id;
        }
        catch (JSException) { _copied = null; }
    }

    private int? _copied;

    //--------------------------------------------------------- Shell ---

    private string ThisNote => string.IsNullOrWhiteSpace(Box) ? "nothing written yet"
        : "started " + Session.Assessment.DateCreated.ToStamp("d MMM yyyy") +
          (Session.Assessment.AuthorName is { Length: > 0 } a ? " by " + a : string.Empty);

    //The communication section reads back, under the prompt, how the person took part in this assessment.
    private string? ReadThrough =>
        Key != "comms" ? null : ((IEnumerable<string>)Session.Assessment.Extras.VoiceCapture)
            .Select(k => k switch
            {
                "self"      => "spoke for themselves",
                "other"     => "used another communication method",
                "supported" => "was supported by somebody they know",
                "rep"       => "had a representative give their views",
                "obs"       => "was described by people who know them",
                _           => null,
            })
            .OfType<string>()
            .ToList() is not { Count: > 0 } how
            ? null
            : $"On this assessment, About this plan records that {Session.FirstName} {(how.Count == 1 ? how[0] : string.Join(", ", how.Take(how.Count - 1)) + " and " + how[^1])}.";

    /// <summary>
    /// Unknown keys get an empty prompt.
    /// </summary>
    private string Prompt => Key switch
    {
        "like"    => "What do the people around " + Session.FirstName + " say about them?",
        "matters" => "What is most important to " + Session.FirstName + " right now, and what do they want people to know?",
        "support" => "What should somebody working with " + Session.FirstName + " for the first time do?",
        "comms"   => "How does " + Session.FirstName + " communicate, and what do they need from the people talking with them?",
        "culture" => "What does " + Session.FirstName + " want people to know about who they are, where they are from, and what they believe?",
        "people"  => "Who are the people in " + Session.FirstName + "'s life, and what does each of them mean to them?",
        "struggle" => "What does " + Session.FirstName + " look like when things are getting hard, and what helps?",
        _         => string.Empty,
    };

    private HistoryBox History => Histories.GetValue(Session, _ => new());
    /// <summary>
    /// Keyed weakly on the session object, so every instance for the same session shares one load
    /// and the entry goes with the session.
    /// </summary>
    private static readonly ConditionalWeakTable<AssessmentSession, HistoryBox> Histories = new();

    /// <summary>
    /// Holds either the reviews or a failure message once the fetch ends, plus the task in flight.
    /// </summary>
    private sealed class HistoryBox
    {
        public IReadOnlyList<PlanReviewDto>? Reviews;
        public string? Failure;
        public Task? Loading;
    }

    /// <summary>
    /// True before the fetch starts as well as during it.
    /// </summary>
    private bool HistoryLoading => History.Reviews is null && History.Failure is null;
    private string? HistoryFailure => History.Failure;

    private async Task LoadHistoryAsync()
    {
        var box = History;
        // A stored failure is final: later calls return without fetching again.
        if (box.Reviews is not null || box.Failure is not null) return;
        // Concurrent callers await the same fetch rather than starting another.
        box.Loading ??= FetchAsync(box);
        await box.Loading;
    }

    private async Task FetchAsync(HistoryBox box)
    {
        try
        {
            var agg = await Api.GetClientPlanAsync(Session.Assessment.ClientId);
            // Leaves out the assessment being edited and sorts newest first.
            box.Reviews = agg.History
                .Where(r => r.Id != Session.Assessment.Id)
                .OrderByDescending(r => r.Date)
                .ToList();
        }
        catch (ApiException ex)
        {
            // Refusals show their own message; other API errors show the user-facing one.
            box.Failure = "The earlier plans could not be read. " + (ex.IsRefusal ? ex.Message : ex.UserMessage);
        }
        catch (Exception ex)
        {
            box.Failure = "The earlier plans could not be read. " + ex.Message;
        }
    }

    //Newest first. A row with no text is still a row, because an empty section on the newest
    //plan and an empty section two years ago are not the same fact.
    private IReadOnlyList<TimelineRow> TimelineRows
    {
        get
        {
            var reviews = History.Reviews;
            if (reviews is null) return [];
            // Aligned with reviews by index; blank or missing bodies become null and others are
            // trimmed, so comparisons ignore outer whitespace.
            var texts = reviews
                .Select(r => r.AboutMe.FirstOrDefault(a => a.Key == Key)?.Body)
                .Select(t => string.IsNullOrWhiteSpace(t) ? null : t!.Trim())
                .ToList();
            return reviews.Select((r, i) =>
            {
                // Newest first, so the older neighbour is the next item; the oldest has none.
                var older = i + 1 < texts.Count ? texts[i + 1] : null;
                // For texts ["A", "A", null] only row 0 is marked carried unchanged; two nulls
                // never match because null text is excluded.
                var unchanged = texts[i] is not null && texts[i] == older ? " · carried unchanged" : string.Empty;
                var meta = r.TypeDisplay + (r.AuthorName is { Length: > 0 } au ? " · " + au : string.Empty) + unchanged;
                return new TimelineRow(r.Id, r.Date.ToStamp("d MMM yyyy"), meta, texts[i], r.AuthorName);
            }).ToList();
        }
    }

    /// <summary>
    /// Text is null when that plan had nothing for the section.
    /// </summary>
    private sealed record TimelineRow(int Id, string When, string Meta, string? Text, string? Author);
}
