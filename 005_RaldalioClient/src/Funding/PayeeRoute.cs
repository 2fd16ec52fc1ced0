namespace Raldalio.Client.Funding;

/// <summary>
/// The payee route values its users name. The page offers four routes (PayeeRouteRules.Choices); the other names
/// its readers use stand for the same routes.
/// </summary>
public enum PayeeRoute
{
    Unknown,
    Reimbursement,
    PayrollBureau,
    IndependentContractor,
    Company,
    Undecided = Unknown,
    Self = Reimbursement,
    ContractorCompany = Company,
    Contractor = IndependentContractor,
    HoldsPayments = Company,
    IndividualWithGst,
    BureauAdministering = PayrollBureau,
    Individual = IndependentContractor,
    Unchosen = Unknown,
    Pays = IndependentContractor,
}
