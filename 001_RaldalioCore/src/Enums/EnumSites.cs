/*
 * Declares the site enums for certification, notes, status, trades, utilities and zones.
 */
namespace Raldalio.Core.Enums
{
    /// <summary>
    /// Certification status starts at 1, so an unset value names no status.
    /// </summary>
    public enum SiteCertificationStatus
    {
        NotCertified = 1,
        Pending = 2,
        Certified = 3,
        Expired = 4
    }

    public enum SiteNoteCategory
    {
        General = 1,
        Handover = 2,
        Incident = 3,
        Medical = 4,
        Behavioural = 5,
        Maintenance = 6,
        Management = 7
    }

    public enum SiteNoteViewLevel
    {
        AllStaff = 1,
        CoordinatorsOnly = 2,
        ManagementOnly = 3
    }

    public enum SiteStatus
    {
        Active = 1,
        Inactive = 2,
        Closed = 3
    }

    /// <summary>
    /// TradeType runs 0 to 7 and then jumps to 99 for Other, leaving 8 to 98 free for new trades.
    /// </summary>
    public enum TradeType
    {
        Plumber = 0,
        Electrician = 1,
        Builder = 2,
        Painter = 3,
        Gardener = 4,
        Cleaner = 5,
        Locksmith = 6,
        HeatPump = 7,
        Other = 99
    }

    public enum UtilityType
    {
        Power = 1,
        Internet = 2,
        Water = 3
    }

    /// <summary>
    /// Zone's underlying type is byte, so each member must fit in 0 to 255. The five compass zones
    /// are numbered 0 to 4, and the named districts 5 to 15.
    /// </summary>
    public enum Zone : byte
    {
        North = 0,
        South = 1,
        East = 2,
        West = 3,
        Central = 4,
        Hamilton = 5,
        Hauraki = 6,
        MatamataPiako = 7,
        Otorohanga = 8,
        Rotorua = 9,
        SouthWaikato = 10,
        Taupo = 11,
        ThamesCoromandel = 12,
        Waikato = 13,
        Waipa = 14,
        Waitomo = 15
    }
}
