namespace Raldalio.Core;

/// <summary>Who one alert switch sends an alert to.</summary>
public enum AlertCell
{
    Off,
    On,
    Leaders,
    WholeTeam,
    Lead = Leaders,
    Team = WholeTeam
}
