namespace Raldalio.Core.Entities.Master;

/// <summary>How a computer sign-in proves the person: Windows Hello, or the computer PIN.</summary>
public enum ComputerSignInKind
{
    Windows,
    Pin,
    WindowsHello = Windows,
    Biometric = Windows,
}
