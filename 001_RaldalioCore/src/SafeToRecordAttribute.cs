namespace Raldalio.Core;

/// <summary>
/// Marks a property whose value says nothing about a person, so it may be written to logs and
/// fault reports as it is.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, Inherited = true)]
public sealed class SafeToRecordAttribute : Attribute
{
}
