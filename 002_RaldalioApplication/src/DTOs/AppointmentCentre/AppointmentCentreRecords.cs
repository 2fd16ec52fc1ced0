namespace Raldalio.Application.DTOs.AppointmentCentre;

public sealed class ApptCarBookingDto
{
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public bool AllDay { get; set; }
    /// <summary>Who booked it, as the band names them.</summary>
    public string? Who { get; set; }
}

public sealed class ApptCorrectTimesRequest
{
    public DateTime End { get; set; }
    public string Key { get; set; } = string.Empty;
    public string Reason { get; set; } = string.Empty;
    public DateTime Start { get; set; }
    public int Version { get; set; }
}

public sealed class ApptInsteadDto
{
    public bool Claimed { get; set; }
    public DateTime End { get; set; }
    public DateTime Start { get; set; }
    public string Title { get; set; } = string.Empty;
    public bool WentThere { get; set; }
    public string Words { get; set; } = string.Empty;
    public string WorkerName { get; set; } = string.Empty;
    public string Key { get; set; } = string.Empty;
    public string? KindName { get; set; }
}

public sealed class ApptPlannedTimeDto
{
    public DateTime End { get; set; }
    public int Id { get; set; }
    /// <summary>Whether the time sits on a roster shared with the viewer.</summary>
    public bool OnSharedRoster { get; set; }
    public bool Mine { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Notes { get; set; }
    public DateTime Start { get; set; }
    public int? Version { get; set; }
    /// <summary>The worker the held hour belongs to.</summary>
    public int? WorkerId { get; set; }
}

public sealed class ApptRosterShareChoiceDto
{
    public string Key { get; set; } = string.Empty;
    public string Name { get; set; } = string.Empty;
    public string? Note { get; set; }
    public string? Line { get; set; }
}

public sealed class ApptRosterShareDto
{
    public int PersonId { get; set; }
    public int TeamId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string Line { get; set; } = string.Empty;
}

public sealed class ApptVisitPayQueryDto
{
    /// <summary>The pay query's form record.</summary>
    public int FormRecordId { get; set; }
    /// <summary>The form's reference; null while it is a draft.</summary>
    public string? Reference { get; set; }
    /// <summary>Where the query stands, in words.</summary>
    public string State { get; set; } = string.Empty;
}

public sealed class PayrollApproveRequest
{
    public Raldalio.Application.DTOs.Payroll.PayrollApproveChoice Choice { get; set; }
    public List<string> Keys { get; set; } = new();
    /// <summary>The versions the screen last read, by shift key.</summary>
    public Dictionary<string, int>? Versions { get; set; }
}
