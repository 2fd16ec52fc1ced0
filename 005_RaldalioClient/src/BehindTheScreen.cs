/*
 * Flags the current async flow, and flows it starts, as behind the screen; disposing the Scope
 * from Begin restores the earlier value, so nested scopes unwind correctly.
 */
using System;
using System.Threading;

namespace Raldalio.Client;

public static class BehindTheScreen
{
    private static readonly AsyncLocal<bool> Active = new AsyncLocal<bool>();

    public static bool IsActive => Active.Value;

    public static Scope Begin()
    {
        bool was = Active.Value;
        Active.Value = true;
        return new Scope(was);
    }

    public readonly struct Scope : IDisposable
    {
        private readonly bool was;

        public Scope(bool was)
        {
            this.was = was;
        }

        public void Dispose() => BehindTheScreen.Active.Value = was;
    }
}
