using Raldalio.Core.Enums;
using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// One control question; the seven-row
/// table lives in <c>Raldalio.Core.Seeding</c>.
/// A built-in question's answer is one of
/// its <c>OptionsJson</c> indices, a personal question's box holds the
/// three right options <c>C</c> until its own right index is saved (never
/// the four-choice grid).
/// </summary>
public class MeetingQuestion
{
    /// <summary>Longest <see cref="Text"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int TextMax = 400;
    /// <summary>Longest single option accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int OptionMax = 160;
    /// <summary>Most options a question may hold.</summary>
    public const int OptionsMax = 6;
    /// <summary>Longest <see cref="Source"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int SourceMax = 160;
    /// <summary>Longest <see cref="Explanation"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int ExplanationMax = 600;
    /// <summary>Longest <see cref="Topic"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int TopicMax = 80;

    /// <summary>
    /// The question's own key.
    /// </summary>
    public int Id { get; set; }
    /// <summary>Only a question whose item is gone, and the searchable pick bank below, sets this null.</summary>
    public int? MeetingItemId { get; set; }
    /// <summary>Set only on the searchable pick-bank — the moderator curates which bank questions a given grouping may use, and a meeting item may take one of these instead of having been authored from scratch — no catalogue-side refactor rewrites this from one add path to another.</summary>
    public int? BankId { get; set; }
    /// <summary>
    /// Order among the questions of one item or bank.
    /// </summary>
    public int Ordinal { get; set; }
    /// <summary>Carries no authored wording of its own and is not shown to guests.</summary>
    public MeetingQuestionKind Kind { get; set; }
    /// <summary>Longest <see cref="TextMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Text { get; set; } = string.Empty;
    /// <summary>Authoring rule: exactly one of these and <see cref="RightNumber"/> is non-null per personal question, checked at the same endpoint that wrote them, so the column itself stays plainly nullable — one more row than the IsVisible-wins free-text pick's four, because a three-answer one has a home here too.</summary>
    public int? RightIndex { get; set; }
    /// <summary>Authoring rule: exactly one of <see cref="RightIndex"/> and this is non-null per personal question, checked at the same endpoint that wrote them, so the column itself stays plainly nullable — one more row than the IsVisible-wins free-text pick's four, because a free-text one has a home here too.</summary>
    public decimal? RightNumber { get; set; }
    /// <summary>Nullable, visible on the host screen only and never projected; the three-answer choice's own "create another after saving" action clears it.</summary>
    public string? Source { get; set; }
    /// <summary>Search metadata only, never a new category of its own: hidden while a picker has free-text present, filtered by the bank's own filter otherwise.</summary>
    public string? Topic { get; set; }
    /// <summary>Host-only, sanitised before every host-returned display.</summary>
    public string? Explanation { get; set; }
    // Accounting: Raldalio's distinct-key arm,
    // no Diagnosis object. Incremented once per item that reaches a final
    // phone answer (items only — Time uses, aids, changed enabled sets and
    // control-screen work never count). `LastRightPercent` is null when the
    // question was never asked.
    public int TimesAsked { get; set; }
    /// <summary>Null when the question was never asked; otherwise the 0–100 derivation off the raw counts, never a stored average of averages.</summary>
    public int? LastRightPercent { get; set; }
    /// <summary>
    /// Null until the question is first asked; moves with TimesAsked.
    /// </summary>
    public DateTime? LastAskedAt { get; set; }
    /// <summary>A JSON array of strings, stored as JSON rather than normalised child rows, by decision of 2026-08-13.</summary>
    public string OptionsJson { get; set; } = "[]";
    /// <summary>
    /// Default 20 seconds to answer.
    /// </summary>
    public int Seconds { get; set; } = 20;
    /// <summary>
    /// Default 1000 points for a right answer.
    /// </summary>
    public int Points { get; set; } = 1000;
    /// <summary>
    /// Null where no creator is recorded.
    /// </summary>
    public int? CreatedBy { get; set; }
    /// <summary>
    /// When the question was made.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Set together with ModifiedAt.
    /// </summary>
    public int? ModifiedBy { get; set; }
    /// <summary>
    /// Null until the first change.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
    /// <summary>
    /// Soft delete: the row stays, and reads must filter on this flag.
    /// </summary>
    public bool IsDeleted { get; set; }
}
