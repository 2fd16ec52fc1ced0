namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptCarBookingDto
{
}

public sealed class ApptCorrectTimesRequest
{
    public string End { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public string Start { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
}

public sealed class ApptInsteadDto
{
    public bool Claimed { get; set; }
    public string End { get; set; } = string.Empty;
    public string Start { get; set; } = string.Empty;
    public string Title { get; set; } = string.Empty;
    public bool WentThere { get; set; }
    public string Words { get; set; } = string.Empty;
    public string WorkerName { get; set; } = string.Empty;
}

public sealed class ApptPlannedTimeDto
{
    public string End { get; set; } = string.Empty;
    public int Id { get; set; }
    public bool Mine { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public string Start { get; set; } = string.Empty;
    public int? Version { get; set; }
}

public sealed class ApptRosterShareChoiceDto
{
}

public sealed class ApptRosterShareDto
{
    public int PersonId { get; set; }
    public int TeamId { get; set; }
}

public sealed class ApptVisitPayQueryDto
{
}

public sealed class PayrollApproveRequest
{
    public string Choice { get; set; } = string.Empty;
    public List<string> Keys { get; set; } = new();
    public string Versions { get; set; } = string.Empty;
}
