/*
 * Immutable record pairing a document category and label with a required flag.
 */
namespace Raldalio.Core.Funding;

public sealed record RequiredDocument(string Category, string Label, bool Required);
