namespace Raldalio.Core.Entities.Tenant.Visitors;

/// <summary>Whether a visitor is asked for a mobile number.</summary>
public enum VisitorMobileAsk
{
    Never,
    Optional,
    Required,
    Ask = Optional
}
