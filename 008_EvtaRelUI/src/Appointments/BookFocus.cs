/*
 * Booking focus: None, which is the zero default, or Staff.
 */
namespace EvtaRel.UI.Appointments;

public enum BookFocus
{
    None,
    Staff,
}
