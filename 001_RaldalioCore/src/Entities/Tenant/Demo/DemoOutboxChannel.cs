namespace Raldalio.Core.Entities.Tenant.Demo;

/// <summary>Whether a demo outbox message is an email or a text.</summary>
public enum DemoOutboxChannel
{
    Email,
    Sms,
}
