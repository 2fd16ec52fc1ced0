namespace Raldalio.Client.Admin;

/// <summary>The record part state values its users name.</summary>
public enum RecordPartState
{
    NotHeld,
    Reason,
    Request,
    Open,
}
