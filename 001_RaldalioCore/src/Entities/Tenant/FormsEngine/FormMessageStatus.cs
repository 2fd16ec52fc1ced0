namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>Where a form message stands.</summary>
public enum FormMessageStatus
{
    Queued,
    Sent,
    Failed,
}
