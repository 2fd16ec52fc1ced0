/*
 * Eleven kinds of speed reading, from screen loads to screens.
 */
namespace EvtaRel.UI.Platform;

public enum SpeedReadingKind
{
    ScreenLoads,
    Lag,
    Editors,
    Feedback,
    Friction,
    Sittings,
    Connections,
    Requests,
    Queries,
    Actions,
    Screens,
}
