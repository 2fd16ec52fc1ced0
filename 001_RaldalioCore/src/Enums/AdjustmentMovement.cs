namespace Raldalio.Core.Enums;

/// <summary>The kind of money movement a funding adjustment makes.</summary>
public enum AdjustmentMovement
{
    CarryOn,
    BringForward,
    WrongFundingType,
    WrongClient,
    ReturnAdministration,
    DepositToFundingLine,
    WriteOff,
    AccrualToFunding,
    FundingToAccrual,
    WrongService = WrongFundingType,
}
