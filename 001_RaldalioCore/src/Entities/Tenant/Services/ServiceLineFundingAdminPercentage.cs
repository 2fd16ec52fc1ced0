/*
 * One dated admin percentage for a funding record; ServiceLineFunding.DatedAdminPercentage selects
 * rows by StartDate and Id without reading EndDate.
 */
namespace Raldalio.Core.Entities.Tenant.Services
{
    public class ServiceLineFundingAdminPercentage
    {
        public int Id { get; set; }
        public int FundingId { get; set; }
        public virtual ServiceLineFunding Funding { get; set; }
        public double Percentage { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public DateTime? CreatedAt { get; set; }
    }
}
