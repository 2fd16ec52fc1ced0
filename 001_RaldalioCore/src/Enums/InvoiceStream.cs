namespace Raldalio.Core.Enums;

/// <summary>
/// Values start at 1; zero is not a valid stream.
/// </summary>
public enum InvoiceStream
{
    Quavavan = 1,
    Egl = 2,
    Ffs = 3,
    Sil = 4,
    // The names the invoice screens and the funder billing give the streams above.
    NationalProgramme = Quavavan,
    Nzno = Quavavan,
    KeyCommunities = Quavavan,
    RepCare1500 = Quavavan,
    CoreSupports = Quavavan,
    JobSeeker = Egl,
    PrivateClient = Egl,
    DisabilitySupports = Egl,
    Residential = Sil,
    SILReceive = Sil,
    Duplicates = Sil,
    Support = Sil,
}
