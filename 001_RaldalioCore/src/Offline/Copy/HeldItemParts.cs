/*
 * The string names of a held item's typed, context and summary parts.
 */
namespace Raldalio.Core.Offline.Copy;

public static class HeldItemParts
{
    public const string Typed = "typed";
    public const string Context = "context";
    public const string Summary = "summary";
}
