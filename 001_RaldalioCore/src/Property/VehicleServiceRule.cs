namespace Raldalio.Core.Property;

/// <summary>
/// Which measure a recurring maintenance rule counts against. A vehicle
/// has a mileage, a boat a hours counter; whichever the rule is measured
/// against must be one the vehicle or boat actually has — the check lives in
/// RecurrenceRules.Validate.
/// </summary>
public enum VehicleServiceRule : byte
{
    /// <summary>Every N kilometres (or miles).</summary>
    Distance = 0,
    /// <summary>Every N months.</summary>
    Time = 1,
    /// <summary>Whichever comes first — so a vehicle driven little still gets serviced by the calendar, and one driven far gets it sooner.</summary>
    Either = 2,
}
