/*
 * Two per-role rows keyed by RoleId: a briefing gate whose Gated flag defaults to true, and a
 * house reach-all row that holds only creation audit fields.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public class ResidentialBriefingGate
    {
        public int RoleId { get; set; }

        public bool Gated { get; set; } = true;

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }
    }

    public class ResidentialHouseReachAll
    {
        public int RoleId { get; set; }

        public DateTime CreatedAt { get; set; }

        public int? CreatedBy { get; set; }
    }
}
