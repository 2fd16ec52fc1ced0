namespace Raldalio.Core.Agreements;

/// <summary>The next step an agreement waits on, in the order they are chased; the lowest is the furthest behind.</summary>
public enum AgreementChase
{
    NotPublished,
    NotSigned,
    ToFinalise,
    Draft = NotPublished,
    Unpublished = NotPublished,
    Published = NotSigned,
    Unsigned = NotSigned,
    BothSigned = ToFinalise,
    NotFinalised = ToFinalise
}
