namespace Raldalio.Client.Appointments;

/// <summary>The away commit values its users name.</summary>
public enum AwayCommit
{
    Nothing,
    Fix,
    SaveOrCancel,
    Save,
    CheckAgain,
    Checking = Nothing,
    ShowChecks = CheckAgain,
    Cancel = SaveOrCancel,
    Blocked = Fix,
}
