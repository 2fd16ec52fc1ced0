namespace Raldalio.Client.Import;

/// <summary>The claim read verdict values its users name.</summary>
public enum ClaimReadVerdict
{
    Blank,
    NotOnPage,
    Missed,
    Unchecked,
    Right,
    Wrong,
    NotChecked,
}
