/*
 * Counts send attempts per request through a mutable box kept in the request's options, which
 * Begin installs, replacing any earlier box, and Tried increments atomically; Tried does nothing
 * before Begin.
 */
using System.Net.Http;
using System.Threading;

namespace Raldalio.Client;

public static class CallTries
{
    private static readonly HttpRequestOptionsKey<StrongBox> Key =
        new HttpRequestOptionsKey<StrongBox>("Raldalio.CallTries");

    public static StrongBox Begin(HttpRequestMessage request)
    {
        var box = new StrongBox();
        request.Options.Set(Key, box);
        return box;
    }

    public static void Tried(HttpRequestMessage request)
    {
        if (request.Options.TryGetValue(Key, out StrongBox? box))
            Interlocked.Increment(ref box.Value);
    }

    public sealed class StrongBox
    {
        public int Value;
    }
}
