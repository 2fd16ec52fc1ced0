namespace EvtaRel.UI.Services.OfflineSignIn;

/// <summary>What the sign-in page offers for signing in on this computer without the service.</summary>
public enum OfflineSignInChoice
{
    Off,
    OfferPin,
    AskUser,
    Offer = OfferPin,
    Explain = AskUser,
    PasswordOnly,
}
