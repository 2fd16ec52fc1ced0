/*
 * User settings shapes. The coming-up panel holds chosen lead days, look-ahead days and years,
 * each beside an All list of the same kind. Required record settings list each requirement with
 * its positions, section and AppliesTo, plus expiry, police check and window values.
 */
namespace Raldalio.Application.DTOs.Users;

public sealed class ComingUpSettingsDto
{
    public List<int> AllChipLeadDays { get; set; } = new();
    public List<int> AllYears { get; set; } = new();
    public int ChipLeadDays { get; set; }
    public int LookAheadDays { get; set; }
    public bool Show { get; set; }
    public List<int> Years { get; set; } = new();
}

public sealed class RequiredRecordDto
{
    public Raldalio.Core.People.RequirementAppliesTo AppliesTo { get; set; }
    public bool IsRequired { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public List<int> PositionIds { get; set; } = new();
    public string Section { get; set; } = string.Empty;
}

public sealed class RequiredRecordSettingsDto
{
    public bool CountExpiry { get; set; }
    public int PoliceCheckYears { get; set; }
    public List<RequiredRecordDto> Requirements { get; set; } = new();
    public int WindowDays { get; set; }
}
