/*
 * Turns a refused call whose code marks the computer sign-in as unknown or withdrawn into the
 * matching ending; null and every other call pass through unchanged.
 */
namespace Raldalio.Client;

public static class ComputerCallReading
{
    public static PhoneCall<T> Read<T>(PhoneCall<T> call) where T : class
    {
        if (call is not null && call.Ending == PhoneCallEnding.Refused)
        {
            switch (call.Code)
            {
                case "COMPUTER_SIGN_IN_UNKNOWN":
                    return call with { Ending = PhoneCallEnding.Unknown };
                case "COMPUTER_SIGN_IN_WITHDRAWN":
                    return call with { Ending = PhoneCallEnding.Withdrawn };
            }
        }

        return call;
    }
}
