namespace EvtaRel.UI.Services.Connectivity;

/// <summary>The sentence a screen shows for each part of the connection that is not there.</summary>
public static class ConnectionWords
{
    /// <summary>What a screen says when it cannot find a machine, for the side it is looking down.</summary>
    public static string For(ConnectionSide side) => side switch
    {
        ConnectionSide.NoNetwork => "This computer has no network",
        ConnectionSide.CannotBeReached => "Raldalio cannot be reached",
        ConnectionSide.NotAnsweringInTime => "Raldalio is not answering in time",
        ConnectionSide.NotAnswering => "Raldalio is not answering",
        ConnectionSide.Maintenance => "Raldalio is down for planned maintenance",
        _ => string.Empty,
    };
}
