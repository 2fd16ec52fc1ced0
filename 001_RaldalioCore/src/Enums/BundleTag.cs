namespace Raldalio.Core.Enums;

/// <summary>What a permission bundle gives.</summary>
public enum BundleTag
{
    View,
    Edit,
    Manage,
}
