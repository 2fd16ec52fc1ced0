namespace Raldalio.Client.Funding;

/// <summary>The payee route values its users name.</summary>
public enum PayeeRoute
{
    Reimbursement,
    PayrollBureau,
    IndependentContractor,
    Company,
}
