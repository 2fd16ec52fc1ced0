namespace Raldalio.Client.Appointments;

/// <summary>The team view values its users name.</summary>
public enum TeamView
{
    Week,
    Calendar,
    Team,
    LightUp,
    ByPerson,
    Day,
}
