using System;

namespace Raldalio.Core.Entities.Tenant.Meetings;

/// <summary>
/// A meeting question bank — a meeting name and its
/// questions, kept separately so one bank is reused instead of rewritten for
/// every rerun. The name uniqueness rule lives on a database index, not here.
/// </summary>
public class MeetingQuestionBank
{
    /// <summary>Longest <see cref="Name"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int NameMax = 120;
    /// <summary>Longest <see cref="Description"/> accepted; mirrors the column's <c>HasMaxLength</c>.</summary>
    public const int DescriptionMax = 400;

    /// <summary>
    /// The bank's own key; MeetingQuestion.BankId points here.
    /// </summary>
    public int Id { get; set; }
    /// <summary>The status switch is this flag — Inactive hides the bank from the searchable picker below, nothing else here learns about it.</summary>
    public bool IsActive { get; set; } = true;
    /// <summary>Longest <see cref="NameMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string Name { get; set; } = string.Empty;
    /// <summary>Longest <see cref="DescriptionMax"/> characters; the column's <c>HasMaxLength</c> mirrored in the configuration.</summary>
    public string? Description { get; set; }
    /// <summary>Null falls back to <see cref="CreatedBy"/> when the bank is used — the engine's own "keeper of bank" field every participant-role check compares against. A write may ask "made" (the authenticated caller) or "not set" (the fallback) for it; neither path is an authored value.</summary>
    public int? KeeperUserId { get; set; }
    /// <summary>Refreshed by every use of this bank, never otherwise written by it.</summary>
    public DateTime? LastUsedAt { get; set; }
    /// <summary>
    /// When the bank was made.
    /// </summary>
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Also the keeper when KeeperUserId is null.
    /// </summary>
    public int? CreatedBy { get; set; }
    /// <summary>
    /// Null until the first change.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
    /// <summary>
    /// Set together with ModifiedAt.
    /// </summary>
    public int? ModifiedBy { get; set; }
    /// <summary>
    /// Soft delete, kept apart from IsActive, which only hides the bank from the picker.
    /// </summary>
    public bool IsDeleted { get; set; }
}
