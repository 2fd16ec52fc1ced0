/*
 * Represents a client's enrolment in one service type, with its dates, status, funding, documents
 * and holds. The computed properties and Get methods filter the in-memory Documents collection by
 * ServiceDocumentType to find exit notices, exit requests, declined exits and authorisations, and
 * filter Holds to find the open hold. When a collection is empty, the flags are false and the Get
 * methods return null. Where several documents qualify, ties are broken by the highest Id, except
 * for authorisations, which prefer the latest ReceivedDate first.
 */
using Raldalio.Core.Entities.Tenant.Lookups;
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceLine
    {
        public int Id { get; set; }
        public int ServiceClientId { get; set; }
        public virtual ServiceClient ServiceClient { get; set; }

        public int ServiceTypeId { get; set; }
        public virtual ServiceType ServiceType { get; set; }

        /// <summary>
        /// Defaults to 1 when an instance is created.
        /// </summary>
        public int NascId { get; set; } = 1;
        public virtual NASC Nasc { get; set; }


        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime ReferralDate { get; set; }
        public DateTime LastPlanSubmittedDate { get; set; }
        /// <summary>
        /// The default DateTime.MinValue means the exit has not been processed, which IsExitPending
        /// tests.
        /// </summary>
        public DateTime ExitProcessedDate { get; set; }

        public string NascCoordinator { get; set; }
        public string NascEmail { get; set; }

        public ServiceLineStatus Status { get; set; } = ServiceLineStatus.AwaitingSA;

        public bool IsPrimary { get; set; }

        public DateTime? CreatedAt { get; set; }
        public int? CreatedBy { get; set; }

        public virtual ServiceLineFunding Funding { get; set; }

        public virtual ICollection<ServiceDocument> Documents { get; set; } = new List<ServiceDocument>();

        public virtual ICollection<ServiceLineHold> Holds { get; set; } = new List<ServiceLineHold>();
        
        /// <summary>
        /// DateTime.MinValue, the default, counts as no referral date.
        /// </summary>
        public bool HasReferralDate => ReferralDate > DateTime.MinValue;

        /// <summary>
        /// True for PendingExit, or for Exited with no processed date, but only when at least one
        /// ServiceExit document that is not an exit notice exists.
        /// </summary>
        public bool IsExitPending =>
            (Status == ServiceLineStatus.PendingExit ||
             (Status == ServiceLineStatus.Exited && ExitProcessedDate <= DateTime.MinValue)) &&
            Documents.Any(d => d.DocumentType == ServiceDocumentType.ServiceExit && !d.IsExitNotice);

        public ServiceDocument GetExitNotice()
        {
            return Documents
                .Where(d => d.DocumentType == ServiceDocumentType.ServiceExit && d.IsExitNotice)
                .OrderByDescending(d => d.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Declined exit documents with this reason do not count.
        /// </summary>
        public bool IsAddedInError =>
            Documents.Any(d => d.DocumentType == ServiceDocumentType.ServiceExit &&
                              d.ReasonForExit == ReasonForExit.AddedInError &&
                              !d.DeclinedAt.HasValue);

        public ServiceDocument GetDeclinedExit() => Documents
            .Where(d => d.DocumentType == ServiceDocumentType.ServiceExit && d.DeclinedAt.HasValue)
            .OrderByDescending(d => d.Id)
            .FirstOrDefault();

        /// <summary>
        /// Day-first dates; the "/" prints the current culture's date separator.
        /// </summary>
        public string ServicePeriod => $"{StartDate:dd/MM/yyyy} - {EndDate:dd/MM/yyyy}";

        /// <summary>
        /// Compares with local DateTime.Today at midnight, so an EndDate of today still counts as
        /// active.
        /// </summary>
        public bool IsActive => Status == ServiceLineStatus.Current && EndDate >= DateTime.Today;

        /// <summary>
        /// The document's start and end dates both count as inside the range; among overlapping
        /// authorisations, the latest ReceivedDate wins, then the highest Id.
        /// </summary>
        public ServiceDocument GetCurrentAuthorisation(DateTime onDate)
        {
            return Documents
                .Where(d => d.DocumentType == ServiceDocumentType.ServiceAuthorization)
                .Where(d => d.StartDate.Date <= onDate.Date && d.EndDate.Date >= onDate.Date)
                .OrderByDescending(d => d.ReceivedDate)
                .ThenByDescending(d => d.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Ignores date ranges entirely, so the result may already have expired.
        /// </summary>
        public ServiceDocument GetLastAuthorisation()
        {
            return Documents
                .Where(d => d.DocumentType == ServiceDocumentType.ServiceAuthorization)
                .OrderByDescending(d => d.ReceivedDate)
                .ThenByDescending(d => d.Id)
                .FirstOrDefault();
        }

        /// <summary>
        /// Includes declined exits; only exit notices are left out.
        /// </summary>
        public ServiceDocument GetLatestExit()
        {
            return Documents
                .Where(d => d.DocumentType == ServiceDocumentType.ServiceExit && !d.IsExitNotice)
                .OrderByDescending(d => d.Id)
                .FirstOrDefault();
        }
        
        /// <summary>
        /// Matches ServiceLineHold.IsActive: any hold without ResumedDate is open, and the newest
        /// CreatedDate wins.
        /// </summary>
        public ServiceLineHold GetActiveHold()
        {
            return Holds
                .Where(h => !h.ResumedDate.HasValue)
                .OrderByDescending(h => h.CreatedDate)
                .FirstOrDefault();
        }
    }
}
