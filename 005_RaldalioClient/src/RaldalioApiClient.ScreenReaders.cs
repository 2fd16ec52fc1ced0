using Raldalio.Application.DTOs.Screens;
using Raldalio.Application.DTOs.Users;

namespace Raldalio.Client;

// Per-part readers over one screen bundle: each part is turned into the
// response its own route would have given, and the client's existing readers
// decode it.
public partial class RaldalioApiClient
{
    /// <summary>
    /// Reads the part as if its route had answered, through the same unwrapping as a direct call.
    /// </summary>
    internal Task<T> ReadPartAsync<T>(ScreenPartDto part, string failure)
        => this.UnwrapApiResponseAsync<T>(AsResponse(part), failure);

    /// <summary>A part holding a user's detail.</summary>
    internal Task<UserDetailDto> ReadUserPartAsync(ScreenPartDto part)
        => DecodeUserByIdAsync(AsResponse(part));

    /// <summary>
    /// A list part whose failure does not fail the read.
    /// </summary>
    internal Task<List<T>> ReadOptionalListPartAsync<T>(ScreenPartDto part)
        => this.DecodeOptionalListAsync<T>(AsResponse(part), part.Route, false);

    // The Up next pins part.
    internal Task<IReadOnlyList<string>> ReadPinsPartAsync(ScreenPartDto part)
        => ReadPinsAsync(AsResponse(part), "Failed to read your Up next pins");
}
