namespace Raldalio.Client.Appointments;

/// <summary>The shell whose values its users name.</summary>
public enum ShellWhose
{
    None,
    Team,
    Client,
    Mine,
    Staff,
    Person,
    Org,
    Teams,
    Card = Team,
}
