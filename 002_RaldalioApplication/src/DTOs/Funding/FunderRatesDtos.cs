namespace Raldalio.Application.DTOs.Funding;

using System.Collections.Generic;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;

/// <summary>Read model for the Funder Rates administration page: funders, their
/// regions, the schedules with their rate versions, the places those
/// funders fund (or route to their own bill), and the service types a funder may
/// schedule.</summary>
public sealed class FunderRatesDto
{
    /// <summary>
    /// Today is supplied by the caller so the Current, Future and Superseded states are judged
    /// against one date.
    /// </summary>
    public DateTime Today { get; set; }

    /// <summary>Schedules or rates may be changed on this database.</summary>
    public bool CanChangeRates { get; set; }

    /// <summary>The fund code and place identifiers may be changed on this database.</summary>
    public bool CanChangeIdentifiers { get; set; }

    public List<RateFunderDto> Funders { get; set; } = new();

    public List<RateScheduleDto> Schedules { get; set; } = new();

    public List<RatePlaceDto> Places { get; set; } = new();

    /// <summary>Service types a funder may schedule.</summary>
    public List<RateChoiceDto> SchedulableTypes { get; set; } = new();
}

public sealed class RateChoiceDto
{
    public int Id { get; set; }

    public string Name { get; set; } = "";
}

public sealed class RateFunderDto
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    public List<RateRegionDto> Regions { get; set; } = new();
}

public sealed class RateRegionDto
{
    public int Id { get; set; }

    public string Name { get; set; } = "";

    /// <summary>
    /// Identifier is nullable, so a region can exist without a place identifier.
    /// </summary>
    public string? Identifier { get; set; }

    /// <summary>
    /// A funder's regions can be ordered by SortOrder. IsDefault marks the one a place uses when it
    /// names no region.
    /// </summary>
    public bool IsDefault { get; set; }

    public bool IsActive { get; set; }

    public int SortOrder { get; set; }
}

public sealed class RateScheduleDto
{
    public int FunderId { get; set; }

    public int ServiceTypeId { get; set; }

    public string Funder { get; set; } = "";

    public string ServiceType { get; set; } = "";

    public List<RateVersionDto> Versions { get; set; } = new();
}

/// <summary>One dated chain entry; cells is empty for the "No rate" markers.</summary>
public sealed class RateVersionDto
{
    /// <summary>
    /// Within one schedule the chain is keyed by this date. Withdrawal requests must match it
    /// exactly.
    /// </summary>
    public DateTime EffectiveFrom { get; set; }

    /// <summary>Current, Superseded, Future, Withdrawn.</summary>
    public string State { get; set; } = "";

    public string? Reason { get; set; }

    /// <summary>
    /// Withdrawn entries stay in the chain with their reason instead of being removed.
    /// </summary>
    public bool Withdrawn { get; set; }

    public string? WithdrawReason { get; set; }

    public string? AddedBy { get; set; }

    public bool FromLegacy { get; set; }

    public List<RateCellDto> Cells { get; set; } = new();
}

/// <summary>One answerable cell: a class or a unit (exactly one set), within a region.</summary>
public sealed class RateCellDto
{
    public int Id { get; set; }

    public int? FunderRegionId { get; set; }

    public string? Region { get; set; }

    /// <summary>
    /// Band and SupportClass are nullable because a cell is answered either by class or by unit,
    /// never both.
    /// </summary>
    public byte? Band { get; set; }

    public FunderSupportClass? SupportClass { get; set; }

    public FunderRateUnit Unit { get; set; }

    /// <summary>
    /// Rate is non-nullable here, while the request allows a UnitCode in its place, so a unit-code
    /// cell still carries a Rate value.
    /// </summary>
    public decimal Rate { get; set; }

    public string? UnitCode { get; set; }
}

public sealed class RatePlaceDto
{
    public int PlaceId { get; set; }

    public string Name { get; set; } = "";

    /// <summary>Their bill covers a house: equal rates for every resident.</summary>
    public bool IsHouse { get; set; }

    public List<RatePlaceFunderDto> Funders { get; set; } = new();
}

public sealed class RatePlaceFunderDto
{
    public int FunderId { get; set; }

    /// <summary>
    /// A null region id means the place routes through the funder's default region.
    /// </summary>
    public int? FunderRegionId { get; set; }

    /// <summary>Null for the funder's default region.</summary>
    public string? Region { get; set; }

    public string? Identifier { get; set; }
}

/// <summary>Annotated insert of (or, with Cells empty, clear for) one schedule's chain entry.</summary>
public sealed class AddRateVersionRequest
{
    public int FunderId { get; set; }

    public int ServiceTypeId { get; set; }

    /// <summary>
    /// EffectiveFrom is nullable so a missing date can be refused as a business answer instead of
    /// failing binding.
    /// </summary>
    public DateTime? EffectiveFrom { get; set; }

    /// <summary>
    /// An empty Cells list records a "No rate" marker instead of adding rates.
    /// </summary>
    public List<RateCellRequest> Cells { get; set; } = new();

    public string? Reason { get; set; }
}

/// <summary>Band or unit is set by the schedule's answerability; the numeric columns take a rate or a UnitCode, exclusively.</summary>
public sealed class RateCellRequest
{
    public int? FunderRegionId { get; set; }

    public byte? Band { get; set; }

    public FunderSupportClass? SupportClass { get; set; }

    public decimal? Rate { get; set; }

    public string? UnitCode { get; set; }
}

/// <summary>Takes a schedule and the exact date the withdrawn entry became effective; no chain entry may be left dated before the money changed hands.</summary>
public sealed class WithdrawRateVersionRequest
{
    public int FunderId { get; set; }

    public int ServiceTypeId { get; set; }

    public DateTime? EffectiveFrom { get; set; }

    public string? Reason { get; set; }
}

/// <summary>Sets a place's routing at one of its funders; regions are, or are not, offered.</summary>
public sealed class SavePlaceFundingRequest
{
    public int FunderId { get; set; }

    /// <summary>
    /// Leave this null when the funder offers no regions, or to use its default.
    /// </summary>
    public int? FunderRegionId { get; set; }

    public string? Identifier { get; set; }
}

public sealed class SaveFunderRegionRequest
{
    public int FunderId { get; set; }

    public string? Name { get; set; }

    public string? Identifier { get; set; }

    public bool IsDefault { get; set; }

    /// <summary>
    /// New regions default to active.
    /// </summary>
    public bool IsActive { get; set; } = true;
}

/// <summary>Vertical 99. Shared by every write on this page. "Refused" is expected
/// business: the money already on the record governs, and the refusal names it.</summary>
public sealed class RateWriteResultDto
{
    public bool Ok { get; set; }

    /// <summary>Set when not Ok: the refusal in words.</summary>
    public string? Problem { get; set; }

    /// <summary>The new cell or chain entry, when created.</summary>
    public int? Id { get; set; }

    /// <summary>
    /// Id is set only when a cell or chain entry was created. Updates leave it null.
    /// </summary>
    public static RateWriteResultDto Done(int? id = null) => new() { Ok = true, Id = id };

    /// <summary>
    /// A refusal always has Ok false and a null Id. Problem carries the wording shown to the user.
    /// </summary>
    public static RateWriteResultDto Refused(string problem) => new() { Problem = problem };
}

/// <summary>Everything one placement needs to charge under a funder's routing.</summary>
public sealed record RateAnswer(
    decimal? Rate,
    string? UnitCode,
    string? Region,
    RegionSource RegionFrom,
    RateMiss Miss);
