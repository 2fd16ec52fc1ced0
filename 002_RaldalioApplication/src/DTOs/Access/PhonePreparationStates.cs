namespace Raldalio.Application.DTOs.Access;

/// <summary>
/// Where a phone preparation stands, as its card shows it.
/// </summary>
public static class PhonePreparationStates
{
    /// <summary>Waiting for the phone.</summary>
    public const string WaitingForPhone = nameof(WaitingForPhone);

    /// <summary>Waiting for the person.</summary>
    public const string WaitingForPerson = nameof(WaitingForPerson);
}
