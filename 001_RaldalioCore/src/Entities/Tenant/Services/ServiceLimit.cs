using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    /// <summary>
    /// A tunable high-limit for a service item, configured under Administration →
    /// Service Limits. Subtypes without a configured
    /// limit fall back to the service-line ceiling, so ServiceLimit only stores overrides.
    /// One row per (ServiceType, LimitType) pair.
    /// </summary>
    public class ServiceLimit
    {
        /// <summary>
        /// This row only overrides a ceiling; it does not define a new one.
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Together with LimitType this forms the one-row-per-pair key. Service types without a row
        /// fall back to the service-line ceiling.
        /// </summary>
        public int ServiceTypeId { get; set; }
        /// <summary>Which ceiling this row answers. One row per (ServiceType, LimitType).</summary>
        public ServiceLimitType LimitType { get; set; }
        /// <summary>Optional floor surfaced as an amber warning ("under the typical minimum"
        /// softens the old "minimum" wording). A floor is advisory, not refusable.</summary>
        public decimal? MinValue { get; set; }
        /// <summary>Hard ceiling: an agreement holding more than this for its service
        /// line is refused outright, for a direct price or one derived from an exception rate
        /// alike. Null = no high limit configured.</summary>
        public decimal? MaxValue { get; set; }
        /// <summary>Reserved: a raised ceiling for Administrators. Read NULL-safely by
        /// <see cref="CeilingFor"/> and disabled in the UI until the Funding page adds the
        /// "Administrator override" radio group, so seeded defaults stay at "no override".</summary>
        public decimal? AdminValue { get; set; }
        /// <summary>
        /// This note is free text for administrators and is not read by CeilingFor.
        /// </summary>
        public string? Notes { get; set; }
        /// <summary>
        /// This method does not read IsEnabled, so callers must check it separately before applying
        /// the ceiling.
        /// </summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>The ceiling that applies to the caller. Administrators read the
        /// override where one is set, everyone else reads the hard grid; a null answer means no
        /// limit applies at all — the NULL-safe form the plan asks for.</summary>
        public decimal? CeilingFor(bool isAdministrator)
            => isAdministrator ? (AdminValue ?? MaxValue) : MaxValue;

        /// <summary>
        /// This is initialised with null! and relies on being loaded before it is read.
        /// </summary>
        public virtual ServiceType ServiceType { get; set; } = null!;
    }
}
