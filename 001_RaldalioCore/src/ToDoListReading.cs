namespace Raldalio.Core;

/// <summary>How a to-do list reads for a route and cell: not at all, as the leader, or for everyone.</summary>
public enum ToDoListReading
{
    None,
    AsLeader,
    Everyone,
}
