/*
 * Per-client staffing counts stored as bytes (0 to 255) for day awake, night awake and night
 * asleep. NightFrom and NightTo give the night window as time-of-day values.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public class ResidentialOwnStaff : HouseRecord
    {
        public int ClientId { get; set; }

        public byte DayAwake { get; set; }

        public byte NightAwake { get; set; }

        public byte NightAsleep { get; set; }

        public TimeSpan NightFrom { get; set; }

        public TimeSpan NightTo { get; set; }

        public string Note { get; set; }
    }
}
