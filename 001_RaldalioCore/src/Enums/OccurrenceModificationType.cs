/*
 * Five kinds of change to an occurrence, numbered one to five; zero names none.
 */
namespace Raldalio.Core.Enums;

public enum OccurrenceModificationType
{
    TimeChanged = 1,
    LocationChanged = 2,
    StaffChanged = 3,
    MultipleChanges = 4,
    Cancelled = 5
}
