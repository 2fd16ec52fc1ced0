namespace Raldalio.Core.Modules;

/// <summary>A diff between two versions of one module's holdings — one holding added or one dropped,
/// named by the field it sits in and by its natural key.</summary>
public sealed record ModuleGrowth(string Module, string Field, string Name, bool Adds)
{
    /// <summary>The diff as one SQL comment line — module, field, name, and whether it is added or removed.</summary>
    public string Line => $"-- GROWTH: {Module} {Field} {Name} {(Adds ? "add" : "remove")}";
}
