using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Plan;

/// <summary>Body for resubmitting a declined journal entry — edited text, an intent, and a note to the SLP.</summary>
public sealed record ResubmitJournalRequest(
    string Content,
    int? EntryType = null,
    string? Note = null);

/// <summary>Result of writing one journal entry — the saved row, whether it reviewed on its own, and any milestone it earned.</summary>
public sealed record JournalWriteResultDto(
    int JournalId,
    int ReviewStatus,
    string Status,
    int? MilestoneId,
    bool HoldsMilestone,
    bool Repeated = false,
    List<int>? PhotoIds = null);

/// <summary>Data the in-plan Track window needs: the caller's goals, each with today's pre-built step.</summary>
public sealed record JournalComposerDto(
    List<JournalComposerGoalDto> Goals,
    bool ApprovedOnSending = false);

/// <summary>One goal in the Track window — its id, text, area, and today's step.</summary>
public sealed record JournalComposerGoalDto(
    int ObjectiveId,
    string Text,
    string Domain,
    string DomainKey,
    JournalStepDto Step,
    List<string> Held);

/// <summary>
/// A pre-built journal task: a Free text box, a checklist of training strategies, or a
/// Tally counter (a 30-second walk pre-counts 30).
/// </summary>
public sealed record JournalStepDto(
    string Kind,
    string Title,
    List<JournalStepItemDto> Items,
    int? Target = null);

/// <summary>One step's already-filled line: 30 "Seconds" for a walk, or one "Waved"/"Clapped"/“Tapped both sides” for a skill.</summary>
public sealed record JournalStepItemDto(
    int Id,
    string Text,
    int? Count = null);
