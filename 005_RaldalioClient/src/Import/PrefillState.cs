namespace Raldalio.Client.Import;

/// <summary>The prefill state values its users name.</summary>
public enum PrefillState
{
    None,
    Unreadable,
    Read,
    Partial,
    Attention,
    Filled = Read,
}
