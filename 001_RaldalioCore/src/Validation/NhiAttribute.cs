using System.ComponentModel.DataAnnotations;

namespace Raldalio.Core.Validation;

/// <summary>A request field that, when given, must be a well-formed NHI number.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NhiAttribute : ValidationAttribute
{
    public NhiAttribute() : base("The NHI number is not a valid NHI.") { }

    public override bool IsValid(object? value) =>
        value is null || value is string { Length: 0 } || NhiFormat.IsValid(value as string);
}
