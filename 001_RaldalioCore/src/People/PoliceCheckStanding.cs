/*
 * A police check's standing; Nobody is -1, so zero reads as Current.
 */
namespace Raldalio.Core.People;

public enum PoliceCheckStanding
{
    Nobody = -1,
    Current = 0,
    Expiring = 1,
    Expired = 2,
    Missing = 3,
}
