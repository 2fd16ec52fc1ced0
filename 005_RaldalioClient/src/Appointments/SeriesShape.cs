namespace Raldalio.Client.Appointments;

/// <summary>The series shape values its users name.</summary>
public enum SeriesShape
{
    Default,
    Line,
    Stack,
    Icon,
    Stacked,
    Mixed,
}
