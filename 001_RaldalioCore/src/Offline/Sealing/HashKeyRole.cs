/*
 * The two roles a hash key can play: naming, or the never list.
 */
namespace Raldalio.Core.Offline.Sealing;

public enum HashKeyRole
{
    Naming = 1,
    NeverList = 2,
}
