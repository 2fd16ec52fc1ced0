namespace Raldalio.Core.Demo;

/// <summary>Whether a demo person is staff or a client.</summary>
public enum DemoPersonKind
{
    Staff,
    Client,
}
