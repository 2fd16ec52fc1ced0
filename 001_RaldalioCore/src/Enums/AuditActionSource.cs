namespace Raldalio.Core.Enums;

/// <summary>What made an audited change.</summary>
public enum AuditActionSource
{
    User,
    System,
    Import,
    Api,
}
