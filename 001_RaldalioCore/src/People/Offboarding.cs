using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.People;

/// <summary>
/// Every number the sign-off list reads, none of them read here: the caller must look
/// them all up first and hand them over in one go (nothing may read the database from
/// this assembly). Keeping the list out of the database is the point — no cookie, no
/// Program.cs mapping, and it stays open until a leadership view needs it.
/// </summary>
public sealed record OffboardingFacts
{
    /// <summary>
    /// These values are filled in by the caller. Counts left unset default to 0, and the lists to
    /// empty.
    /// </summary>
    public required int UserId { get; init; }
    public required bool IsClient { get; init; }
    public required DateTime LeftOn { get; init; }

    // What a click recorded, and when with whom.
    public required bool Confirmed { get; init; }

    // Going now, so the click comes before anything is done with it.
    public int SignInsOpen { get; init; }
    public int ShiftsAfter { get; init; }

    // Still to cover, counted as far ahead as the roster has been published.
    public int ShiftsToCover { get; init; }
    public int TeamsLed { get; init; }
    public IReadOnlyList<string> PropertyOut { get; init; } = Array.Empty<string>();
    public string? LeaveOwed { get; init; }
    public int WaitingOnThem { get; init; }
    public int ServicesOpen { get; init; }
    /// <summary>
    /// Null means no room is held.
    /// </summary>
    public string? RoomHeld { get; init; } // a shift can place a person in a room while they are off the roster

    // Who the NASC role is reported to — AuthService.NominatedNascContactUserId
    public int NascLines { get; init; }
    public int NascExitsNotSent { get; init; }

    // The clicks. Bound by the database's own rule (user_manager.offboarding_tick,
    // items.code): no click without the person it is recorded against, no item that is not
    // one this page shows, and each person's clicks kept apart.
    public IReadOnlyDictionary<string, OffboardingTick> Ticks { get; init; }
        = new Dictionary<string, OffboardingTick>();
}

/// <param name="ByUserId">
/// The signed-in Supervisor's user_id, or null when the column has no account behind it.
/// </param>
public sealed record OffboardingTick(int? ByUserId, DateTime At, string? Note);
