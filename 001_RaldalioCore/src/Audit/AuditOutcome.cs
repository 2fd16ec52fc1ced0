namespace Raldalio.Core.Audit;

/// <summary>How an audited action ended. Only Succeeded changed anything.</summary>
public enum AuditOutcome
{
    Succeeded,
    Failed,
    Refused,
    Abandoned,
}
