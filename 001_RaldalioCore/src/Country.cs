namespace Raldalio.Core;

/// <summary>A country by its ISO 3166 alpha-3 code and its short name.</summary>
public sealed record Country(string Code, string Name);
