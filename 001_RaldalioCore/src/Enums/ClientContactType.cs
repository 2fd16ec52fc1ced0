namespace Raldalio.Core.Enums;

/// <summary>Whether a contact is an informal contact person or a professional.</summary>
public enum ClientContactType
{
    Informal,
    Professional,
}
