using System;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Payroll;

/// <summary>A staff member, with the flags the engine reads.</summary>
public sealed record PayStaff(
    int Id,
    string Code,
    string FirstName,
    string LastName,
    string AlsoKnownAs,
    DateTime? TerminationDate,
    bool IsSalary,
    bool OnPhonePlan);

/// <summary>
/// A shift.
/// </summary>
public sealed record PayShift(
    int Id,
    int StaffId,
    DateTime Start,
    DateTime End,
    int Status,
    long Flags,
    PayCode TypeCode,
    PayCode ServiceTypeCode,
    float ApprovedKm,
    double CoveredHours = 0,
    int TravelMinutes = 0,
    NativePay Native = null);
