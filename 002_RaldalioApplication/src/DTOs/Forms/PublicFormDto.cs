using System.Text.Json;

using Raldalio.Core.Forms;

// The shapes the PUBLIC (anonymous, unauthenticated) form endpoints exchange with
// the form page in the browser, relocated out of Raldalio.Api/PublicForms/
// (endpoint files MAP requests onto DTOs and call the
// API; shapeless records are not in the codebase). These are API layer-4 -> browser
// sync contracts; the page spells the matching camelCase JSON by hand (JSON-ARCH).

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// What the client gets to examine: the three blocks redundantly (the server redoes
/// the base block on save, but obviously personalises nothing). Unchanged from the
/// pre-Wave shape the form page already speaks.
/// </summary>
public sealed record PublicFormDto
{
    /// <summary>Body as the management page shows it, first name et al. merged down -
    /// the family welcome. Exactly one of Title and SectionsJson is non-empty.</summary>
    public string Title { get; init; } = "";
    /// <summary>Client tenant, for the logo.</summary>
    public string Tenant { get; init; } = "";
    /// <summary>The recipient's first name (may be ""), for the greeting. Only ever
    /// office-typed free text - the address_member source for this form is the office
    /// email operators enter, which names no one (SCOPE-NOTES 2026-05-31).</summary>
    public string FirstName { get; init; } = "";
    /// <summary>The form blocks as sections-stage JSON, or "[]".</summary>
    public string SectionsJson { get; init; } = "[]";
    /// <summary>Saved answers.</summary>
    public Dictionary<string, FormValue> Answers { get; init; } = new();
    /// <summary>Saved file answers: qCode -> document keys.</summary>
    public Dictionary<string, List<string>> Files { get; init; } = new();
    /// <summary>When the draft was last saved.</summary>
    public DateTime? SavedAt { get; init; }
    /// <summary>The block 1 privacy notice, for display.</summary>
    public string? Privacy { get; init; }
}

/// <summary>
/// What the client sends on Save: the batch's answer map, validated exactly like a
/// staff save after the family merge.
/// </summary>
public sealed record PublicSaveRequest(Dictionary<string, FormValue> Answers);

/// <summary>
/// The move's outcome shape - the page also reads a whole Ok=false row before
/// rendering the already-answered screen, so the shape is shared. Files carry the
/// sender's outcome onto the registry screen's view (Document Storage model;
/// SCOPE-NOTES 2026-08-11).
/// </summary>
public sealed record PublicMoveDto
{
    /// <summary>
    /// Success flag of the save or submit. The page reads the whole record even when false, so
    /// State, Message and Problems must stay meaningful on a failed move, not just on a successful
    /// one.
    /// </summary>
    public bool Ok { get; init; }
    /// <summary>
    /// Outcome state the page switches on. It may be null, so the page cannot rely on it being set
    /// when Ok is true.
    /// </summary>
    public string? State { get; init; }
    /// <summary>
    /// Optional human-readable text for the outcome. Null means the page has nothing extra to show.
    /// </summary>
    public string? Message { get; init; }
    /// <summary>
    /// Validation problems from the save. Initialised to an empty list so a response with no
    /// problems serialises as [] rather than null, and the page can iterate it without a null
    /// check.
    /// </summary>
    public List<FormProblem> Problems { get; init; } = new();
    /// <summary>
    /// Time of the save when one happened. Null when nothing was written, for example on a rejected
    /// move.
    /// </summary>
    public DateTime? SavedAt { get; init; }
    /// <summary>
    /// Saved file answers keyed by question code, each with a list of document keys, the same shape
    /// as PublicFormDto.Files. Defaults to an empty map so the page never receives null here.
    /// </summary>
    public Dictionary<string, List<string>> Files { get; init; } = new();
}

