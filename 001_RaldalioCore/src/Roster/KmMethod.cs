namespace Raldalio.Core.Roster;

/// <summary>
/// Where an appointment's distance came from. Figures the Raldalio Skywire database's
/// own work gave (the address work of RosteringDataObject.vb
/// 2747-2760): home to its first stop, home from its last — the two held on the
/// worker's staff file — and the same address as the client's own unless an
/// alternative one was given.
/// </summary>
public enum KmMethod : byte
{
    /// <summary>Rostered: entered, copied down the run from the client's usual path ("Use same"), or found — overridable.</summary>
    Direct = 1,
    /// <summary>Home to the first stop and/or from the last on an out-and-back — distance only, the time rule not applied.</summary>
    HomeAndBack = 2,
    /// <summary>
    /// Two members share this line. AltAddress is 3 and NoMileage is 4, in the same order as
    /// written.
    /// </summary>
    AltAddress = 3, NoMileage = 4,
    Manual = 5,
    Alt = AltAddress,
    Other = Manual,
    Likely = 6,
    HomeBack = HomeAndBack,
    NoMiles = NoMileage,
    RouteCalculated = Direct,
    ManualEntry = Manual,
    Park = HomeAndBack,
}
