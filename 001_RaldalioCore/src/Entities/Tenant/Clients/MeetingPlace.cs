using System;
using Raldalio.Core.Enums;
using Raldalio.Core.Entities.Tenant.Users;

namespace Raldalio.Core.Entities.Tenant.Clients
{
    /// <summary>
    /// Represents a meeting place - either a client's residential address
    /// or a service location (office, community center, etc.)
    /// </summary>
    public class MeetingPlace
    {
        /// <summary>
        /// A client's own address when UserId is set; a service location when it is null.
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        /// Naming convention: 
        /// - For client appointments: typically just the location name (no client name)
        /// - For service locations: "Location Name" 
        /// - System will display as "Address, ClientName" for client-specific places
        /// </summary>
        public string Name { get; set; } = string.Empty;
        
        /// <summary>
        /// Computed display name based on context:
        /// - the client's name for a client's address
        /// - "Support Office" for a service location
        /// </summary>
        public string DisplayName { get; set; } = string.Empty;
        
        /// <summary>
        /// User ID - required for client addresses, null for service locations
        /// </summary>
        public int? UserId { get; set; }
        /// <summary>
        /// Set only for a client's address.
        /// </summary>
        public virtual User? User { get; set; }

        public int? RegionId { get; set; }
        public int? DistrictId { get; set; }

        public MeetingPlaceAddressType AddressType { get; set; } = MeetingPlaceAddressType.Other;

        // Address components - these can be set together or individually
        public virtual Region? Region { get; set; }
        public virtual District? District { get; set; }
        public Province Province { get; set; }
        public Zone Zone { get; set; } = Zone.North;
        public string? AddressLine1 { get; set; }
        public string? AddressLine2 { get; set; }
        public string? Suburb { get; set; }
        
        /// <summary>
        /// Not nullable, yet it has no default value, so a new MeetingPlace starts with City null
        /// until it is set.
        /// </summary>
        public string City { get; set; }
        public string? PostCode { get; set; }

        // Two-stage geocoding: the snapped display point and the
        // precise/verified point. Null until the address is geocoded.
        public decimal? LocationLatitude { get; set; }
        /// <summary>
        /// Null until the address is geocoded; read these first and fall back to Latitude and
        /// Longitude.
        /// </summary>
        public decimal? LocationLongitude { get; set; }

        /// <summary>
        /// Legacy coordinates, retained only as the read fallback until the
        /// display-tier columns above are backfilled.
        /// </summary>
        public decimal Latitude { get; set; }
        /// <summary>
        /// Legacy coordinates, not nullable, so an ungeocoded row holds zero here, not null.
        /// </summary>
        public decimal Longitude { get; set; }
        
        // Complete address string for display
        public string FullAddress { get; set; } = string.Empty;
        
        // Audit fields
        public int CreatedById { get; set; }
        /// <summary>
        /// Archived places keep their row; IsActive is a separate flag.
        /// </summary>
        public DateTime? ArchivedAt { get; set; }
        
        // Additional fields
        public string? Notes { get; set; }
        public bool IsActive { get; set; } = true;
        public bool IsDefault { get; set; }
        public bool IsOffice { get; set; } = false;
        /// <summary>
        /// Marks a place used once rather than a standing address.
        /// </summary>
        public bool IsOneOff { get; set; }

        /// <summary>
        /// Where this place sits in a list (used for the offices/base group
        /// select list order).
        /// </summary>
        public int DisplayOrder { get; set; }
    }
}
