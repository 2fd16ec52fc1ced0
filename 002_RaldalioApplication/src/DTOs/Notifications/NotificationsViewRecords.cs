namespace Raldalio.Application.DTOs.Notifications;

/// <summary>
/// Declares one web-push result class with no members, holding no data.
/// </summary>
public sealed class WebPushResultDto
{
}
