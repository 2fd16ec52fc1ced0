namespace Raldalio.Core.Audit;

/// <summary>Which audit entries a list shows.</summary>
public enum AuditScope
{
    Changes,
    Attempts,
    Both,
    All = Both,
    ChangesOnly = Changes,
    AttemptsOnly = Attempts,
    ChangesAndAttempts = Both,
}
