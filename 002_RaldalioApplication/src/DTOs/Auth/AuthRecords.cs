/*
 * Declares two web-push classes, both empty, so neither carries data.
 */
namespace Raldalio.Application.DTOs.Auth;

public sealed class WebPushKeyDto
{
}

public sealed class WebPushSubscriptionRequest
{
}
