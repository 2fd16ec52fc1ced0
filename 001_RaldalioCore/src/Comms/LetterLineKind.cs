namespace Raldalio.Core.Comms;

/// <summary>What a letter line is.</summary>
public enum LetterLineKind
{
    Paragraph,
    Heading,
    Bullet,
    Numbered,
    Button,
    Plain = Paragraph
}
