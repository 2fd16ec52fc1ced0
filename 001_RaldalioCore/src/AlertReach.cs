namespace Raldalio.Core;

/// <summary>Who an alert kind can reach.</summary>
public enum AlertReach
{
    Everyone,
    Staff,
    StaffAndContractors,
    Clients,
    Keys,
    AnyKey,
    ExitApprovers,
    Reviewers,
    Administrators,
}
