namespace Raldalio.Core.Comms;

/// <summary>How a letterhead is laid out.</summary>
public enum LetterheadLayout
{
    Band,
    Centred,
    Slip,
    Centre = Centred,
    BarTitle = Band
}
