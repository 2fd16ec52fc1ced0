using Raldalio.Core;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// One web each way from a person, read in whichever direction leads out of
/// what the reader is already holding (Doctrine 2024 §101.6).
///
/// Auditing changes no workflow and carries no permissions (§101.2), so nothing
/// here checks a login role and nothing writes. The access written is the
/// record's own connection between the notes, reminders, letters and expenses
/// (§7.3.3), and the connections a scribe may never read are anonymised
/// per table rather than hidden wholesale (§7.3.4, §7.3.5).
/// </summary>
public interface IPersonHistoryService
{
    /// <summary>
    /// The limit defaults to 500, so a caller that leaves it out gets at most that many entries.
    /// Access is passed in, not checked here, because this interface carries no permissions.
    /// </summary>
    Task<PersonHistoryDto> GetAsync(int userId, PersonHistoryAccess access, int limit = 500);
}
