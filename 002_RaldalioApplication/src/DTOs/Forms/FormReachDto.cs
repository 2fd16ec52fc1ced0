namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Who will know about a confidential form if it is saved.
/// </summary>
/// <param name="Where">This holds what they would see, named.</param>
/// <param name="Who">This make who that is, as comma divided names.</param>
/// <param name="People">This make how many they are.</param>
public sealed record FormReachDto(string Where, string Who, int People);
