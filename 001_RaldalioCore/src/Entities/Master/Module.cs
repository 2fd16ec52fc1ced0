namespace Raldalio.Core.Entities.Master;

using Raldalio.Core.Enums;

/// <summary>
/// A module in the catalogue: what an organisation can switch on, by its key.
/// </summary>
public class Module
{
    public int ModuleId { get; set; }

    /// <summary>The key code checks the module by; the same keys as the enabled-keys list.</summary>
    public string ModuleKey { get; set; } = string.Empty;

    /// <summary>Display name for the catalogue.</summary>
    public string Name { get; set; } = string.Empty;

    public ModuleCategory Category { get; set; }
}
