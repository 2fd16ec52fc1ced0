/*
 * Three sizes the hours view is drawn at: panel, rail or strip.
 */
namespace EvtaRel.UI.Appointments.Panel;

public enum HoursSize
{
    Panel,
    Rail,
    Strip,
}
