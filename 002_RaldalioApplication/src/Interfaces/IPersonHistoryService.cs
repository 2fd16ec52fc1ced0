using Raldalio.Core;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// One web each way from a person, read in whichever direction leads out of
/// what the reader is already holding.
///
/// Auditing changes no workflow and carries no permissions, so nothing
/// here checks a login role and nothing writes. The access written is the
/// record's own connection between the notes, reminders, letters and expenses,
/// and the connections a scribe may never read are anonymised
/// per table rather than hidden wholesale.
/// </summary>
public interface IPersonHistoryService
{
    /// <summary>
    /// The limit defaults to 500, so a caller that leaves it out gets at most that many entries.
    /// Access is passed in, not checked here, because this interface carries no permissions.
    /// </summary>
    Task<PersonHistoryDto> GetAsync(int userId, PersonHistoryAccess access, int limit = 500);
}
