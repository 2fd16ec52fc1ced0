/*
 * A request carrying text and a field label, and a result carrying text back.
 */
namespace Raldalio.Application.DTOs.Writing;

public class WritingCheckRequest
{
    public string Text { get; set; } = string.Empty;
    public string FieldLabel { get; set; } = string.Empty;
}

public class WritingCheckResult
{
    public string Text { get; set; } = string.Empty;
}
