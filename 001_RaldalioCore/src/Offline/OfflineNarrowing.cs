/*
 * Events that narrow offline access, with PositionChanged as the zero default.
 */
namespace Raldalio.Core.Offline;

public enum OfflineNarrowing
{
    PositionChanged = 0,
    TerminationRequested = 1,
    SettingsChanged = 2,
    NamingEnded = 3,
}
