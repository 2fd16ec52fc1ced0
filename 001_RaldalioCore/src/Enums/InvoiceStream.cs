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
}
