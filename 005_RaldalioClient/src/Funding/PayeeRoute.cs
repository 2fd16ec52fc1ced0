namespace Raldalio.Client.Funding;

/// <summary>The payee route values its users name.</summary>
public enum PayeeRoute
{
    Unknown,
    Reimbursement,
    PayrollBureau,
    IndependentContractor,
    Company,
    Undecided,
    Self,
    ContractorCompany,
    Contractor,
    HoldsPayments,
    IndividualWithGst,
    BureauAdministering,
    Individual,
    Unchosen,
    Pays,
}
