namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// One field's answer in a survey response: a value key or a value text.
/// </summary>
public class FormSurveyAnswer
{
    public int Id { get; set; }

    /// <summary>
    /// SendId is stored here as well as on the response, so answers can be read by send.
    /// </summary>
    public System.Guid ResponseId { get; set; }

    public int SendId { get; set; }

    public string FieldKey { get; set; } = "";

    /// <summary>
    /// Either ValueKey or ValueText carries the answer, depending on the field.
    /// </summary>
    public string ValueKey { get; set; }

    public string ValueText { get; set; }
}
