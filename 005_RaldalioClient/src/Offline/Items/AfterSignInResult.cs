namespace Raldalio.Client.Offline;

/// <summary>What a step run after signing in says about going on.</summary>
public enum AfterSignInResult
{
    Continue,
    Proceed,
    DidNotRun,
    StartOver,
}
