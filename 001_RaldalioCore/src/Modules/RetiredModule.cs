namespace Raldalio.Core.Modules;

/// <summary>A retired module: the catalogue's key, and the Id the module held, if any.</summary>
public sealed record RetiredModule(int? Id, string Key);
