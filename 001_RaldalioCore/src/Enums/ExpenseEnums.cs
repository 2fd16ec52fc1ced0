/*
 * Expense categories and an approval status, both starting at one, so zero names neither.
 */
namespace Raldalio.Core.Enums;

public enum ExpenseCategory
{
    Maintenance = 1,
    Groceries = 2,
    Utilities = 3,
    Transport = 4,
    Equipment = 5,
    Supplies = 6,
    Other = 7
}

public enum ExpenseStatus
{
    Pending = 1,
    Approved = 2,
    Rejected = 3,
    Paid = 4
}
