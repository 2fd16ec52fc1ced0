namespace Raldalio.Client;

/// <summary>The probe rung values its users name.</summary>
public enum ProbeRung
{
    Health,
    Connectivity,
    Validate,
    Feed,
}
