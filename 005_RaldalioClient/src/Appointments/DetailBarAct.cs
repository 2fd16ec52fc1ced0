namespace Raldalio.Client.Appointments;

/// <summary>The detail bar act values its users name.</summary>
public enum DetailBarAct
{
    KeepEarlier,
    Approve,
}
