/*
 * Defines the shapes for a client's own roster: what the roster allows, a shift card summary, full
 * shift detail, save and cancel requests, and the saved result. Save and cancel both send a
 * Version with the shift id and an AndLater flag. A save can also describe a repeating series
 * through RepeatEvery and an optional RepeatUntil.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptOwnRosterDto
{
    public int ClientId { get; set; }
    public bool Has { get; set; }

    /// <summary>
    /// Uses OwnRosterReach from Raldalio.Core.Roster.
    /// </summary>
    public OwnRosterReach Reach { get; set; }

    public bool Books { get; set; }
    public bool Manages { get; set; }
    public bool DecidesInvoices { get; set; }

    public string ClientFirst { get; set; } = "";
}

public sealed class ApptOwnCardDto
{
    public int ShiftId { get; set; }
    public int ContractorId { get; set; }
    public int? ClientShiftTypeId { get; set; }
    /// <summary>
    /// Falls back to "Support" when no type name is set, like the other own-roster types.
    /// </summary>
    public string TypeName { get; set; } = "Support";
    public decimal Hours { get; set; }

    /// <summary>
    /// Rate and Cost are nullable, so a card can show hours without a price.
    /// </summary>
    public decimal? Rate { get; set; }
    public decimal? Cost { get; set; }

    public string? InvoiceNumber { get; set; }
    /// <summary>
    /// Null when the card carries no invoice state.
    /// </summary>
    public OwnInvoiceState? InvoiceState { get; set; }
    public bool CanChange { get; set; }
    public string? Held { get; set; }
    public int? RepeatId { get; set; }
    public int RepeatEvery { get; set; }
}

public sealed class OwnShiftDetailDto
{
    public int Id { get; set; }
    /// <summary>
    /// Key is worked out from Id with an "o" prefix, so Id 42 gives "o42". It is read-only and
    /// follows any change to Id.
    /// </summary>
    public string Key => $"o{Id}";
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public int ContractorId { get; set; }
    public string ContractorName { get; set; } = "";

    public int? PaymentInformationId { get; set; }

    public int? ClientShiftTypeId { get; set; }
    public string TypeName { get; set; } = "Support";

    public System.DateTime Start { get; set; }
    public System.DateTime End { get; set; }
    public decimal Hours { get; set; }

    public decimal? Rate { get; set; }
    public decimal? Cost { get; set; }

    public int? InvoiceId { get; set; }
    public string? InvoiceNumber { get; set; }
    public OwnInvoiceState? InvoiceState { get; set; }
    public bool CanChange { get; set; }
    public string? Held { get; set; }
    public int? PlaceId { get; set; }
    public string? PlaceName { get; set; }
    public string? PlaceAddress { get; set; }

    /// <summary>
    /// The end place has its own nullable id, name and address, separate from the start place.
    /// </summary>
    public int? EndPlaceId { get; set; }
    public string? EndPlaceName { get; set; }
    public string? EndPlaceAddress { get; set; }

    public int? ServiceLineId { get; set; }
    public string? ServiceType { get; set; }

    public string? Notes { get; set; }
    public int? RepeatId { get; set; }
    public int RepeatEvery { get; set; }
    public int LaterRepeats { get; set; }

    /// <summary>
    /// Matches the Version field that the save and cancel requests send with their ids.
    /// </summary>
    public int Version { get; set; }
    public System.DateTime CreatedAt { get; set; }
    public string? CreatedByName { get; set; }
}

public sealed class OwnShiftSaveRequest
{
    public int ClientId { get; set; }

    /// <summary>
    /// ShiftId is nullable, while ClientId must always be given.
    /// </summary>
    public int? ShiftId { get; set; }
    public int Version { get; set; }
    public int ContractorId { get; set; }

    public int? ClientShiftTypeId { get; set; }

    public int? ServiceLineId { get; set; }
    public System.DateTime Start { get; set; }
    public System.DateTime End { get; set; }
    public int? PlaceId { get; set; }

    public int? EndPlaceId { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// RepeatEvery is a plain int and RepeatUntil is optional, and together they describe the
    /// series.
    /// </summary>
    public int RepeatEvery { get; set; }
    public System.DateTime? RepeatUntil { get; set; }

    /// <summary>
    /// The cancel request carries the same AndLater flag.
    /// </summary>
    public bool AndLater { get; set; }
}

public sealed class OwnShiftCancelRequest
{
    public int ShiftId { get; set; }
    public int Version { get; set; }
    public bool AndLater { get; set; }
}

public sealed class OwnShiftSavedDto
{
    /// <summary>
    /// Skipped is a count returned next to the Keys list, which starts empty.
    /// </summary>
    public int Skipped { get; set; }

    public List<string> Keys { get; set; } = new();
}
