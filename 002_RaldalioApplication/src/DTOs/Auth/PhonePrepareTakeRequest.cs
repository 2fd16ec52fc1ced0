namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// A code for the phone that is about to be signed in on, with the name of that device
/// if it gave one.
/// </summary>
public sealed record PhonePrepareTakeRequest(
    string  Code,
    string? DeviceName = null
);
