namespace Raldalio.Core.People;

/// <summary>
/// Who a client-login address belongs to (3F.2): the client's own login, a
/// family member's, or a contractor's (D69.2, D69.4). All three wear the
/// client face; the kind only decides which tick set they carry and which
/// client state they may be offered on (D69.4.3).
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
    /// client identity the central register gave a person (D81.4) and certified
    /// at first use (Part 5 stage 5C.2).
    /// </summary>
    Client = 4
}
