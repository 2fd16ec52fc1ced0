/*
 * Sends one email through Microsoft Graph's sendMail endpoint from the linked mailbox, and reports
 * whether that mailbox can send. CheckAsync and SendAsync both ask the mailbox for a send token
 * first, and turn a missing link, a null token or an InvalidOperationException into a message
 * rather than an exception. SendAsync builds the JSON body once with Message and Attachment. It
 * posts the body with a bearer token on a static HttpClient shared by every instance, and retries
 * once after a 429. Any other refusal goes through ProblemAsync, which maps the status and Graph
 * error code to one sentence.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using EvtaRel.UI.Services;
using Microsoft.Extensions.Logging;

namespace EvtaRel.Hybrid;

public sealed class GraphOutlookMail(IMicrosoftMailbox mailbox, ILogger<GraphOutlookMail> logger) : IOutlookMail
{
    private const string SendMail = "https://graph.microsoft.com/v1.0/me/sendMail";

    /// <summary>One shared client: building one per send leaves sockets in TIME_WAIT.</summary>
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(60) };

    /// <summary>
    /// True for any link state but None, an expired link included; only CheckAsync finds out
    /// whether a token can still be had.
    /// </summary>
    public bool Present => mailbox.Link.State != MailboxState.None;

    public async Task<OutlookReady> CheckAsync()
    {
        if (mailbox.Link.State == MailboxState.None)
            return new OutlookReady([], "Link your Microsoft account first, in Settings › Linked accounts.");
        try
        {
            if (await mailbox.SendTokenAsync() is null)
                return new OutlookReady([], MailboxWords.ExpiredProblem(mailbox.Link.ExpiredAt));
        }
        catch (InvalidOperationException e)
        {
            return new OutlookReady([], e.Message);
        }
        // On success the ready list holds the linked address, or an empty string when the link has
        // none.
        return new OutlookReady([mailbox.Link.Address ?? ""], null);
    }

    public async Task<OutlookSendResult> SendAsync(OutlookEmail email)
    {
        string? token;
        try { token = await mailbox.SendTokenAsync(); }
        catch (InvalidOperationException e)
        {
            return new OutlookSendResult(false, null, e.Message);
        }
        if (token is null)
            return new OutlookSendResult(false, null, MailboxWords.ExpiredProblem(mailbox.Link.ExpiredAt));

        // Serialized once, outside the loop, so a retry posts the same body; the request and its
        // content are rebuilt each pass because an HttpRequestMessage cannot be sent twice.
        var body = Message(email).ToJsonString();
        // Only attempt 0 may retry, so at most two posts are made.
        for (var attempt = 0; ; attempt++)
        {
            using var request = new HttpRequestMessage(HttpMethod.Post, SendMail)
            {
                Content = new StringContent(body, Encoding.UTF8, "application/json"),
            };
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            HttpResponseMessage response;
            // Hitting the shared client's 60-second timeout surfaces as TaskCanceledException and
            // gets the same unreachable message as a network failure.
            try { response = await Http.SendAsync(request); }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException)
            { return new OutlookSendResult(false, null, "Microsoft could not be reached. Check the connection and try again."); }

            using (response)
            {
                if (response.IsSuccessStatusCode)
                    return new OutlookSendResult(true, mailbox.Link.Address, null);
                // Microsoft caps sending and asks for a wait: one automatic retry, waiting at most a
                // minute, then the problem is named as any other.
                if (response.StatusCode == System.Net.HttpStatusCode.TooManyRequests && attempt == 0)
                {
                    // Only a Retry-After given as a delta is used; a date form or no header gives
                    // 30 seconds. Example: Retry-After 120 is cut to 60 seconds below, while
                    // Retry-After 5 waits 5.
                    var wait = response.Headers.RetryAfter?.Delta ?? TimeSpan.FromSeconds(30);
                    await Task.Delay(wait > TimeSpan.FromSeconds(60) ? TimeSpan.FromSeconds(60) : wait);
                    continue;
                }
                // A second 429 also ends here, since attempt is then 1.
                var problem = await ProblemAsync(response);
                logger.LogWarning("Graph sendMail refused a copy: {Status} {Problem}",
                    (int)response.StatusCode, problem);
                return new OutlookSendResult(false, null, problem);
            }
        }
    }

    /// <summary>Reads Graph's error document into one sentence. Where no fixed sentence fits,
    /// the service's own message travels with it.</summary>
    private async Task<string> ProblemAsync(HttpResponseMessage response)
    {
        string? code = null;
        string? message = null;
        try
        {
            // A body that is not JSON leaves code and message null through the catch below. A
            // non-string code also throws, as InvalidOperationException from GetValue, and is
            // caught the same way.
            var error = JsonNode.Parse(await response.Content.ReadAsStringAsync())?["error"];
            code = error?["code"]?.GetValue<string>();
            message = error?["message"]?.GetValue<string>();
        }
        catch (Exception e) when (e is JsonException or InvalidOperationException)
        { }

        // Status 413 is matched before the size error codes, which catch size refusals sent under
        // any other status, and both come before 401 and 403. Example: a 400 with code
        // ErrorMessageSizeExceeded gives the too-large sentence, while a 400 with message "Invalid
        // recipient." gives "Microsoft refused this email: Invalid recipient." with a single final
        // dot.
        return response.StatusCode switch
        {
            System.Net.HttpStatusCode.TooManyRequests =>
                "Microsoft is holding back how fast this mailbox sends. Wait a minute, then send the rest.",
            System.Net.HttpStatusCode.RequestEntityTooLarge =>
                "Microsoft refused this email as too large to send from your mailbox. Take a file off the letter, or send it from your organisation.",
            _ when code is "ErrorMessageSizeExceeded" or "RequestBodyTooLarge" =>
                "Microsoft refused this email as too large to send from your mailbox. Take a file off the letter, or send it from your organisation.",
            System.Net.HttpStatusCode.Unauthorized =>
                MailboxWords.ExpiredProblem(mailbox.Link.ExpiredAt),
            System.Net.HttpStatusCode.Forbidden =>
                "Microsoft would not let Raldalio send from this mailbox. Ask your IT administrator.",
            _ => "Microsoft refused this email" + (message is { Length: > 0 } ? ": " + message.TrimEnd('.') : "") + ".",
        };
    }

    /// <summary>The Graph sendMail body for an <see cref="OutlookEmail"/>: inline images and
    /// attachments as file attachments, and a copy saved to Sent Items.</summary>
    private static JsonObject Message(OutlookEmail email)
    {
        var attachments = new JsonArray();
        // Inline images go first, then ordinary attachments, all in one array.
        foreach (var file in email.Inline)
            attachments.Add(Attachment(file, inline: true));
        foreach (var file in email.Attachments)
            attachments.Add(Attachment(file, inline: false));
        // The message goes to the single address in email.To, with the body sent as HTML.
        return new JsonObject
        {
            ["message"] = new JsonObject
            {
                ["subject"] = email.Subject,
                ["body"] = new JsonObject { ["contentType"] = "HTML", ["content"] = email.Html },
                ["toRecipients"] = new JsonArray
                {
                    new JsonObject { ["emailAddress"] = new JsonObject { ["address"] = email.To } },
                },
                ["attachments"] = attachments,
            },
            ["saveToSentItems"] = true,
        };
    }

    private static JsonObject Attachment(OutlookFile file, bool inline)
    {
        var node = new JsonObject
        {
            ["@odata.type"] = "#microsoft.graph.fileAttachment",
            ["name"] = file.FileName,
            ["contentType"] = ContentType(file.FileName),
            ["contentBytes"] = Convert.ToBase64String(file.Content),
            ["isInline"] = inline,
        };
        // contentId is set only for inline files with a non-empty id, so that cid references in
        // the HTML can find them; without one the file is still attached and marked inline.
        if (inline && file.ContentId is { Length: > 0 } id)
            node["contentId"] = id;
        return node;
    }

    /// <summary>The content type for a file by its extension; anything unknown goes as
    /// application/octet-stream.</summary>
    private static string ContentType(string fileName) => Path.GetExtension(fileName).ToLowerInvariant() switch
    {
        ".png" => "image/png",
        ".jpg" or ".jpeg" => "image/jpeg",
        ".gif" => "image/gif",
        ".webp" => "image/webp",
        ".svg" => "image/svg+xml",
        ".pdf" => "application/pdf",
        ".doc" => "application/msword",
        ".docx" => "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
        ".xls" => "application/vnd.ms-excel",
        ".xlsx" => "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        ".txt" => "text/plain",
        _ => "application/octet-stream",
    };
}
