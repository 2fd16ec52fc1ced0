/*
 * Maps each authority level to a contiguous band of integer ranks, a default rank inside that
 * band, and display text, and maps a rank back to its level. GetMinRank and FromRank share the
 * same thresholds, so FromRank(level.GetMinRank()) returns that level for every named level. Each
 * band top from GetMaxRank sits one below the next level's minimum, so the bands leave no gaps.
 * Unrecognised enum values fall back to the Client figures.
 */
namespace Raldalio.Core.Enums
{
    public static class AuthorityLevelExtensions
    {
        /// <summary>
        /// Lowest rank in each band. Client starts at 1, not 0, yet FromRank still treats zero and
        /// negative ranks as Client.
        /// </summary>
        public static int GetMinRank(this AuthorityLevel level) => level switch
        {
            AuthorityLevel.SystemAdmin => 10_000,
            AuthorityLevel.SeniorManagement => 8_000,
            AuthorityLevel.Management => 5_000,
            AuthorityLevel.Supervisor => 3_000,
            AuthorityLevel.Staff => 1_000,
            AuthorityLevel.Contractor => 500,
            AuthorityLevel.Client => 1,
            _ => 1
        };

        /// <summary>
        /// SystemAdmin's top equals its minimum, so that band is the single rank 10,000, although
        /// FromRank maps anything above it to SystemAdmin too.
        /// </summary>
        public static int GetMaxRank(this AuthorityLevel level) => level switch
        {
            // Slightly staggered band tops (vs a flat 10,000 each) give each level a distinct, testable
            // capacity ceiling: a holder of a band's top rank can act at that level but not one above it.
            AuthorityLevel.SystemAdmin => 10_000,
            AuthorityLevel.SeniorManagement => 9_999,
            AuthorityLevel.Management => 7_999,
            AuthorityLevel.Supervisor => 4_999,
            AuthorityLevel.Staff => 2_999,
            AuthorityLevel.Contractor => 999,
            AuthorityLevel.Client => 499,
            _ => 499
        };

        /// <summary>
        /// Default rank for each authority level — e.g. a Staff (band 1,000-2,999) default is 2,000.
        /// </summary>
        public static int GetDefaultRank(this AuthorityLevel level) => level switch
        {
            AuthorityLevel.SystemAdmin => 10_000,
            AuthorityLevel.SeniorManagement => 8_500,
            AuthorityLevel.Management => 6_000,
            AuthorityLevel.Supervisor => 3_500,
            AuthorityLevel.Staff => 2_000,
            AuthorityLevel.Contractor => 750,
            AuthorityLevel.Client => 250,
            _ => 250
        };

        /// <summary>
        /// Unknown values fall back to the enum member's own name rather than to empty text.
        /// </summary>
        public static string GetDisplayName(this AuthorityLevel level) => level switch
        {
            AuthorityLevel.SystemAdmin => "System Administrator",
            AuthorityLevel.SeniorManagement => "Senior Management",
            AuthorityLevel.Management => "Management",
            AuthorityLevel.Supervisor => "Supervisor",
            AuthorityLevel.Staff => "Staff",
            AuthorityLevel.Contractor => "Contractor",
            AuthorityLevel.Client => "Client",
            _ => level.ToString()
        };

        /// <summary>
        /// Unknown values give an empty string, unlike GetDisplayName.
        /// </summary>
        public static string GetDescription(this AuthorityLevel level) => level switch
        {
            AuthorityLevel.SystemAdmin => "Full system access and control",
            AuthorityLevel.SeniorManagement => "Executive and senior leadership",
            AuthorityLevel.Management => "Department and team managers",
            AuthorityLevel.Supervisor => "Team leaders and supervisors",
            AuthorityLevel.Staff => "Regular staff members",
            AuthorityLevel.Contractor => "External contractors and consultants",
            AuthorityLevel.Client => "Service clients and contacts",
            _ => string.Empty
        };

        /// <summary>
        /// Thresholds are checked from highest down, and the first matching arm wins. For example,
        /// 4,999 fails &gt;= 5000 and passes &gt;= 3000, giving Supervisor, while 0 or any negative
        /// rank reaches the default arm and gives Client.
        /// </summary>
        public static AuthorityLevel FromRank(int rank) => rank switch
        {
            >= 10000 => AuthorityLevel.SystemAdmin,
            >= 8000 => AuthorityLevel.SeniorManagement,
            >= 5000 => AuthorityLevel.Management,
            >= 3000 => AuthorityLevel.Supervisor,
            >= 1000 => AuthorityLevel.Staff,
            >= 500 => AuthorityLevel.Contractor,
            _ => AuthorityLevel.Client
        };
    }
}
