using Raldalio.Core.Enums;

namespace Raldalio.Application.Exceptions;

/// <summary>
/// This part of Raldalio was asked for on an organisation that has not
/// switched it on. The words are always the same, whatever part it was.
/// </summary>
public sealed class ModuleOffException : Exception
{
    public ModuleOffException(string moduleKey) : base("This part of Raldalio is not switched on for your organisation.")
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(moduleKey);
        // Null or blank keys are refused; the key is stored trimmed and in upper case, so "
        // rostering " and "ROSTERING" become the same key.
        ModuleKey = moduleKey.Trim().ToUpperInvariant();
    }

    public string ModuleKey { get; }
}
