/*
 * Looks up a content key by seal key id; on a false return the key may be null.
 */
using System.Diagnostics.CodeAnalysis;

namespace Raldalio.Core.Offline.Sealing;

public interface IContentKeySource
{
    bool TryGetKey(SealKeyId id, [MaybeNullWhen(false)] out ContentKey key);
}
