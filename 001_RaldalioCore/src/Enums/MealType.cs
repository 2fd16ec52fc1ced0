/*
 * Four meal kinds numbered one to four; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum MealType
{
    Breakfast = 1,
    Lunch = 2,
    Dinner = 3,
    Snack = 4
}
