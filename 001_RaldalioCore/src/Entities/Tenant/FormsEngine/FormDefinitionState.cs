namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>Where a form design stands.</summary>
public enum FormDefinitionState
{
    Draft,
    Published,
    Retired,
}
