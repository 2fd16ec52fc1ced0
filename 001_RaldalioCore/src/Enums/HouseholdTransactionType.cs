/*
 * Household transaction kinds, one to three; zero names none of them.
 */
namespace Raldalio.Core.Enums;

public enum HouseholdTransactionType
{
    Allocation = 1,
    Expense = 2,
    Adjustment = 3
}
