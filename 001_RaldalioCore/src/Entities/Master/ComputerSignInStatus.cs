namespace Raldalio.Core.Entities.Master;

/// <summary>Whether a computer sign-in can be used.</summary>
public enum ComputerSignInStatus
{
    Active,
    Withdrawn,
}
