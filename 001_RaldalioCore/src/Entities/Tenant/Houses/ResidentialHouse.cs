/*
 * Both entities derive from HouseRecord, so they also carry its Id, audit, soft-delete and
 * provenance fields. A house holds capacity, room counts, certification, status, rental and
 * property-manager details. A site holds a meeting place, optional weekly budget hours and
 * manager, and a minimum on-site count.
 */
using Raldalio.Core.Houses;
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public class ResidentialHouse : HouseRecord
    {
        public string Name { get; set; } = "";

        public string ShortCode { get; set; }

        public int TeamId { get; set; }

        public int MeetingPlaceId { get; set; }

        /// <summary>
        /// Nullable, so a house may exist with no site.
        /// </summary>
        public int? SiteId { get; set; }

        public int Capacity { get; set; }

        public int TotalRooms { get; set; }

        public int ClientRooms { get; set; }

        public string Phone { get; set; }

        public string Notes { get; set; }

        /// <summary>
        /// New houses start as NotCertified, and Status below starts as Active, so both have a
        /// value before any assignment.
        /// </summary>
        public HouseCertificationStatus CertificationStatus { get; set; } = HouseCertificationStatus.NotCertified;

        public DateTime? CertificationExpiryDate { get; set; }

        public DateTime? ActiveSince { get; set; }

        public HouseStatus Status { get; set; } = HouseStatus.Active;

        public string RentalOwner { get; set; }

        public string RentalNumber { get; set; }

        public decimal? RentalAmount { get; set; }

        public decimal? BondPaid { get; set; }

        public DateTime? FirstRentalPaymentDate { get; set; }

        public bool IsRentalInAdvance { get; set; }

        public RentFrequency? RentalFrequency { get; set; }

        public RentPaymentMethod? RentalPaymentMethod { get; set; }

        /// <summary>
        /// A byte, so the stored day can only range from 0 to 255; this class sets no tighter
        /// bound.
        /// </summary>
        public byte? RentalPaymentDay { get; set; }

        public string PropertyManagerName { get; set; }

        public string PropertyManagerPhone { get; set; }

        public string PropertyManagerEmail { get; set; }

        /// <summary>
        /// ClosedAt, ClosedBy and CloseReason are separate nullable fields, and nothing in this
        /// class keeps them in step with Status.
        /// </summary>
        public DateTime? ClosedAt { get; set; }

        public int? ClosedBy { get; set; }

        public string CloseReason { get; set; }
    }

    public class ResidentialSite : HouseRecord
    {
        public string Name { get; set; } = "";

        public string ShortCode { get; set; }

        public int MeetingPlaceId { get; set; }

        public string Notes { get; set; }

        public int? WeeklyBudgetHours { get; set; }

        public int? ManagerUserId { get; set; }

        /// <summary>
        /// Defaults to 1 rather than 0.
        /// </summary>
        public byte MinOnSite { get; set; } = 1;
    }
}
