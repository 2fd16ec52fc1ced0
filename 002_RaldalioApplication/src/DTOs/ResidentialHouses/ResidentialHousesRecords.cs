namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class BriefingGateDto
{
}

public sealed class FundReceiptFileDto
{
    public string Bytes { get; set; } = string.Empty;
    public string ContentType { get; set; } = string.Empty;
    public string FileName { get; set; } = string.Empty;
}

public sealed class HouseFileDto
{
}

public sealed class HouseIncidentDto
{
    public int FormId { get; set; }
    public bool Open { get; set; }
}

public sealed class HouseItemDto
{
    public string Account { get; set; } = string.Empty;
    public string AddedBy { get; set; } = string.Empty;
    public DateTime AddedOn { get; set; }
    public DateTime? BookedDate { get; set; }
    public DateTime? BookedOn { get; set; }
    public string BookedStart { get; set; } = string.Empty;
    public string Category { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string Company { get; set; } = string.Empty;
    public string Condition { get; set; } = string.Empty;
    public string Contractor { get; set; } = string.Empty;
    public string Description { get; set; } = string.Empty;
    public decimal EstimatedCost { get; set; }
    public List<string> Events { get; set; } = new();
    public string For { get; set; } = string.Empty;
    public string Frequency { get; set; } = string.Empty;
    public bool FromLegacy { get; set; }
    public string Houses { get; set; } = string.Empty;
    public int Id { get; set; }
    public int ItemId { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Kind { get; set; } = string.Empty;
    public string LastDone { get; set; } = string.Empty;
    public string LastDoneBy { get; set; } = string.Empty;
    public string Location { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string NextDue { get; set; } = string.Empty;
    public string Owner { get; set; } = string.Empty;
    public bool OwnerLivesHere { get; set; }
    public string Phone { get; set; } = string.Empty;
    public decimal QuoteAmount { get; set; }
    public bool Removed { get; set; }
    public decimal RepairCost { get; set; }
    public string ReportedBy { get; set; } = string.Empty;
    public DateTime ReportedOn { get; set; }
    public string Severity { get; set; } = string.Empty;
    public string State { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string TaskName { get; set; } = string.Empty;
    public string TradespersonName { get; set; } = string.Empty;
}

public sealed class HouseTradeDto
{
    public DateTime? BookedDate { get; set; }
    public string Category { get; set; } = string.Empty;
    public int CategoryId { get; set; }
    public string Company { get; set; } = string.Empty;
    public List<string> Completions { get; set; } = new();
    public string Contact { get; set; } = string.Empty;
    public string Contractor { get; set; } = string.Empty;
    public string ContractorPhone { get; set; } = string.Empty;
    public string Email { get; set; } = string.Empty;
    public string EmergencyPhone { get; set; } = string.Empty;
    public decimal EstimatedCost { get; set; }
    public string Frequency { get; set; } = string.Empty;
    public string Houses { get; set; } = string.Empty;
    public int Id { get; set; }
    public decimal LastCost { get; set; }
    public string LastDone { get; set; } = string.Empty;
    public string NextDue { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;
    public bool Phone { get; set; }
    public string State { get; set; } = string.Empty;
    public string Status { get; set; } = string.Empty;
    public string TaskName { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public int TypeId { get; set; }
}

public sealed class PharmacyRowDto
{
    public string Address { get; set; } = string.Empty;
    public string ApcExpires { get; set; } = string.Empty;
    public string? Email { get; set; }
    public string FirstName { get; set; } = string.Empty;
    public int Id { get; set; }
    public bool IsActive { get; set; }
    public bool IsTest { get; set; }
    public DateTime? LastCodeAt { get; set; }
    public string LastName { get; set; } = string.Empty;
    public DateTime? LockedUntil { get; set; }
    public bool LoginOn { get; set; }
    public string LoginUsername { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string PharmacyName { get; set; } = string.Empty;
    public string Phone { get; set; } = string.Empty;
    public int RegistrationNumber { get; set; }
    public string Role { get; set; } = string.Empty;
    public string Username { get; set; } = string.Empty;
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
    public string Clear { get; set; } = string.Empty;
}

public sealed class SaveTradeRequest
{
}
