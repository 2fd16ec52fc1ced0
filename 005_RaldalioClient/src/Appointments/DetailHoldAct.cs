namespace Raldalio.Client.Appointments;

/// <summary>The detail hold act values its users name.</summary>
public enum DetailHoldAct
{
    None,
    OpenDay,
}
