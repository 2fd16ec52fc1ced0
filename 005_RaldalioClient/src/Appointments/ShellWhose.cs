namespace Raldalio.Client.Appointments;

/// <summary>The shell whose values its users name.</summary>
public enum ShellWhose
{
    Team,
    Client,
    Mine,
    Staff,
}
