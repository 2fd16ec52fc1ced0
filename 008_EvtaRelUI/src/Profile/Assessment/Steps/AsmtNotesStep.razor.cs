/*
 * Renders one assessment step as two columns: the free-text write-up of the conversation on the
 * left and, on the right, either which plan topics that write-up covers or, once a plan has been
 * drafted from it, what was written where. Every edit to the text goes through SetText onto the
 * shared Session, which tracks changes and saves. RunAsync saves, asks the API which domains and
 * About me sections the text speaks to, and puts the answer in AsmtNotesCoverageStore, where
 * Result and CoverRows read it back. DraftAsync saves, asks the API to fill the plan's empty
 * places, and lands the answer on the Session, which then locks the write-up. The render tree is
 * built by hand and branches on three states: not yet read, read, and drafted.
 */
using Raldalio.Application.DTOs.Plan;
using Raldalio.Application.Plan;
using Raldalio.Client;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;
using EvtaRel.UI.Components;
using EvtaRel.UI.Profile.Assessment.Controls;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace EvtaRel.UI.Profile.Assessment.Steps;

/// <summary>The write-up of the conversation, with what it covers (or what was drafted from it) beside it.</summary>
public class AsmtNotesStep : ComponentBase
{
    /// <summary>
    /// The shared assessment state: the text lives on Session.Assessment.Extras, every edit is
    /// reported through MarkChanged, and both API calls depend on SaveAsync succeeding first.
    /// </summary>
    [Parameter, EditorRequired] public AssessmentSession Session { get; set; } = default!;
    [Inject] private IRaldalioApiClient Api { get; set; } = default!;

    /// <summary>
    /// The first two disable their buttons and swap the button labels while a call is in flight;
    /// the third only expands or collapses the explanation above the Draft button.
    /// </summary>
    private bool _running, _drafting, _howItDrafts;
    /// <summary>
    /// Shown as alerts, the first in the right column and the second in the footer; each is cleared
    /// at the start of its own action, so a new press hides the old message.
    /// </summary>
    private string? _runFailure, _draftFailure;
    /// <summary>
    /// Null, or "adj" while the Adjust panel is open; the textarea's data-aid attribute also
    /// reflects whether it is open.
    /// </summary>
    private string? _mode;
    /// <summary>
    /// The text as it stood before an Adjust proposal was applied; non-null means an Undo button is
    /// shown. Only one level is kept.
    /// </summary>
    private string? _undo;

    /// <summary>
    /// The hollow circle beside each open topic row; it is aria-hidden, so screen readers announce
    /// only the row's own text.
    /// </summary>
    private const string OpenMark =
        "<span class=\"m\"><svg width=\"13\" height=\"13\" viewBox=\"0 0 16 16\" fill=\"none\" stroke=\"currentColor\" stroke-width=\"1.5\" aria-hidden=\"true\"><circle cx=\"8\" cy=\"8\" r=\"5.4\"></circle></svg></span>";

    /// <summary>
    /// Never null, so word counting, blank checks and the textarea value need no null handling.
    /// </summary>
    private string Text => Session.Assessment.Extras.ConversationNotes ?? string.Empty;
    /// <summary>
    /// Read from the store by session on each access, not held in a field; null means the write-up
    /// has not been read yet, and the right column then lists topics without ticks.
    /// </summary>
    private PlanNotesCoverageDto? Result => AsmtNotesCoverageStore.For(Session);

    /// <summary>
    /// Bound to oninput, so it runs on every keystroke.
    /// </summary>
    private void OnType(ChangeEventArgs e)
    {
        // Once the user types after applying a proposal, restoring the earlier text would throw
        // that typing away, so the undo is dropped.
        _undo = null;
        SetText(e.Value?.ToString());
    }

    /// <summary>
    /// The single route for changing the text, used by typing, applying a proposal and undoing one.
    /// </summary>
    private void SetText(string? text)
    {
        var x = Session.Assessment.Extras;
        x.ConversationNotes = text;

        // The written-at stamp is set the first time the text has any non-blank content and is
        // never reset here, even if the text is later cleared.
        if (x.ConversationNotesWrittenAt is null && !string.IsNullOrWhiteSpace(x.ConversationNotes))
            x.ConversationNotesWrittenAt = DateTime.Now;

        Session.MarkChanged();
    }

    /// <summary>
    /// Pressing the same mode again closes it: null then Toggle("adj") gives "adj", and a second
    /// Toggle("adj") gives null.
    /// </summary>
    private void Toggle(string mode) => _mode = _mode == mode ? null : mode;

    /// <summary>
    /// The current text is captured before it is replaced so UndoProposal can restore it; the
    /// Adjust panel is closed as well.
    /// </summary>
    private void UseProposal(string text)
    {
        _undo = Text;
        _mode = null;
        SetText(text);
    }

    /// <summary>
    /// Restores the captured text, which may be empty or null, and clears it so Undo disappears
    /// after one use.
    /// </summary>
    private void UndoProposal()
    {
        var back = _undo;
        _undo = null;
        SetText(back);
    }

    /// <summary>
    /// Handed to DsGrammar as its Check callback so the grammar component can call the API through
    /// this step's injected client.
    /// </summary>
    private Task<DsGrammarProposal> GrammarCheck(string text, string label)
        => AsmtGrammarCheck.RunAsync(Api, text, label);

