using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client.Appointments;
using Raldalio.Core.Roster;
namespace EvtaRel.UI.Appointments.Detail;

/// <summary>What the open ledger shows - the paid method's legs, or what the pool car said.</summary>
public static class DetailKmTable
{
    /// <summary>Null when the open method has no legs to show.</summary>
    public static IReadOnlyList<DetailKmRow>? Rows(ApptShiftDetailDto d, KmMethod picked)
    {
        // Another method's legs are shown only when the pool car is off and the method picked is
        // not the one already applied. Otherwise the recorded mileage is shown.
        if (d.KmOptions is { PoolCar: false } at && picked != at.Method)
        {
            var o = at.Options.FirstOrDefault(o => o.Method == picked);
            // An option with no paid km or no legs yields null, not an empty table.
            return o is { Km: { } km, Legs: { Count: > 0 } } legs
                ? DetailMileage.Rows(new ApptMileageDto { Legs = legs.Legs, KmPaid = km, Method = picked }, d.Card, false)
                : null;
        }

        return d.Mileage is { Legs: { Count: > 0 } } m
            ? DetailMileage.Rows(m, d.Card, d.AsClient)
            : null;
    }
}
