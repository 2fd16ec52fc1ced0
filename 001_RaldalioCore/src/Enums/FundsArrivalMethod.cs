/*
 * Four ways funds arrive, numbered one to four; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum FundsArrivalMethod
{
    Cash = 1,
    DirectCredit = 2,
    Cheque = 3,
    Other = 4
}
