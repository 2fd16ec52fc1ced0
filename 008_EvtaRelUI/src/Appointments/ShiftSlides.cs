/*
 * Immutable records that carry booking input: BookSeed gathers optional times, staff and client
 * ids and flags, and can nest a HouseBookSeed or a BookPart, while ShiftSlide is a RosterSlide
 * identified by a string key.
 */
using Raldalio.Application.DTOs.AppointmentCentre;

namespace EvtaRel.UI.Appointments;

public sealed record BookSeed
{
	/// <summary>
	/// Non-nullable but defaulted with null!, so each creator has to set Key in its initializer.
	/// </summary>
	public string Key { get; init; } = null!;
	public bool Copy { get; init; }
	public BookFocus Focus { get; init; }
	public DateTime? Start { get; init; }
	public DateTime? End { get; init; }
	public bool StartAfterTravel { get; init; }
	public string? InsteadOfKey { get; init; }
	/// <summary>
	/// Both id lists default to empty collections instead of null, so readers can enumerate them
	/// without a null check.
	/// </summary>
	public IReadOnlyList<int> StaffIds { get; init; } = [];
	public IReadOnlyList<int> ClientIds { get; init; } = [];
	public string? FromResidentKey { get; init; }
	public bool Supervision { get; init; }
	public int? AsClientId { get; init; }
	public bool Moved { get; init; }
	public HouseBookSeed? House { get; init; }
	public BookPart? AddPart { get; init; }
	public ApptBookRequest? Like { get; init; }
}

public sealed record HouseBookSeed(int PlaceId, string PlaceName, string PlaceAddress, IReadOnlyList<int> KindIds, IReadOnlySet<int> StaffIds, IReadOnlySet<int> ResidentIds, IReadOnlyList<ApptPlaceChoiceDto>? Places = null);

public sealed record BookPart(int ClientId, DateTime Start, DateTime End, int? TypeId = null);

public sealed record ShiftSlide(string Key) : RosterSlide;