    /// <summary>
    /// A null separator array splits on any whitespace, and empty entries are dropped, so "  Met
    /// at home " counts as 3 words.
    /// </summary>
    private int WordCount => string.IsNullOrWhiteSpace(Text) ? 0
        : Text.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries).Length;

    /// <summary>
    /// Only a word count until the text has been stamped as written, then the stamp date, the
    /// author when one is named, and the count.
    /// </summary>
    private string Meta
    {
        get
        {
            var words = $"{WordCount} words";
            // No written-at stamp yet gives just "12 words", for example.
            if (Session.Assessment.Extras.ConversationNotesWrittenAt is not { } written) return words;
            // An author name that is null or empty adds nothing rather than a bare " by ".
            string by = Session.Assessment.AuthorName is { Length: > 0 } who ? " by " + who : string.Empty;
            return $"Written {NzStamp.ToStamp(written, "d MMM yyyy")}{by} · {words}";
        }
    }

    // "A, B and C"
    private static string AndList(IReadOnlyList<string> items) => items.Count switch
    {
        0 => string.Empty,
        1 => items[0],
        _ => string.Join(", ", items.Take(items.Count - 1)) + " and " + items[^1],
    };

    // ---------- what the write-up covers ----------

    private async Task RunAsync()
    {
        // Set before the first await so the Check button is disabled and relabelled for the save
        // as well as the API call.
        _running = true;
        _runFailure = null;

        // The request goes to what is SAVED, so the write-up is saved first. Failing quietly here
        // is how somebody gets told their write-up is fine when it was never sent.
        try
        {
            // The save comes first; on failure the API is not called, the session's own reason is
            // shown if it has one, and finally still clears _running.
            if (!await Session.SaveAsync())
            {
                _runFailure = Session.SaveFailure
                    ?? "The write-up could not be saved, so there is nothing new to read.";
                return;
            }

            // The categories sent come from the current CoverRows, which are built from the
            // domains, the About me sections and any earlier result.
            var result = await Api.CheckPlanNotesAsync(Session.Assessment.Id,
                new PlanNotesCheckRequest { Categories = AsmtCoverRules.Categories(CoverRows) });
            // Stored under the session so Result, CoverRows and every text derived from them pick
            // up the new reading on the next render.
            AsmtNotesCoverageStore.Set(Session, result);
        }
        catch (ApiException ex)
        {
            // A refusal shows the server's own message; any other API failure shows the
            // exception's user-facing text.
            _runFailure = ex.IsRefusal ? ex.Message : ex.UserMessage;
        }
        catch (Exception ex)
        {
            // Any other failure still reaches the user, prefixed so it is clear the reading did
            // not happen.
            _runFailure = "Raldalio could not read the write-up. " + ex.Message;
        }
        finally
        {
            // Runs on every path, including the early return after a failed save.
            _running = false;
        }
    }

    /// <summary>
    /// The drafting flow: guard, save, request, land the result on the Session, then either reject
    /// an empty result or save again.
    /// </summary>
    private async Task DraftAsync()
    {
        // No second press while one is running (the button is disabled, but a press is async),
        // and no re-press once the result is kept.
        if (_drafting || AssessmentWriteUp.Drafted(Session)) return;

        // Set before any await, so a second press that arrives during the save is stopped by the
        // guard above.
        _drafting = true;
        // Clears the message from any earlier attempt so only this attempt's outcome shows.
        _draftFailure = null;
        try
        {
            // The request is sent to what is SAVED, so the write-up and the conversation are saved
            // first. Failing quietly here would send yesterday's write-up and say nothing.
            if (!await Session.SaveAsync())
            {
                _draftFailure = Session.SaveFailure
                    ?? "The write-up could not be saved, so there is nothing new to draft from.";
                return;
            }

            // The request body is built from the Session by AssessmentWriteUp, not from this
            // component's state.
            var result = await Api.DraftPlanFromWriteUpAsync(Session.Assessment.Id,
                AssessmentWriteUp.Request(Session));
            // Land writes the returned places onto the Session under the author's name (empty when
            // none is set) and returns the drafted state that Total and Breakdown read.
            var drafted = AssessmentWriteUp.Land(Session, result, Session.Assessment.AuthorName ?? string.Empty);

            // Nothing landed, and that is a result, not a failure. Keeping an empty record would
            // say "drafted" — say so instead, and do not keep it, so somebody who writes something
            // and presses again is not locked out of the result.
            if (AssessmentWriteUp.Total(drafted) == 0)
            {
                // Clearing the draft record here also means no save follows, because the method
                // returns before the second SaveAsync.
                Session.Assessment.Extras.WriteUpDraft = null;
                _draftFailure = "Raldalio found nothing in the write-up for the plan's empty places. "
                    + "Add to the write-up, or write the sections yourself.";
                return;
            }

            // The second save persists what Land placed on the Session.
            await Session.SaveAsync();
        }
        catch (ConnectivityException ex)
        {
            // A connectivity failure gets its own message built from the exception's Clause and a
            // prompt to retry.
            _draftFailure = $"Raldalio could not start the plan draft: {ex.Clause}. Try again in a moment.";
        }
        catch (ApiException ex)
        {
            // Same message choice as in RunAsync: a refusal shows its own message, anything else
            // the user-facing text.
            _draftFailure = ex.IsRefusal ? ex.Message : ex.UserMessage;
        }
        catch (Exception ex)
        {
            _draftFailure = "Raldalio could not draft the plan. " + ex.Message;
        }
        finally
        {
            // Clears the flag on every path, so the button comes back after a failure, an empty
            // result or a success.
            _drafting = false;
        }
    }

    /// <summary>What this will do, in the strip above the button.</summary>
    private string PreflightWill
    {
        // Describes the domains left unrated plus any hold wording, as one line joined with " · ".
        get
        {
            var a = Session.Assessment;
            // Names are taken in SortOrder, so the list reads in the same order as the domains do
            // elsewhere.
            var unrated = a.Domains.Where(d => !d.IsRated).OrderBy(d => d.SortOrder).Select(d => d.Name).ToList();
            // The single-domain case is tested before the all-unrated case, so one unrated domain
            // out of one is named rather than shown as "No domain is rated yet". Zero domains
            // falls into the first case.
            string left = unrated.Count switch
            {
                0 => "Every domain is rated already",
                1 => unrated[0] + " is not rated yet",
                _ when unrated.Count == a.Domains.Count => "No domain is rated yet",
                _ => AndList(unrated) + " are not rated yet",
            };

            // A null noun from TakenWords leaves the holds clause out entirely.
            string? noun = PlanHoldsRules.TakenWords(Session.Holds);
            string holds = noun is null ? string.Empty : " · " + noun + " can go in any domain";

            return left + holds + " · nothing already written is touched";
        }
    }

    /// <summary>The voice settings, in words, for the page that says what is about to happen.</summary>
    private string VoiceLine
        => PlanWritingVoice.SetupLine(Session.Assessment.Extras, Session.VoiceParts);

    /// <summary>Which kind of place the holds compel on the plan, in prose.</summary>
    private string CompelledWords
        => PlanHoldsRules.ObjectiveWords(Session.Holds) ?? "a goal or a support need";

    /// <summary>What was left out, and that nothing will stand in for it, for the page that says
    /// what is about to happen.</summary>
    private string? PreflightWont
    {
        // Only meaningful after a reading, since before one no row counts as spoken to.
        get
        {
            if (Result is null) return null;

            // For example, two open rows give "The 2 topics still open beside this are not in the
            // write-up…", and one gives "topic" and "is".
            int open = CoverRows.Count(r => !r.SpokenTo);
            return open == 0
                ? "Every topic is covered, so nothing is left out."
                : $"The {open} {(open == 1 ? "topic" : "topics")} still open beside this "
                    + (open == 1 ? "is" : "are") + " not in the write-up, so nothing will come from them — "
                    + "add to it first if one of them matters.";
        }
    }

    /// <summary>
    /// What got written where, by domain — so people can see at a glance what moved, without
    /// opening each domain. Which sentence in particular each one came from is on the place itself.
    /// </summary>
    private IReadOnlyList<(string Name, string Breakdown)> WroteByDomain(PlanWriteUpDraftStateDto st)
    {
        // Each domain's places are found by testing keys in the drafted state's Places, so a place
        // counts only if the draft actually wrote it.
        var a = Session.Assessment;
        var rows = new List<(string, string)>();

        foreach (var d in a.Domains.OrderBy(d => d.SortOrder))
        {
            string rating = AssessmentWriteUp.RatingKey(d.LifeDomainId);
            // The rating contributes at most one place per domain.
            int rated = st.Places.ContainsKey(rating) ? 1 : 0;
            // Wellbeing is counted from two separate keys, so it gives 0, 1 or 2.
            int wellbeing = (st.Places.ContainsKey(AssessmentWriteUp.WellKey(d.LifeDomainId)) ? 1 : 0)
                          + (st.Places.ContainsKey(AssessmentWriteUp.GetKey(d.LifeDomainId)) ? 1 : 0);

            // Goals and support needs are told apart by ObjectiveType, and an objective counts
            // only if its own key was written.
            int goals = a.Objectives.Count(o => o.LifeDomainId == d.LifeDomainId
                && st.Places.ContainsKey(o.Key) && o.ObjectiveType == MyPlanObjectiveType.Goal);
            int supports = a.Objectives.Count(o => o.LifeDomainId == d.LifeDomainId
                && st.Places.ContainsKey(o.Key) && o.ObjectiveType == MyPlanObjectiveType.SupportNeed);
            // Risks are matched on domain and key, with no type split.
            int risks = a.Risks.Count(r => r.LifeDomainId == d.LifeDomainId && st.Places.ContainsKey(r.Key));

            string breakdown = AssessmentWriteUp.Breakdown(rated, wellbeing, goals, supports, risks);
            // A domain whose breakdown comes back empty gets no row, so the list shows only
            // domains where something was written.
            if (breakdown.Length > 0) rows.Add((d.Name, breakdown));
        }

        return rows;
    }

    /// <summary>What went into About me, by section — not a domain, so kept away from the rest.</summary>
    private IReadOnlyList<(string Title, string Text)> WroteAboutMe(PlanWriteUpDraftStateDto st)
    {
        // Rows follow the order of AssessmentAboutMe.All, and each is labelled "About me · " plus
        // the section's rail name.
        var rows = new List<(string, string)>();

        foreach (var section in AssessmentAboutMe.All)
        {
            string key = AssessmentWriteUp.AboutKey(section.Key);
            // A section the draft did not write is skipped.
            if (!st.Places.TryGetValue(key, out var place)) continue;
            // A section that was written but whose text is now blank is skipped too, so the list
            // reflects what the section holds now.
            if (string.IsNullOrWhiteSpace(Session.AboutMeText(section.Key))) continue;

            // When the place records no voice, the default narrative voice is described instead.
            string voice = PlanWritingVoice.Words(place.Voice
                ?? PlanWritingVoice.Default(PlanWritingVoice.Part.Narrative));
            // Any quote marks, curly or straight, are trimmed from the source before it is
            // shortened and rewrapped in curly quotes, so a quote is never shown doubled.
            string from = place.Source is { Length: > 0 } w
                ? " · from “" + AsmtCoverRules.Short(w.Trim('“', '”', '"')) + "”"
                : string.Empty;

            rows.Add(("About me · " + section.RailName, voice + from));
        }

        return rows;
    }

    /// <summary>What the write-up spoke about but Raldalio did not write — said once, together,
    /// so somebody can draft them where they live.</summary>
    private IReadOnlyList<AssessmentWriteUp.UnwrittenPlace> MissedFromWriteUp(PlanWriteUpDraftStateDto st)
        => AssessmentWriteUp.Unwritten(Session, st).Where(u => u.InWriteUp).ToList();

    /// <summary>Places the write-up never touched — grouped together, once, at the end.</summary>
    private IReadOnlyList<AssessmentWriteUp.UnwrittenPlace> NothingToWriteFrom(PlanWriteUpDraftStateDto st)
        => AssessmentWriteUp.Unwritten(Session, st).Where(u => !u.InWriteUp).ToList();

    // ---------- the cover this column keeps ----------

    private IReadOnlyList<AsmtCoverRow> CoverRows
        => AsmtCoverRules.Rows(Session.Assessment.Domains, AssessmentAboutMe.All, Result);

    /// <summary>The rated domains whose rating requires a goal or a support need that the write-up
    /// never mentioned.</summary>
    private IReadOnlyList<string> CompelledAndSilent
    {
        // Lists domains that are rated in a way that calls for a goal or support need while the
        // reading found nothing about them.
        get
        {
            // With no reading, nothing counts as silent, so no warning is shown before the Check
            // button has been pressed.
            if (Result is null) return Array.Empty<string>();

            // The ratings that call for a goal or a support need.
            var compelling = Session.Assessment.ObjectiveRatings;
            // Domain rows not spoken to are mapped back to their domains by LifeDomainId; a row
            // with no matching domain, an unrated domain, or a rating outside that set is dropped.
            return CoverRows
                .Where(r => r.Kind == "domain" && !r.SpokenTo)
                .Select(r => Session.Assessment.Domains.FirstOrDefault(d => d.LifeDomainId == r.LifeDomainId))
                .Where(d => d is not null && d.IsRated && compelling.Contains(d.NewRating))
                .Select(d => d!.Name)
                .ToList();
        }
    }

    // ---------- layout ----------

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // CoverRows builds a new list on every access, so it is taken once here and passed down.
        var rows = CoverRows;
        // True once a reading exists for this session; it picks between the "to cover" and
        // "covered / not in the write-up" wording.
        bool read = Result is not null;
        var covered = rows.Where(r => r.SpokenTo).ToList();
        var open = rows.Where(r => !r.SpokenTo).ToList();
        var silent = CompelledAndSilent;
        // Non-null once a plan has been drafted from the write-up.
        var drafted = AssessmentWriteUp.State(Session);
        // Locked covers two cases: already drafted, where the text is kept as a record, and
        // view-only access.
        bool locked = drafted is not null || Session.IsViewOnly;

        // The outer container holds the two sections side by side, the write-up first and the
        // cover list second.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "nt");
        RenderWriteUp(builder, drafted, locked);
        RenderCover(builder, drafted, read, rows, covered, open, silent);
        builder.CloseElement();
    }

    /// <summary>
    /// The left column: header with meta, guidance, the textarea, grammar checking, Adjust and
    /// Undo, then a footer that depends on state.
    /// </summary>
    private void RenderWriteUp(RenderTreeBuilder builder, PlanWriteUpDraftStateDto? drafted, bool locked)
    {
        builder.OpenElement(10, "section");
        builder.AddAttribute(11, "class", "c");
        builder.AddAttribute(12, "data-fill", "1");
        builder.AddAttribute(13, "aria-labelledby", "asmt-notes-h");

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "ch");
        builder.AddMarkupContent(16, "<h3 id=\"asmt-notes-h\">The write-up of the conversation</h3>");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "cnt");
        builder.AddContent(19, Meta);
        builder.CloseElement();
        builder.AddMarkupContent(20, "<span class=\"asmt-flex\"></span>");
        // The Dictate button is always disabled; it is shown only while the text is editable, with
        // a tooltip explaining why.
        if (!locked)
        {
            builder.OpenElement(21, "button");
            builder.AddAttribute(22, "type", "button");
            builder.AddAttribute(23, "class", "asmt-lk");
            builder.AddAttribute(24, "disabled", true);
            builder.AddAttribute(25, "title", "Dictation is not available in this app yet — type or paste the write-up");
            Glyph(builder, 26, "mic", "13px", 1.7);
            builder.AddContent(27, "Dictate");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(30, "div");
        builder.AddAttribute(31, "class", "cb");
        builder.OpenElement(32, "span");
        builder.AddAttribute(33, "class", "sec");
        // Three guidance texts, chosen by drafted first, then view-only, then the editable case.
        builder.AddContent(34, drafted is not null
            ? "The plan was drafted from this. It is kept as a record of what the write-up said at the time, and it is not edited again — corrections go on the plan."
            : Session.IsViewOnly
                ? "This is the write-up of the conversation as it stands. You are reading this assessment and cannot change it. The plan is drafted from the write-up, or written one section at a time."
                : "Write it once, the way you would brief a new staff member. One press writes the plan from it — then go through the assessment and read it, which is the pass you would make anyway. Leave it empty and write each section yourself instead.");
        builder.CloseElement();
        builder.AddMarkupContent(35, "<label class=\"asmt-sr\" for=\"asmt-notes\">The write-up of the conversation</label>");

        builder.OpenElement(36, "textarea");
        builder.AddAttribute(37, "id", "asmt-notes");
        builder.AddAttribute(38, "class", "nta");
        // Marks the textarea while the Adjust panel is open.
        builder.AddAttribute(39, "data-aid", _mode is null ? "0" : "1");
        // Distinguishes a drafted record from view-only access, since both render readonly.
        builder.AddAttribute(40, "data-ro", drafted is not null ? "1" : "0");
        // Readonly in both locked cases, so no input events can change the text.
        builder.AddAttribute(41, "readonly", locked);
        builder.AddAttribute(42, "value", Text);
        // Each keystroke goes through OnType into SetText and MarkChanged.
        builder.AddAttribute(43, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, OnType));
        builder.AddAttribute(44, "placeholder", Session.IsViewOnly
            ? "Nothing has been written here."
            : $"Who was at the meeting, what {Session.FirstName} said, what you saw, what the whānau added. Nothing here is shown to {Session.FirstName} or kept on the plan — it is the raw write-up the plan is drafted from.");
        builder.CloseElement();

        // Grammar checking is disabled in the same cases that lock the textarea.
        builder.OpenComponent<DsGrammar>(45);
        builder.AddComponentParameter(46, "Value", Text);
        builder.AddComponentParameter(47, "Label", "The write-up");
        builder.AddComponentParameter(48, "Disabled", locked);
        builder.AddComponentParameter(49, "Check", new Func<string, string, Task<DsGrammarProposal>>(GrammarCheck));
        builder.CloseComponent();

        bool hasText = !string.IsNullOrWhiteSpace(Text);
        // The action bar appears only when editable and there is either text to adjust or an undo
        // to offer, so Undo can still show after a proposal left the text empty.
        if (!locked && (hasText || _undo is not null))
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "as-abfb");
            if (hasText)
            {
                builder.OpenElement(52, "button");
                builder.AddAttribute(53, "type", "button");
                builder.AddAttribute(54, "class", "ob");
                // Both attributes mirror whether the Adjust panel is open.
                builder.AddAttribute(55, "data-on", _mode == "adj" ? "1" : "0");
                builder.AddAttribute(56, "aria-expanded", _mode == "adj" ? "true" : "false");
                builder.AddAttribute(57, "title", "Say what should change and read the version it proposes before it goes in.");
                builder.AddAttribute(58, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Toggle("adj")));
                Glyph(builder, 59, "spark", "12px", 1.6);
                builder.AddContent(60, "Adjust");
                builder.CloseElement();
            }
            if (_undo is not null)
            {
                builder.OpenElement(61, "button");
                builder.AddAttribute(62, "type", "button");
                builder.AddAttribute(63, "class", "as-abt");
                builder.AddAttribute(64, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, UndoProposal));
                Glyph(builder, 65, "undo", "12px", 1.7);
                builder.AddContent(66, "Undo");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        // The Adjust panel receives the current text; using a proposal goes through UseProposal,
        // which records the undo, and closing only clears the mode.
        if (!locked && _mode == "adj")
        {
            builder.OpenComponent<AsmtAdjust>(67);
            builder.AddComponentParameter(68, "Text", Text);
            builder.AddComponentParameter(69, "FieldLabel", "The write-up");
            builder.AddComponentParameter(70, "ClientFirstName", Session.FirstName);
            builder.AddComponentParameter(71, "OnUse", EventCallback.Factory.Create<string>(this, UseProposal));
            builder.AddComponentParameter(72, "OnClose", EventCallback.Factory.Create(this, () => { _mode = null; }));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.OpenElement(80, "div");
        builder.AddAttribute(81, "class", "foot");
        // This condition is the same as not locked: editable steps get the preflight strip and the
        // Draft button, locked ones get the audit note.
        if (drafted is null && !Session.IsViewOnly)
        {
            builder.OpenElement(82, "span");
            builder.AddAttribute(83, "class", "wu-npf");
            builder.OpenElement(84, "b");
            builder.AddContent(85, PreflightWill);
            builder.CloseElement();
            // The fuller explanation appears only after "How it drafts" is pressed.
            if (_howItDrafts)
            {
                builder.OpenElement(86, "i");
                builder.AddContent(87, VoiceLine);
                builder.CloseElement();
                builder.AddMarkupContent(88, "<i>What it actually writes depends on what is in the write-up, and it does not know until you press. It writes where nothing is written, and does not overwrite prose or a judgement somebody else made.</i>");
                // The line about left-out topics appears only after a reading.
                if (PreflightWont is { } wont)
                {
                    builder.OpenElement(89, "i");
                    builder.AddContent(90, wont);
                    builder.CloseElement();
                }
                builder.OpenElement(91, "i");
                builder.AddContent(92, $"Kept on the assessment for audit. It is not part of {Session.FirstName}'s plan and they do not see it.");
                builder.CloseElement();
            }
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "type", "button");
            builder.AddAttribute(95, "class", "asmt-lk wu-how");
            builder.AddAttribute(96, "aria-expanded", _howItDrafts ? "true" : "false");
            builder.AddAttribute(97, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { _howItDrafts = !_howItDrafts; }));
            builder.AddContent(98, _howItDrafts ? "Less" : "How it drafts");
            builder.CloseElement();
            if (!string.IsNullOrEmpty(_draftFailure))
            {
                builder.OpenElement(99, "i");
                builder.AddAttribute(100, "class", "asmt-fail");
                builder.AddAttribute(101, "role", "alert");
                builder.AddContent(102, _draftFailure);
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.OpenElement(103, "button");
            builder.AddAttribute(104, "type", "button");
            builder.AddAttribute(105, "class", "as-npri");
            // Disabled while drafting or when the text is blank; DraftAsync's own guard also
            // covers presses that slip through.
            builder.AddAttribute(106, "disabled", _drafting || string.IsNullOrWhiteSpace(Text));
            builder.AddAttribute(107, "title", "It writes into the places that are empty and touches nothing already written.");
            builder.AddAttribute(108, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, DraftAsync));
            Glyph(builder, 109, "spark", "13px", 1.6);
            builder.AddContent(110, _drafting ? "Drafting the plan…" : "Draft the plan");
            builder.CloseElement();
        }
        else
        {
            // View-only access with no draft shows the audit note without the "drafted from it"
            // clause.
            string from = drafted is not null ? " · the plan was drafted from it " + AssessmentWriteUp.When(drafted) : "";
            builder.OpenElement(111, "span");
            builder.AddAttribute(112, "class", "mut");
            builder.AddContent(113, $"Kept on the assessment for audit{from}. It is not part of {Session.FirstName}'s plan and they do not see it.");
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// The right column in one of three states: drafted shows what was written, read shows covered
    /// and open topics, and unread shows the topics to cover.
    /// </summary>
    private void RenderCover(RenderTreeBuilder builder, PlanWriteUpDraftStateDto? drafted, bool read,
        IReadOnlyList<AsmtCoverRow> rows, List<AsmtCoverRow> covered, List<AsmtCoverRow> open,
        IReadOnlyList<string> silent)
    {
        builder.OpenElement(200, "section");
        builder.AddAttribute(201, "class", "c");
        builder.AddAttribute(202, "data-fill", "1");
        builder.AddAttribute(203, "aria-labelledby", "asmt-cover-h");

        builder.OpenElement(204, "div");
        builder.AddAttribute(205, "class", "ch");
        builder.OpenElement(206, "h3");
        builder.AddAttribute(207, "id", "asmt-cover-h");
        // Heading precedence is drafted, then read, then unread.
        builder.AddContent(208, drafted is not null ? "What Raldalio wrote" : read ? "What the conversation covers" : "What to cover");
        builder.CloseElement();
        builder.OpenElement(209, "span");
        builder.AddAttribute(210, "class", "cnt");
        // For example, a reading that covers 5 of 12 rows shows "5 of 12"; before any reading it
        // shows "12 to cover".
        builder.AddContent(211, drafted is not null ? $"{AssessmentWriteUp.Total(drafted)} places"
            : read ? $"{covered.Count} of {rows.Count}" : $"{rows.Count} to cover");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(212, "div");
        builder.AddAttribute(213, "class", "cb");

        // The summary banner appears only after drafting: total places, their breakdown, when it
        // was drafted, and anything still awaiting acceptance.
        if (drafted is not null)
        {
            builder.OpenElement(214, "div");
            builder.AddAttribute(215, "class", "wu-ntr");
            builder.AddAttribute(216, "role", "status");
            builder.OpenElement(217, "b");
            builder.AddContent(218, $"{AssessmentWriteUp.Total(drafted)} places written · {AssessmentWriteUp.Breakdown(drafted)}");
            builder.CloseElement();
            builder.OpenElement(219, "span");
            builder.AddAttribute(220, "class", "mut");
            builder.AddContent(221, $"Drafted {AssessmentWriteUp.When(drafted)} from the write-up beside this");
            builder.CloseElement();
            builder.AddMarkupContent(222, "<span class=\"mut\">Every place says Raldalio wrote it and which sentence of the write-up it came from. Read them where they are, in the assessment.</span>");
            int waiting = AssessmentWriteUp.AwaitingAcceptance(Session);
            if (waiting > 0)
            {
                // One item gives the singular sentence; more give a count with the plural nouns.
                string added = waiting == 1
                    ? "1 goal, support need or risk it added is"
                    : $"{waiting} goals, support needs and risks it added are";
                builder.OpenElement(223, "span");
                builder.AddAttribute(224, "class", "mut");
                builder.AddContent(225, $"{added} still to accept. Open each, check it with {Session.FirstName}, then accept it, change it, or remove it. The assessment cannot be submitted until then.");
                builder.CloseElement();
            }
            builder.CloseElement();
        }

        builder.OpenElement(226, "div");
        builder.AddAttribute(227, "class", "scroll");
        // A reading failure is shown in every state, above the lists.
        if (!string.IsNullOrEmpty(_runFailure))
        {
            builder.OpenElement(228, "span");
            builder.AddAttribute(229, "class", "asmt-fail");
            builder.AddAttribute(230, "role", "alert");
            builder.AddContent(231, _runFailure);
            builder.CloseElement();
        }

        // Drafted listing order: written domains, About me sections, places the write-up mentioned
        // but the draft did not write (warn tone), places with nothing behind them, then topics
        // left open by an existing reading.
        if (drafted is not null)
        {
            foreach (var (name, breakdown) in WroteByDomain(drafted))
                WroteRow(builder, name, breakdown);
            foreach (var (title, text) in WroteAboutMe(drafted))
                WroteRow(builder, title, text);

            var missed = MissedFromWriteUp(drafted);
            if (missed.Count > 0)
            {
                Group(builder, "In the write-up, not written", missed.Count, "warn");
                builder.OpenElement(232, "span");
                builder.AddAttribute(233, "class", "mut");
                builder.AddContent(234, "The write-up speaks to these, but Raldalio did not write them."
                    + (Session.IsViewOnly ? "" : " Draft each one where it lives with Draft with Raldalio, or write it yourself."));
                builder.CloseElement();
                foreach (var place in missed)
                    WroteRow(builder, place.Name, place.Note);
            }

            var untouched = NothingToWriteFrom(drafted);
            if (untouched.Count > 0)
            {
                // The label and explanation change depending on whether a reading exists.
                Group(builder, read ? "Nothing to write from" : "Not written", untouched.Count, null);
                builder.OpenElement(235, "span");
                builder.AddAttribute(236, "class", "mut");
                builder.AddContent(237, read
                    ? "Nothing in the write-up touched these, so they are left empty. Each keeps its conversation starters."
                    : "Raldalio wrote nothing for these, so they are left empty. Each keeps its conversation starters.");
                builder.CloseElement();
                foreach (var place in untouched)
                    WroteRow(builder, place.Name, place.Note);
            }

            // Open rows here carry no example, since the draft has already happened.
            if (read && open.Count > 0)
            {
                Group(builder, "Not in the write-up", open.Count, null);
                builder.AddMarkupContent(238, "<span class=\"mut\">Nothing in the write-up touched these, so nothing was written for them. A section or a domain with nothing behind it keeps its conversation starters rather than a sentence nobody said.</span>");
                foreach (var row in open)
                    OpenRow(builder, row, withExample: false);
            }
        }
        else
        {
            // The silent-domain warning leads the list so a required goal or support need is not
            // missed.
            if (silent.Count > 0)
            {
                builder.OpenElement(239, "span");
                builder.AddAttribute(240, "class", "asmt-fail");
                builder.AddAttribute(241, "role", "status");
                // For example, silent ["Health", "Housing"] reads "Health and Housing are rated
                // where … is required, and nothing in the write-up speaks to them."
                builder.AddContent(242, silent.Count == 1
                    ? silent[0] + " is rated where " + CompelledWords + " is required, and nothing in the write-up speaks to it."
                    : AndList(silent) + " are rated where " + CompelledWords + " is required, and nothing in the write-up speaks to them.");
                // The prompt to go back and ask is left out for view-only readers.
                builder.AddContent(243, Session.IsViewOnly ? "" : " Go back and ask before you write one.");
                builder.CloseElement();
            }

            if (!Session.IsViewOnly)
            {
                builder.OpenElement(244, "span");
                builder.AddAttribute(245, "class", "mut");
                builder.AddContent(246, "Start with the meeting itself — who was there, when and where, who joined by phone, and what was done to help them take part.");
                builder.CloseElement();
            }

            // The covered group appears only when something is covered, but the open group below
            // always renders, even with a count of 0.
            if (covered.Count > 0)
            {
                Group(builder, "Covered by the write-up", covered.Count, null);
                foreach (var row in covered)
                    CoveredRow(builder, row);
            }

            Group(builder, read ? "Not in the write-up" : "To cover", open.Count, null);
            builder.OpenElement(247, "span");
            builder.AddAttribute(248, "class", "mut");
            builder.AddContent(249, read
                ? "Nothing in the write-up speaks to these, so nothing will be drafted for them. Add to the write-up first if one of them matters."
                : Session.IsViewOnly
                    ? "Each one shows what it is looking for."
                    : "Each one shows what it is looking for. Quote them where you can — anything in quotation marks is kept word for word.");
            builder.CloseElement();
            // Open rows here include their example or question, if they have one.
            foreach (var row in open)
                OpenRow(builder, row, withExample: true);
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(250, "div");
        builder.AddAttribute(251, "class", "foot");
        if (drafted is not null)
        {
            builder.OpenElement(252, "span");
            builder.AddAttribute(253, "class", "mut");
            builder.AddContent(254, "Next is About this plan, then About me, then each domain in turn. "
                + (Session.IsViewOnly
                    ? "You are reading this assessment and cannot change it."
                    : "Nothing needs confirming — read it, and change anything that is not right."));
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(255, "span");
            builder.AddAttribute(256, "class", "mut");
            // Before a reading, the note says that no row is ticked yet.
            builder.AddContent(257, read
                ? "Checking again reads the write-up as it now stands."
                : "The list is the domains this plan covers and the seven About me sections. Nothing is ticked until the write-up has been read.");
            builder.CloseElement();
            builder.AddMarkupContent(258, "<span class=\"asmt-flex\"></span>");
            if (!Session.IsViewOnly)
            {
                builder.OpenElement(259, "button");
                builder.AddAttribute(260, "type", "button");
                builder.AddAttribute(261, "class", "asmt-lk");
                // Disabled while reading or when the text is blank.
                builder.AddAttribute(262, "disabled", _running || string.IsNullOrWhiteSpace(Text));
                builder.AddAttribute(263, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RunAsync));
                Glyph(builder, 264, "spark", "13px", 1.6);
                builder.AddContent(265, _running ? "Reading the write-up…" : read ? "Check it again" : "Check what it covers");
                builder.CloseElement();
            }
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Uses seq through seq + 3, so each caller leaves four numbers free: CoveredRow passes 325 and
    /// resumes at 329.
    /// </summary>
    private static void Glyph(RenderTreeBuilder builder, int seq, string kind, string size, double stroke)
    {
        builder.OpenComponent<AsmtGlyph>(seq);
        builder.AddComponentParameter(seq + 1, "Kind", kind);
        builder.AddComponentParameter(seq + 2, "Size", size);
        builder.AddComponentParameter(seq + 3, "Stroke", stroke);
        builder.CloseComponent();
    }

    /// <summary>
    /// A divider labelled "label · count"; data-t is added only when a tone is given, which here is
    /// "warn" for places mentioned but not written.
    /// </summary>
    private static void Group(RenderTreeBuilder builder, string label, int count, string? tone)
    {
        builder.OpenElement(300, "div");
        builder.AddAttribute(301, "class", "ntg");
        if (tone is not null) builder.AddAttribute(302, "data-t", tone);
        builder.OpenElement(303, "span");
        builder.AddContent(304, $"{label} · {count}");
        builder.CloseElement();
        builder.AddMarkupContent(305, "<i></i>");
        builder.CloseElement();
    }

    /// <summary>
    /// A name in bold and its detail in italics, shared by domain rows, About me rows and unwritten
    /// places.
    /// </summary>
    private static void WroteRow(RenderTreeBuilder builder, string name, string text)
    {
        builder.OpenElement(310, "div");
        builder.AddAttribute(311, "class", "wu-fr");
        builder.OpenElement(312, "b");
        builder.AddContent(313, name);
        builder.CloseElement();
        builder.OpenElement(314, "i");
        builder.AddContent(315, text);
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// A tick with a screen-reader "covered", the row's note or a fallback sentence when it has
    /// none, and the shortened quote that showed it was covered.
    /// </summary>
    private static void CoveredRow(RenderTreeBuilder builder, AsmtCoverRow row)
    {
        builder.OpenElement(320, "div");
        builder.AddAttribute(321, "class", "tp");
        builder.AddAttribute(322, "data-on", "1");
        builder.OpenElement(323, "span");
        builder.AddAttribute(324, "class", "m");
        Glyph(builder, 325, "tick", "14px", 2.4);
        builder.AddMarkupContent(329, "<span class=\"asmt-sr\">covered</span>");
        builder.CloseElement();
        builder.OpenElement(330, "b");
        builder.AddContent(331, row.Name);
        builder.CloseElement();
        builder.OpenElement(332, "i");
        builder.AddContent(333, row.Note is { Length: > 0 } note ? note : "The write-up speaks to this.");
        builder.CloseElement();
        builder.OpenElement(334, "em");
        builder.AddMarkupContent(335, "<span class=\"asmt-sr\">From the write-up: </span>");
        builder.AddContent(336, "“" + AsmtCoverRules.Short(row.Quote) + "”");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The hollow mark, the topic and what it asks; the example is added only when requested and
    /// non-empty, with a hidden "Ask: " or "Example: " prefix for screen readers.
    /// </summary>
    private static void OpenRow(RenderTreeBuilder builder, AsmtCoverRow row, bool withExample)
    {
        builder.OpenElement(340, "div");
        builder.AddAttribute(341, "class", "tp");
        builder.AddAttribute(342, "data-on", "0");
        builder.AddMarkupContent(343, OpenMark);
        builder.OpenElement(344, "b");
        builder.AddContent(345, row.Name);
        builder.CloseElement();
        builder.OpenElement(346, "i");
        builder.AddContent(347, row.Ask);
        builder.CloseElement();
        if (withExample && row.Example is { Length: > 0 } example)
        {
            builder.OpenElement(348, "em");
            builder.OpenElement(349, "span");
            builder.AddAttribute(350, "class", "asmt-sr");
            builder.AddContent(351, row.ExampleIsQuestion ? "Ask: " : "Example: ");
            builder.CloseElement();
            builder.AddContent(352, example);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
