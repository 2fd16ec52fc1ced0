/*
 * Version of the offline copy format; as a const it is compiled into each caller.
 */
namespace Raldalio.Core.Offline.Copy;

public static class CopyFormat
{
    public const int Version = 1;
}
