/*
 * Declares the residential enums in one-line form.
 */
namespace Raldalio.Core.Enums
{
    /// <summary>
    /// Disability type, leave type and leave status start at 0; band, region and payment method
    /// start at 1.
    /// </summary>
    public enum ResidentialDisabilityType { Intellectual = 0, Physical = 1 }
    public enum ResidentialBand { Band1=1, Band2=2, Band3=3, Band4=4, Band5=5, Band6=6 }
    public enum ResidentialRegion { Northern=1, Midland=2, Central=3, Southern=4 }
    public enum ResidentialPaymentMethod { DirectDebit=1, DirectCredit=2, AutomaticPayment=3, Manual=4 }
    /// <summary>
    /// Leave type jumps from 3 to 99 for Other, leaving the numbers in between unused.
    /// </summary>
    public enum ResidentialLeaveType { Holiday=0, Hospital=1, FamilyVisit=2, Respite=3, Other=99 }
    public enum ResidentialLeaveStatus { Requested=0, Approved=1, Declined=2, Cancelled=3 }
}
