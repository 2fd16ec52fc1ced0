/*
 * Configuration for one kind of service: its name and code, category, residential and funding
 * flags, allowed purchases, appointment and claim permissions, chart-of-accounts and payroll
 * links, invoicing type, admin frequency, default rate, display order and several date rules. It
 * can point to another ServiceType as its successor and lists the service lines and limits that
 * use it. Name and Code default to empty strings and IsActive to true.
 */
using Raldalio.Core.Entities.Tenant.Lookups;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceType
    {
        public int Id { get; set; }
        public string DocumentName { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Code { get; set; } = string.Empty;
        public string Description { get; set; }

        public ServiceCategory Category { get; set; }

        public bool IsResidential { get; set; }
        public bool UsesBulkFunding { get; set; }
        public bool UsesFunding { get; set; }

        public ServicePurchase AllowedPurchases { get; set; }
        public bool AllowsRecurringAppointments { get; set; }
        public bool AllowsClaims { get; set; }

        public string ChartOfAccountsNumber { get; set; }
        public int? PayrollCodeId { get; set; }
        public virtual PayrollCode PayrollCode { get; set; }

        public InvoicingType InvoicingType { get; set; }
        public AdminFrequency AdminFrequency { get; set; }
        public decimal DefaultRate { get; set; }
        public int DisplayOrder { get; set; }
        public bool IsActive { get; set; } = true;

        public bool MondayizeStartDate { get; set; }

        public bool SundayizeEndDate { get; set; }

        public bool SupersedeOnReissue { get; set; }

        /// <summary>
        /// This and the three nullable flags below tell unset (null) apart from an explicit value.
        /// </summary>
        public ServicePurchase? HazardOptional { get; set; }

        public bool? HoursStopAtDocumentEnd { get; set; }
        public bool? ClaimsStopAtDocumentEnd { get; set; }
        public bool? CountsOnHours { get; set; }

        /// <summary>
        /// Self-reference to another ServiceType; null means there is no successor.
        /// </summary>
        public int? SuccessorServiceTypeId { get; set; }
        public virtual ServiceType SuccessorServiceType { get; set; }

        public virtual ICollection<ServiceLine> ServiceLines { get; set; } = new List<ServiceLine>();
        public virtual ICollection<ServiceLimit> Limits { get; set; } = new List<ServiceLimit>();
    }
}
