using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Client;

/// <summary>
/// Data transfer object for district reference data.
/// </summary>
public record DistrictReferenceDataDto(
    int Id,
    string Name,
    string Code,
    DistrictType Type,
    int RegionId,
    string? RegionName,
    int DisplayOrder,
    bool IsActive);

/// <summary>
/// Request model for creating a new district.
/// </summary>
public class CreateDistrictRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public DistrictType Type { get; set; }
    public int RegionId { get; set; }
    public int DisplayOrder { get; set; } = 100;
}

/// <summary>
/// Request model for updating an existing district.
/// </summary>
public class UpdateDistrictRequest : CreateDistrictRequest
{
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Data transfer object for funder reference data.
/// </summary>
public record FunderReferenceDataDto(
    int Id,
    string Name,
    string Code,
    string? Description,
    int DisplayOrder,
    bool IsActive);

/// <summary>
/// Request model for creating a new funder.
/// </summary>
public class CreateFunderRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DisplayOrder { get; set; } = 100;
}

/// <summary>
/// Request model for updating an existing funder.
/// </summary>
public class UpdateFunderRequest : CreateFunderRequest
{
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Data transfer object for NASC (needs assessment and service coordination) reference data.
/// </summary>
public record NASCReferenceDataDto(
    int Id,
    string Name,
    string Code,
    string? Description,
    int DisplayOrder,
    bool IsActive);

/// <summary>
/// Request model for creating a new NASC.
/// </summary>
public class CreateNASCRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DisplayOrder { get; set; } = 100;
}

/// <summary>
/// Request model for updating an existing NASC.
/// </summary>
public class UpdateNASCRequest : CreateNASCRequest
{
    public bool IsActive { get; set; } = true;
}

/// <summary>
/// Data transfer object for pay code reference data.
/// </summary>
public record PayrollCodeReferenceDataDto(
    int Id,
    string Name,
    string Code,
    string? Description,
    int DisplayOrder,
    bool IsActive);

/// <summary>
/// Request model for creating a new pay code.
/// </summary>
public class CreatePayrollCodeRequest
{
    public string Name { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string? Description { get; set; }
    public int DisplayOrder { get; set; } = 100;
}

/// <summary>
/// Request model for updating an existing pay code.
/// </summary>
public class UpdatePayrollCodeRequest : CreatePayrollCodeRequest
{
    public bool IsActive { get; set; } = true;
}
