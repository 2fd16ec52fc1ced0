namespace Raldalio.Application.DTOs.AppointmentCentre;

/// <summary>The drive from where the worker is to the next place, and from there to the one after.</summary>
public sealed class ApptMyRouteDto
{
    public DateTime From { get; set; }
    public DateTime To { get; set; }

    /// <summary>The worker lives somewhere — every leg is estimated until this is set,
    /// and the page says so rather than showing every trip as a maps failure.</summary>
    public bool HasHome { get; set; }

    /// <summary>The worker's own address; only <see cref="HasHome"/> says whether there is one.</summary>
    public string? HomeAddress { get; set; }

    public List<ApptRouteDayDto> Days { get; set; } = [];
}

/// <summary>One day's route.</summary>
public sealed class ApptRouteDayDto
{
    public DateTime Date { get; set; }

    /// <summary>The visits in the order the worker takes them.</summary>
    public List<string> Stops { get; set; } = [];

    /// <summary>This route opens inside a group of visits whose ends are already measured.</summary>
    public bool OpensInsideGroup { get; set; }

    /// <summary>As <see cref="OpensInsideGroup"/>, from the other side — the line out of the last
    /// stop.</summary>
    public bool EndsInsideGroup { get; set; }

    public List<ApptRouteLegDto> Legs { get; set; } = [];
}

/// <summary>One measured trip between consecutive visits.</summary>
public sealed class ApptRouteLegDto
{
    public string Key { get; set; } = "";
    public bool FromHome { get; set; }
    public bool ToHome { get; set; }
    public decimal? Km { get; set; }
    public int? DriveMinutes { get; set; }

    public bool Estimated { get; set; }

    /// <summary>
    /// The commute part is subtracted from Km, so NetKm is what remains as work travel.
    /// </summary>
    public decimal CommuteKm { get; set; }

    public decimal NetKm { get; set; }
    public bool PoolCar { get; set; }
    /// <summary>
    /// Set when one end of the trip has no place recorded, so the leg cannot be measured.
    /// </summary>
    public bool NoPlace { get; set; }

    /// <summary>Naming which kind of absence it is.</summary>
    public string? NoKmKind { get; set; }
    public string? FromName { get; set; }
    public string? ToName { get; set; }

    /// <summary>Measured between leaving one place and arriving at the next.</summary>
    public int? GapMinutes { get; set; }
}
