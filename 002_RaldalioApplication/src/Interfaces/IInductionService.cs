using Raldalio.Application.DTOs.Inductions;
using Raldalio.Application.DTOs.Manager;

namespace Raldalio.Application.Interfaces;

/// <summary>
/// Induction moves through caller-supplied person ids — no login ties a move to one person.
/// </summary>
public interface IInductionService
{
    /// <summary>Null reads as "no person behind this login" — the old app refused the move in that case too.</summary>
    Task<InductionPersonDto?> GetPersonAsync(int userId);

    /// <summary>Move One (carer green Start) and Move Group (lead carer "Start for others") — one to many people today.</summary>
    Task<InductionMoveResultDto> StartAsync(StartInductionRequest request);

    /// <summary>
    /// Moves an active induction to a different person. The person id comes from the caller,
    /// because no login ties a move to one person.
    /// </summary>
    Task<InductionMoveResultDto> ChangePersonAsync(int inductionId, ChangeInductionPersonRequest request);

    /// <summary>
    /// Ends an active induction.
    /// </summary>
    Task<InductionMoveResultDto> StopAsync(int inductionId, StopInductionRequest request);

    /// <summary>
    /// The manager's "Induction of Staff" panel: each active induction with its people, where they are, and where they go.
    /// </summary>
    Task<List<ManagerToDoListRowDto>> ToDoListRowsAsync();
}
