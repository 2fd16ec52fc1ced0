using Raldalio.Core.Enums;

namespace Raldalio.Core.Funding;

/// <summary>
/// A visit already on the roster: its start, end and attributes, the kilometres
/// travelled, whether the staff member is the service leader, and the hours it covers.
/// </summary>
public readonly record struct ProjectedVisit(
    DateTime Start,
    DateTime End,
    AppointmentAttributes Attributes,
    decimal Km,
    bool StaffIsServiceLeader,
    decimal CoveredHours = 0m);
