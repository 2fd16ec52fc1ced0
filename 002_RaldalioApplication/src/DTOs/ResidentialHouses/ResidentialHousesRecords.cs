namespace Raldalio.Application.DTOs.ResidentialHouses;

/// <summary>The positions the house briefing is gated for: held to it, shown notes, and
/// reaching every house in their teams.</summary>
public sealed class BriefingGateDto
{
    public List<int> RoleIds { get; set; } = [];
    public List<int> NotesRoleIds { get; set; } = [];
    public List<int> EveryHouseRoleIds { get; set; } = [];
}

public sealed class FundReceiptFileDto
{
    public byte[] Bytes { get; set; } = [];
    public string ContentType { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
}

public sealed class HouseFileDto
{
    public int Id { get; set; }
    public string FileName { get; set; } = string.Empty;
    public DateTime UploadedAt { get; set; }
    public string? UploadedBy { get; set; }
}

public sealed class HouseIncidentDto
{
    public int FormId { get; set; }
    public bool Open { get; set; }
}

public sealed class HouseItemDto
{
    public string? AddedBy { get; set; }
    public DateTime AddedOn { get; set; }
    public string? BookedOn { get; set; }
    public string? BookedStart { get; set; }
    public string Category { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string Condition { get; set; } = string.Empty;
    public string? Description { get; set; }
    public List<ItemEventDto> Events { get; set; } = new();
    public bool FromLegacy { get; set; }
    public int Id { get; set; }
    public string Location { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string Owner { get; set; } = string.Empty;
    public bool OwnerLivesHere { get; set; }
    public bool Removed { get; set; }
    public string ReportedBy { get; set; } = string.Empty;
    public DateTime ReportedOn { get; set; }
    public string Severity { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string TradespersonName { get; set; } = string.Empty;
    /// <summary>The resident a belonging is theirs; null for the house's own assets.</summary>
    public int? ClientId { get; set; }
    public Raldalio.Core.Houses.AssetEventType? LatestEvent { get; set; }
    public DateTime? RemovedAt { get; set; }
    public decimal? Value { get; set; }
}

public sealed class HouseTradeDto
{
    public string Company { get; set; } = string.Empty;
    public string Contact { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string EmergencyPhone { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string Phone { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public int TypeId { get; set; }
    public int Id { get; set; }
}

public sealed class PharmacyRowDto
{
    public string Address { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public int Id { get; set; }
    public bool IsActive { get; set; }
    public bool IsTest { get; set; }
    public string LastName { get; set; } = string.Empty;
    public bool LoginOn { get; set; }
    public string LoginUsername { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Phone { get; set; }
}

public sealed class PharmacySaveRequest
{
    public string Address { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public bool IsTest { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
}

public sealed class SaveCodesRequest
{
    public List<string> Clear { get; set; } = new();
}

public sealed class SaveTradeRequest
{
}
