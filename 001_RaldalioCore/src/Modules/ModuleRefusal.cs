namespace Raldalio.Core.Modules;

/// <summary>What a switched-off module's controller says instead of doing the thing.</summary>
public sealed record ModuleRefusal(string Module, string Says, string Sentence);
