using System.Net.Http;

namespace Raldalio.Application.DTOs.Manager;

// The parts the shell asks for, one at a time, so a screen pays for the numbers it shows.
public enum AdminDashboardPart
{
    /// <summary>Everything.</summary>
    Whole,
    /// <summary>How the place stands.</summary>
    Frame,
    /// <summary>What it is costing.</summary>
    Money,
    /// <summary>What is about to lapse.</summary>
    Expiring,
    /// <summary>The jobs not done.</summary>
    ToDoList,
}
