/*
 * How much shift detail is written, from name and suburb down to the shift alone.
 */
namespace Raldalio.Core.Outlook;

public enum OutlookShiftDetail : byte
{
    FirstNameTypeSuburb = 0,
    FullNameTypeAddress = 1,
    ShiftOnly = 2,
}
