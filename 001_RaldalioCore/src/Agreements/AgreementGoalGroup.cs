namespace Raldalio.Core.Agreements;

/// <summary>Which group a goal of an agreement is shown under.</summary>
public enum AgreementGoalGroup
{
    Current,
    Achieved,
    Stopped,
}
