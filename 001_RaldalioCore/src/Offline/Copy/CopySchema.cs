/*
 * Schema version of the offline copy, kept apart from the format version in CopyFormat.
 */
namespace Raldalio.Core.Offline.Copy;

public static class CopySchema
{
    public const int Version = 1;
}
