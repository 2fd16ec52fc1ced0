namespace Raldalio.Client.Import;

/// <summary>The payee match values its users name.</summary>
public enum PayeeMatch
{
    None,
    Number,
    Name,
}
