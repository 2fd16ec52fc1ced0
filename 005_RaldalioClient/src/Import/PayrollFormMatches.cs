namespace Raldalio.Client.Import;

/// <summary>The organisation's ethnicity and language names that a payroll form's answers matched.</summary>
public sealed record PayrollFormMatches(IReadOnlyList<string> EthnicityNames, IReadOnlyList<string> LanguageNames);
