/*
 * Funding purposes numbered zero to twenty-four; PleaseSelect is zero, so an unset value is the
 * placeholder rather than a real purpose.
 */
namespace Raldalio.Core.Enums;

public enum FundingPurpose
{
    PleaseSelect = 0,
    Support = 1,
    Administration = 2,
    Cleaning = 3,
    Consumables = 4,
    VocationalProgrammes = 5,
    Food = 6,
    Respite = 7,
    SupportWorkerCosts = 8,
    Transport = 9,
    Technology = 10,
    WageReimbursement = 11,
    GardenMaintenance = 12,
    SetupFee = 13,
    Other = 14,
    AssistiveTechnology = 15,
    Aids = 16,
    Accrual = 17,
    CounsellingPsychology = 18,
    PhysicalTherapyFitness = 19,
    EntireAgreement = 20,
    BureauPaymentFee = 21,
    CoveragePayInAddition = 22,
    InfrastructureSetup = 23,
    JointNegotiation = 24,
    /// <summary>
    /// None and NotSet are both zero, the same value as PleaseSelect.
    /// </summary>
    None = PleaseSelect,
    NotSet = PleaseSelect,
}
