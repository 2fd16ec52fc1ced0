namespace Raldalio.Core;

/// <summary>Where a phone says it keeps its key.</summary>
public enum PhoneKeyStorage
{
    Unknown,
    Software,
    Hardware,
    StrongBox,
}
