using System.Text.Json;
using Raldalio.Application.DTOs.Auth;
using Raldalio.Application.DTOs.Common;

namespace Raldalio.Client;

/// <summary>Reads one phone call's answer: the envelope the endpoint returned with its outcome code
/// beside it.</summary>
public static class PhoneCallReading
{
    /// <summary>The largest answer body a caller should read.</summary>
    public const int MaximumAnswer = 65536;

    /// <summary>
    /// The status code is checked before the body. A 2xx answer only counts as Done when its
    /// envelope says success and carries data; anything else in that range is NotChecked.
    /// </summary>
    public static PhoneCall<T> Read<T>(int status, ReadOnlySpan<byte> body, bool gatewayPage = false) where T : class
    {
        // A gateway page, a server error, a timeout or a throttle is not the endpoint's answer, even
        // when it carries a JSON body: its code is passed on, nothing else is concluded from it.
        if (gatewayPage || status >= 500 || (status is 408 or 429))
        {
            // The error code is read best-effort and is passed on only for logging or display. A
            // null body, or a body that is not an envelope, gives a null code.
            return PhoneCall<T>.NotChecked(status, Envelope(body)?.ErrorCode);
        }

        var envelope = Envelope(body);

        if (status is >= 200 and < 300)
        {
            return Value<T>(body) is { } value
                ? new PhoneCall<T>(PhoneCallEnding.Done, status, value, null, null)
                : PhoneCall<T>.NotChecked(status);
        }

        // A 4xx answer without an envelope, such as an HTML page or an empty body, is reported as
        // NotChecked, not Refused, because no refusal can be read from it.
        if (envelope is null)
        {
            return PhoneCall<T>.NotChecked(status);
        }

        // These codes are matched exactly and are case-sensitive. PIN_WRONG counts as a wrong PIN
        // only with a 401; with any other status it falls through, to NotChecked on a 404 and to
        // Refused otherwise.
        return envelope.ErrorCode switch
        {
            "PIN_WRONG" when status == 401 => new PhoneCall<T>(PhoneCallEnding.WrongPin, status,
                default, envelope.ErrorCode, envelope.Message, envelope.Data?.TriesLeft),
            "PHONE_WITHDRAWN" => new PhoneCall<T>(PhoneCallEnding.Withdrawn, status,
                default, envelope.ErrorCode, envelope.Message, Reason: envelope.Data?.Reason),
            "PHONE_UNKNOWN" => new PhoneCall<T>(PhoneCallEnding.Unknown, status,
                default, envelope.ErrorCode, envelope.Message),
            "DEVICE_NOT_CONFIRMED" or "TOO_OFTEN" or "CHECK_INCOMPLETE" => new PhoneCall<T>(PhoneCallEnding.NotChecked, status,
                default, envelope.ErrorCode, envelope.Message),
            _ when status == 404 => PhoneCall<T>.NotChecked(status, envelope.ErrorCode),
            _ => new PhoneCall<T>(PhoneCallEnding.Refused, status,
                default, envelope.ErrorCode, envelope.Message)
        };
    }

    /// <summary>The envelope alone, with a refusal's details when it carries them.</summary>
    private static ApiResponse<PhoneRefusalDto>? Envelope(ReadOnlySpan<byte> body)
    {
        if (body.IsEmpty)
        {
            return null;
        }

        try
        {
            // ToArray copies the span because the parse happens inside a try block. The size limit
            // is left to the caller, using MaximumAnswer.
            using var document = JsonDocument.Parse(body.ToArray());
            // Only a response envelope is read as one: any other object would otherwise deserialize
            // with defaults and read as a refusal.
            if (document.RootElement.ValueKind != JsonValueKind.Object ||
                (!document.RootElement.TryGetProperty("isSuccess", out _) &&
                 !document.RootElement.TryGetProperty("IsSuccess", out _)))
            {
                return null;
            }

            var envelope = JsonSerializer.Deserialize<ApiResponse<JsonElement>>(document.RootElement, JsonSerializerOptions.Web);

            if (envelope is null)
            {
                return null;
            }

            PhoneRefusalDto? reason = null;

            // The refusal details are only read from a failed envelope whose data is an object.
            // For a success, or data that is null or an array, the reason stays null.
            if (!envelope.IsSuccess && envelope.Data.ValueKind == JsonValueKind.Object)
            {
                reason = JsonSerializer.Deserialize<PhoneRefusalDto>(envelope.Data, JsonSerializerOptions.Web);
            }

            return new ApiResponse<PhoneRefusalDto>(envelope.IsSuccess, reason, envelope.Message, envelope.ErrorCode, envelope.CorrelationId);
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private static T? Value<T>(ReadOnlySpan<byte> body) where T : class
    {
        if (body.IsEmpty)
        {
            return null;
        }

        try
        {
            // Both a failed envelope and a successful one with null data give null, so the caller
            // reports them as NotChecked, not Done.
            return JsonSerializer.Deserialize<ApiResponse<T>>(body, JsonSerializerOptions.Web) is { IsSuccess: true, Data: { } value }
                ? value
                : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
