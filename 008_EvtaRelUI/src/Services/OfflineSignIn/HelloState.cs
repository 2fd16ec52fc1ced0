namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>Whether Windows Hello is set up. The desktop head reads Set/NotSet.</summary>
public enum HelloState
{
    Unknown,
    SetUp,
    NotSetUp,
    Set = SetUp,
    NotSet = NotSetUp,
}
