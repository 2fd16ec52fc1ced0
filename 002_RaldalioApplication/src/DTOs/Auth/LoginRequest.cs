using System.Text.Json.Serialization;

namespace Raldalio.Application.DTOs.Auth;

/// <summary>
/// A login attempt: the identifier and password the user typed, and whether
/// this is a developer (offline) login. The browser's user-agent is never
/// serialised.
/// </summary>
public record LoginRequest(
    string? Email = null,
    bool DevMode = false,
    string? Username = null,
    string? Password = null,
    [property: JsonIgnore] string? UserAgent = null);
