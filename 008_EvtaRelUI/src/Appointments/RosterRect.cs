/*
 * Immutable record holding four double edges: left, top, right and bottom.
 */
namespace EvtaRel.UI.Appointments;

public sealed record RosterRect(double Left, double Top, double Right, double Bottom);
