/*
 * Incident kinds are numbered one to eighteen, with Other at ninety-nine and nineteen to
 * ninety-eight unused, so code must not assume the values run contiguously up to Other.
 */
namespace Raldalio.Core.Enums;

public enum IncidentType
{
    Fall = 1,
    MedicationError = 2,
    Behavioral = 3,
    Injury = 4,
    PropertyDamage = 5,
    Abuse = 6,
    Neglect = 7,
    Elopement = 8,
    ChokingAsphyxiation = 9,
    Burns = 10,
    MedicalEmergency = 11,
    VehicleAccident = 12,
    HealthEventOrSuddenIllness = 13,
    AllegedPhysicalAbuse = 14,
    AllegedEmotionalAbuse = 15,
    AllegedFinancialAbuse = 16,
    AllegedSexualAbuse = 17,
    AllegedNeglect = 18,
    Other = 99
}
