namespace Raldalio.Core.Entities.Master;

/// <summary>Why a computer sign-in is no longer active.</summary>
public enum ComputerSignInReason
{
    None,
    PinTries,
    RemovedByUser,
    RemovedByAdministrator,
    Replaced,
}
