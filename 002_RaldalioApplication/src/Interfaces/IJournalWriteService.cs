// The outcome records are plain result state, no HTTP statuses, no redirects, no session — the endpoints map them.
using Raldalio.Application.DTOs.Manager;
using Raldalio.Application.DTOs.Plan;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Every write takes the clientId as well as the journalId, so a journal can only be reached
/// through the client it belongs to. Outcomes come back as result state, and NotFound and
/// InvalidState are left for the endpoints to map.
/// </summary>
public interface IJournalWriteService
{
    /// <summary>Everything a composer renders: outcomes (pre-fetched + manual), the names, the Declined note's owner. Owner's-care gate first.</summary>
    Task<JournalComposerDto> GetComposerAsync(int clientId, CancellationToken cancellationToken = default);

    /// <summary>
    /// Every client's composer outcomes in ONE pass — the list's findings chips and each row's Rate panel without
    /// one query set per client. No care-access checks — the caller decides which ids are its.
    /// Ids with no configured service type get no entry.
    /// </summary>
    Task<Dictionary<int, JournalComposerDto>> GetComposersAsync(IReadOnlyCollection<int> clientIds, CancellationToken cancellationToken = default);

    /// <summary>Start a draft. Owner's-care gate first.</summary>
    Task<JournalWriteOutcome> CreateAsync(int clientId, CreateJournalRequest request, CancellationToken cancellationToken = default);

    /// <summary>Amend a draft, or a returned one. Submitted is not editable (InvalidState).</summary>
    Task<JournalWriteOutcome> EditAsync(int clientId, int journalId, EditJournalRequest request, CancellationToken cancellationToken = default);

    /// <summary>Resubmit a returned journal.
    /// Outcome semantics: Updated on success, NotFound/InvalidState for a 404/409.</summary>
    Task<JournalWriteOutcome> ResubmitAsync(int clientId, int journalId, ResubmitJournalRequest request, CancellationToken cancellationToken = default);

    // ---- Read-side rows (view-models moved from the JournalsController; the controller calls THESE) ----

    /// <summary>A returned journal's step-back rows lifted to the to-do list. Newest stamp first. Display-only.</summary>
    Task<List<ManagerToDoListRowDto>> ReturnedToDoListRowsAsync(CancellationToken cancellationToken = default);
}
