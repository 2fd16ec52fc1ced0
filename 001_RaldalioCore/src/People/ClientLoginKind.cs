namespace Raldalio.Core.People;

/// <summary>
/// Who a client-login address belongs to: the client's own login, a
/// family member's, or a contractor's. All three wear the
/// client face; the kind only decides which tick set they carry and which
/// client state they may be offered on.
/// </summary>
public enum ClientLoginKind : byte
{
    /// <summary>A primary person — a staff login wearing the client face.</summary>
    Primary = 1,

    /// <summary>A family member of a client.</summary>
    Family = 2,

    /// <summary>A contractor, whose ticks are invoice-sending and seeing the address.</summary>
    Contractor = 3,

    /// <summary>
    /// The client's own login — a person investigated on the portal, or a
    /// client identity the central register gave a person and certified
    /// at first use.
    /// </summary>
    Client = 4
}
