namespace Raldalio.Core.Comms;

/// <summary>What a run of merged letter text is: plain text, a filled merge field, a field with no value, or an image.</summary>
public enum MergeSegmentKind
{
    Text,
    Token,
    Blank,
    Image,
    Field = Token,
    MissingField = Blank
}
