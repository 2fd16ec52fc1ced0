/*
 * Names the kinds of movement a funding adjustment can make, including alias names that share
 * values with earlier members.
 */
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
    /// <summary>
    /// These four reuse earlier values (WrongService is 2, Administration 4, Bring 1, CarryFunding
    /// 0), so a stored number cannot tell the alias from the original, and ToString may print
    /// either name.
    /// </summary>
    WrongService = WrongFundingType,
    Administration = ReturnAdministration,
    Bring = BringForward,
    CarryFunding = CarryOn,
    /// <summary>
    /// Explicit numbering resumes at 9, just after FundingToAccrual's 8, so every new movement
    /// stays distinct.
    /// </summary>
    Credit = 9,
    MoveToSibling = 10,
    AccrualPaidOut = 11,
    AccrualRepaid = 12,
    DepositPaidOut = 13,
    Recoup = 14,
    CarryBeyondCap = 15,
    Deferred = 16,
    Excluded = 17,
    MoveEndedServiceShifts = 18,
    ResolveTopUped = 19,
}
