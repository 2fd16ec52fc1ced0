namespace Raldalio.Application.DTOs.Users;

public sealed class ComingUpSettingsDto
{
    public List<string> AllChipLeadDays { get; set; } = new();
    public List<string> AllYears { get; set; } = new();
    public bool ChipLeadDays { get; set; }
    public int? LookAheadDays { get; set; }
    public bool Show { get; set; }
    public string Years { get; set; } = string.Empty;
}

public sealed class RequiredRecordDto
{
    public DateTime AppliesTo { get; set; }
    public bool IsRequired { get; set; }
    public string Key { get; set; } = string.Empty;
    public List<string> Name { get; set; } = new();
    public List<int> PositionIds { get; set; } = new();
    public string Section { get; set; } = string.Empty;
}

public sealed class RequiredRecordSettingsDto
{
    public bool CountExpiry { get; set; }
    public string PoliceCheckYears { get; set; } = string.Empty;
    public List<string> Requirements { get; set; } = new();
    public int WindowDays { get; set; }
}