/// <summary>
/// Body-only survey descriptor for the survey page. Personalisation-independent -
/// the greeting and the witty lines are programming, not batch data (NEW-DESIGN
/// Section 2.6). State drives what the page shows: "ready" (fill it in),
/// "missing" (no such link), "closed" (no longer accepting), "locked"
/// (write-once - already filled in), "gone" (any unservable link - the one
/// character-of-nothing). PrivacyHead/PrivacyLine are Bytbestilling 2026-05-30;
/// FRIDAY 2026-07-10 strips the client-voice labels: they read as a statement by
/// the addressee about their own choice, and a survey is FOR the client - the
/// employer asking. The informational line stays; the label goes. Mark is the
/// management-page style tag for an urgent round - drawn on the felt mark, off
/// border (Bytbestilling 2026-08-20); empty when not urgent.
/// </summary>
public sealed record PublicSurveyDto
{
    /// <summary>"ready" | "missing" | "closed" | "locked" | "gone".</summary>
    public string State { get; init; } = "gone";
    /// <summary>Client tenant, for the logo.</summary>
    public string Tenant { get; init; } = "";
    /// <summary>The name behind the "from kontoret (…)" line.</summary>
    public string? From { get; init; }
    /// <summary>The survey's audience-visible title (already decided - no programming).</summary>
    public string? Title { get; init; }
    /// <summary>The vertical-canvas size note (Bytbestilling 2026-07-09: the width
    /// rule is retired - anchors scale with the canvas - so every survey is
    /// vertical, and the page always pipe-splits this line specifically).</summary>
    public string? Size { get; init; }
    /// <summary>The wellbeing card's label (Bytbestilling 2026-05-30). Displayed,
    /// Wordings = wordings.privacy_head (overridable).</summary>
    public string? PrivacyHead { get; init; }
    /// <summary>The wellbeing "what we do with data" body (the informational line;
    /// the client-voice label was stripped FRIDAY 2026-07-10).
    /// Wordings = wordings.privacy_line (overridable).</summary>
    public string? PrivacyLine { get; init; }
    /// <summary>Display-only last-accepted date, or "".</summary>
    public string? OpenUntil { get; init; }
    /// <summary>The urgency mark drawn on the felt mark ("" when not urgent).</summary>
    public string? Mark { get; init; }
    /// <summary>The resolution's text (voice-guide; thymeleaf under tenant voice),
    /// resolved from the batch at display; "" when it has none - the page then
    /// shows what the acknowledgement / vacation said unchanged, and "" past the
    /// day's end (SCOPE-NOTES 2026-07-08).</summary>
    public string? Message { get; init; }
    /// <summary>The questions, in order, with menu wording already resolved.</summary>
    public List<SurveyQuestionDto> Questions { get; init; } = new();
}

/// <summary>
/// The client's ratings: question code -> the level chosen (the page keeps 0-based
/// column indexes; QualitySurvey stores the wire contract's 1-4).
/// </summary>
public sealed record PublicSurveyAnswerRequest
{
    /// <summary>
    /// Question code mapped to the chosen level, carried as a string rather than a number. The page
    /// sends 0-based column indexes while storage uses 1-4, so a page value of 0 becomes a stored 1
    /// and 3 becomes 4. An empty map is the default when the body omits answers.
    /// </summary>
    public Dictionary<string, string> Answers { get; init; } = new();
}

/// <summary>
/// What the page shows after the client has answered. Visible with only more
/// information when the batch has closed - DB-RULES 12 ("leave them feeling that
/// they have been heard and that their response made a difference", NEW-DESIGN
/// Section 2.6) and research Ch 8 (conversion rate must be measurable). Gone
/// additionally when the link itself is unservable. The closed note's text is set
/// once and never changes - only what it says. Message is the same resolution the
/// descriptor carries ("" never minds: answered-already shows nothing there).
/// </summary>
public sealed record PublicSurveyAnsweredDto
{
    /// <summary>
    /// False when the answer was not accepted. State then says why, so the page reads State
    /// together with Ok and not Ok alone.
    /// </summary>
    public bool Ok { get; init; }
    /// <summary>
    /// Defaults to "gone", the catch-all state for an unservable link. A record built without
    /// setting State therefore renders as the unservable case, never as "ready".
    /// </summary>
    public string State { get; init; } = "gone";
    /// <summary>The resolution's text; "" when it has none or the day is past.</summary>
    public string? Message { get; init; }
}
