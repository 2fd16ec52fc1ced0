/*
 * Three question kinds, numbered one to three; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum QuestionType
{
    MultipleChoice = 1,
    TrueFalse = 2,
    MultiSelect = 3
}
