namespace Raldalio.Client.Appointments;

/// <summary>The away commit values its users name.</summary>
public enum AwayCommit
{
    Nothing,
    Fix,
    SaveOrCancel,
    Save,
    CheckAgain,
    Checking,
    ShowChecks,
    Cancel,
    Blocked,
}
