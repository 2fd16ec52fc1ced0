/*
 * Holds the incident enums: a three-step risk level numbered from 1, and the incident kinds
 * numbered from 0 to 14.
 */
namespace Raldalio.Core.Enums
{
    /// <summary>
    /// RiskLevel has no zero member, so an unset RiskLevel holds 0 and names none of Low, Medium or
    /// High.
    /// </summary>
    public enum RiskLevel
    {
        Low = 1,
        Medium = 2,
        High = 3
    }

    public enum TypeOfIncident
    {
        Injury = 0,
        SelfHarm = 1,
        VerbalAbuse = 2,
        Aggression = 3,
        PhysicalAssault = 4,
        SexualAssault = 5,
        Abuse = 6,
        EpilepticSeizure = 7,
        MedicationError = 8,
        HospitalAdmission = 9,
        Theft = 10,
        SociallyOffensiveBehaviour = 11,
        PoliceArrest = 12,
        DeathOfClient = 13,
        Fire = 14
    }
}
