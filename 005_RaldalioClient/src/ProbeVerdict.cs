namespace Raldalio.Client;

/// <summary>The probe verdict values its users name.</summary>
public enum ProbeVerdict
{
    Failed,
    Passed,
    SignedOut,
    NotConnected,
}
