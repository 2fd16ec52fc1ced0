using System;
using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Taxis
{
    /// <summary>
    /// A taxi/cab company a client can be registered against - the
    /// company side of a client's ClientTaxis page. A company account is
    /// an ongoing booking relationship (its own account number, one client
    /// registered against several companies at once), so it lives in its
    /// own tables rather than reusing the generic ticket entity.
    /// </summary>
    public class TaxiCompany
    {
        public int Id { get; set; }

        [Required]
        [MaxLength(100)]
        public string Name { get; set; } = null!;

        /// <summary>
        /// At most 14 characters.
        /// </summary>
        [MaxLength(14)]
        public string? PhoneNumber { get; set; }

        [MaxLength(100)]
        public string? Email { get; set; }

        /// <summary>
        /// The account number a client's own copy of this company is
        /// keyed to, where there is one.
        /// </summary>
        [MaxLength(100)]
        public string? AccountNumber { get; set; }

        [MaxLength(1000)]
        public string? BookingNotes { get; set; }

        /// <summary>
        /// IsActive works with ArchivedAt and ArchivedById to hide a company without deleting it.
        /// </summary>
        public bool IsActive { get; set; } = true;

        public DateTime? ArchivedAt { get; set; }

        public int? ArchivedById { get; set; }
    }
}
