namespace Raldalio.Core.Entities.Tenant.Consents;

/// <summary>What a client consent records.</summary>
public enum ConsentKind
{
    Self,
    ParentOrGuardian,
    AgencyRepresentative,
    MediaUse,
    Wish,
    Restriction,
    /// <summary>A consent the organisation requires that the client has not accepted.</summary>
    MandatoryUnaccepted,
}
