namespace Raldalio.Client.Appointments;

/// <summary>The shell zoom values its users name.</summary>
public enum ShellZoom
{
    None,
    Grid,
    Rows,
    Time = Grid,
    Width = Rows,
    Team = Rows,
}
