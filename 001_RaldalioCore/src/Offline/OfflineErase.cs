/*
 * What an offline erase removes: nothing, which is zero, or the copy.
 */
namespace Raldalio.Core.Offline;

public enum OfflineErase
{
    None = 0,
    Copy = 1,
}
