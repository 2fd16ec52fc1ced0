/*
 * Builds the body and device-request record for signed computer set-up, sign-in, renewal and
 * removal calls, each a POST to its own route. Every factory goes through Prepare, which
 * serializes the body to JSON once, normalises the signing time to UTC and passes both to
 * DeviceRequest.Create with the nonce and id. ToSign and Digest expose the canonical text and
 * digest of that request. Signed then pairs the same body bytes with the nonce, formatted time and
 * Base64 signature.
 */
using System.Text;
using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Client.Offline;
using Raldalio.Core;
using Raldalio.Core.Offline.Sealing;

namespace Raldalio.Client;

public sealed class ComputerSignedRequest
{
    private ComputerSignedRequest(byte[] body, DeviceRequest request)
    {
        Body = body;
        Request = request;
    }

    public byte[] Body { get; }

    public DeviceRequest Request { get; }

    /// <summary>
    /// UTF-8 bytes of the canonical request text, rebuilt on every read.
    /// </summary>
    public byte[] ToSign => Encoding.UTF8.GetBytes(Request.Canonical);

    public byte[] Digest => Request.Digest();

    public static ComputerSignedRequest SetUp(Guid id, string nonce, ComputerSetUpRequest body, DateTime signedAtUtc)
        => Prepare(ComputerSignInRoutes.SetUp(id), id, nonce, body, signedAtUtc);

    public static ComputerSignedRequest SignIn(Guid id, string nonce, ComputerSignInRequest body, DateTime signedAtUtc)
        => Prepare(ComputerSignInRoutes.SignIn(id), id, nonce, body, signedAtUtc);

    /// <summary>
    /// Renew and Remove serialize an empty request object, so they still carry JSON body bytes.
    /// </summary>
    public static ComputerSignedRequest Renew(Guid id, string nonce, DateTime signedAtUtc)
        => Prepare(ComputerSignInRoutes.Renew(id), id, nonce, new ComputerEmptyRequest(), signedAtUtc);

    public static ComputerSignedRequest Remove(Guid id, string nonce, DateTime signedAtUtc)
        => Prepare(ComputerSignInRoutes.Remove(id), id, nonce, new ComputerEmptyRequest(), signedAtUtc);

    /// <summary>
    /// Nonce and time are read back from Request, so they match the values inside the canonical
    /// form.
    /// </summary>
    public PhoneSignedBody Signed(ReadOnlySpan<byte> signature)
        => new PhoneSignedBody(
            Body,
            new DeviceRequestSignature(Request.Nonce, DeviceRequest.FormatTime(Request.TimeUtc), Convert.ToBase64String(signature)));

    private static ComputerSignedRequest Prepare<T>(string path, Guid id, string nonce, T body, DateTime signedAtUtc)
    {
        // The same bytes become both the sent body and the input to DeviceRequest.Create.
        var bytes = JsonSerializer.SerializeToUtf8Bytes(body, Json);
        // A Local or Unspecified value goes through ToUniversalTime, which treats Unspecified as
        // local time; a Utc value is kept as it is.
        var utc = signedAtUtc.Kind == DateTimeKind.Utc ? signedAtUtc : signedAtUtc.ToUniversalTime();
        return new ComputerSignedRequest(bytes, DeviceRequest.Create("POST", path, nonce, bytes, id, utc));
    }

    /// <summary>
    /// Web defaults give camelCase names and case-insensitive property matching.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
}
