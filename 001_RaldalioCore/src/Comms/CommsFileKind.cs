namespace Raldalio.Core.Comms;

/// <summary>What kind of file a comms file is.</summary>
public enum CommsFileKind
{
    Attachment,
    Image,
    SignatureImage,
}
