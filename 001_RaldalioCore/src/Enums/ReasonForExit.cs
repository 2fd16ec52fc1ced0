/*
 * Exit reasons run from zero to ten; the last three names reuse values, so Error and
 * CreatedInError both equal AddedInError, ten.
 */
namespace Raldalio.Core.Enums;

public enum ReasonForExit
{
    OutcomesAchieved = 0,
    MovedOutOfRegion = 1,
    NotEngaging = 2,
    ServiceNoLongerMeetsTheNeeds = 3,
    ChangeOfProviders = 4,
    NotHappyWithService = 5,
    ClientDeath = 6,
    NotTheRightService = 7,
    CancelledByClient = 8,
    TransferringService = 9,
    AddedInError = 10,
    Error = AddedInError,
    CreatedInError = AddedInError,
    TransferredToAnotherNsg = TransferringService,
}
