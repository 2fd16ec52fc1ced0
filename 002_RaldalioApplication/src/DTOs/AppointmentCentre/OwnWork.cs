/*
 * Holds booking choices and checks for an own-roster client: contractors with rates and payment
 * ids, shift types, service lines with remaining funding, places and an optional home place.
 * OwnBookCheckDto returns the outcome of a booking check: whether the time is free, the hours,
 * cost and week cost, and whether the booking stays within funding. Each of these comes with text.
 */
using Raldalio.Core.Roster;

namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class OwnBookChoicesDto
{
    public int ClientId { get; set; }
    public string ClientFirst { get; set; } = "";
    public List<OwnContractorChoiceDto> Contractors { get; set; } = new();
    public List<OwnTypeChoiceDto> Types { get; set; } = new();
    public List<OwnLineChoiceDto> Lines { get; set; } = new();
    public List<ApptPlaceChoiceDto> Places { get; set; } = new();
    public int? HomePlaceId { get; set; }
}

public sealed class OwnContractorChoiceDto
{
    public int Id { get; set; }
/// <summary>
/// PaymentInformationId is non-nullable here, unlike the nullable field of the same name in the
/// shift detail.
/// </summary>
public int PaymentInformationId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>
    /// Rate may be null. RateWords carries text next to it and defaults to empty.
    /// </summary>
    public decimal? Rate { get; set; }
    public string RateWords { get; set; } = "";
    public bool GstRegistered { get; set; }
}

public sealed class OwnTypeChoiceDto
{
    /// <summary>
    /// The Id is nullable, so a type choice can exist without an id.
    /// </summary>
    public int? Id { get; set; }
    public string Name { get; set; } = "";
}

public sealed class OwnLineChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string? Funder { get; set; }
    public DateTime? EndsOn { get; set; }

    /// <summary>
    /// Left, WeeksLeft and PerWeek are all nullable, so a line may carry none of them.
    /// </summary>
    public decimal? Left { get; set; }
    public int? WeeksLeft { get; set; }

    public decimal? PerWeek { get; set; }

    public int? ServiceDocumentId { get; set; }
}

public sealed class OwnBookCheckDto
{
    public bool Free { get; set; }
    public string FreeWords { get; set; } = "";
    public decimal Hours { get; set; }

    /// <summary>
    /// Cost is nullable, while WeekCost always holds a value.
    /// </summary>
    public decimal? Cost { get; set; }

    public decimal WeekCost { get; set; }

    public decimal? PerWeek { get; set; }

    /// <summary>
    /// WithinFunding defaults to true, and FundingWords starts empty.
    /// </summary>
    public bool WithinFunding { get; set; } = true;
    public string FundingWords { get; set; } = "";
}
