/*
 * Where a medicine review stands; Unreviewed is another name for NotReviewed, value 4.
 */
namespace Raldalio.Core.Medications;

public enum MedicineReviewState : byte
{
    Overdue = 1,
    Due = 2,
    UpToDate = 3,
    NotReviewed = 4,
    Unreviewed = NotReviewed,
}
