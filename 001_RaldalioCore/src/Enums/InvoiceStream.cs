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
    CoreSupports = 5,
    DisabilitySupports = 6,
    Support = 7,
    KeyCommunities = 8,
    Nzno = 9,
    Duplicates = 10,
    JobSeeker = 11,
    NationalProgramme = 12,
    PrivateClient = 13,
    Residential = 14,
    SILReceive = 15,
    RepCare1500 = 16,
}
