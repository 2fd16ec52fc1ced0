namespace Raldalio.Core.Mail;

using System;
using System.Collections.Generic;

/// <summary>One piece of a mail message's text: plain text, or a website address it shows.</summary>
public readonly record struct MailTextPiece(string Text, Uri? Address);

/// <summary>
///     Finds the website addresses a mail message shows. The scan that picks an address out of the
///     running text lives here and nowhere else, so a safety control that depends on it can be
///     asserted once.
/// </summary>
public static class MailWebAddresses {
    /// <summary>The longest address shown. Beyond it the text stays text.</summary>
    public const int MaxLength = 2048;

    private const string Http = "http://";
    private const string Https = "https://";

    /// <summary>Take the address shown at its place; leave the text around it.</summary>
    public static IReadOnlyList<MailTextPiece> Split(string text) {
        // An empty or null text gives no pieces at all, not one empty text piece.
        if (string.IsNullOrEmpty(text)) {
            return Array.Empty<MailTextPiece>();
        }
        var pieces = new List<MailTextPiece>();
        var from = 0;
        var at = 0;
        while (at < text.Length) {
            if (!StartsAddress(text, at)) {
                at++;
                continue;
            }
            var end = RunEnd(text, at);
            var shown = TrimmedEnd(text, at, end);
            if (AddressOf(text, at, shown) is { } address) {
                // Text before the address becomes its own piece only when there is some, so two
                // addresses apart by one space give text, address, text, address.
                if (at > from) {
                    pieces.Add(new MailTextPiece(text[from..at], null));
                }
                pieces.Add(new MailTextPiece(text[at..shown], address));
                // Marks trimmed off the end start the next text piece, so no character of the
                // message is ever dropped.
                from = shown;
            }
            at = end;
        }
        if (from < text.Length) {
            pieces.Add(new MailTextPiece(text[from..], null));
        }
        return pieces;
    }

    /// <summary>The shown address under the name every function in the world uses.</summary>
    public static string ShownHost(Uri address) => address.IdnHost;

    /// <summary>
    ///     Whether what is shown is not what is in the address. In the address the words are a
    ///     punycode <c>xn--</c> and any raw character the user never typed: the two things an
    ///     impersonation hides behind.
    /// </summary>
    public static bool Disguised(Uri address) {
        var raw = address.Host;
        for (var i = 0; i < raw.Length; i++) {
            // Host keeps the Unicode form, so any character above 127 means the name is not plain
            // ASCII.
            if (raw[i] > 127) {
                return true;
            }
        }
        // A word that is already punycode is caught here even when Host shows it plainly.
        foreach (var word in address.IdnHost.Split('.')) {
            if (word.StartsWith("xn--", StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
        }
        return false;
    }

    private static bool StartsAddress(string text, int at) {
        if (!StartsWith(text, at, Http) && !StartsWith(text, at, Https)) {
            return false;
        }
        if (at == 0) {
            return true;
        }
        var before = text[at - 1];
        return char.IsWhiteSpace(before) || before is '"' or '\'' or '(' or '<' or '[' or '{' or '‘' or '“';
    }

    private static bool StartsWith(string text, int at, string start) =>
        string.Compare(text, at, start, 0, start.Length, StringComparison.OrdinalIgnoreCase) == 0;

    /// <summary>Where a run of address characters ends; it may reach to the end of the text.</summary>
    private static int RunEnd(string text, int from) {
        var at = from;
        while (at < text.Length) {
            var ch = text[at];
            if (char.IsWhiteSpace(ch) || ch is '"' or '<' or '>' or '“' or '”') {
                break;
            }
            at++;
        }
        return at;
    }

    /// <summary>What the user read as the end of the address: trailing marks and unmatched closing brackets are left off.</summary>
    private static int TrimmedEnd(string text, int from, int end) {
        while (end > from) {
            var last = text[end - 1];
            if (last is '"' or '\'' or '’' or '”' or ',' or '.' or ':' or ';' or '?' or '!') {
                end--;
                continue;
            }
            var opener = last switch {
                ')' => '(',
                ']' => '[',
                '}' => '{',
                _ => '\0',
            };
            if (opener == '\0') {
                break;
            }
            var open = 0;
            var shut = 0;
            for (var at = from; at < end; at++) {
                if (text[at] == opener) {
                    open++;
                } else if (text[at] == last) {
                    shut++;
                }
            }
            if (shut <= open) {
                break;
            }
            end--;
        }
        return end;
    }

    /// <summary>The address it is: absolute, web only, with a host, and not so long.</summary>
    private static Uri? AddressOf(string text, int from, int end) {
        var length = end - from;
        // Anything longer than MaxLength is left as text rather than cut short.
        if (length <= 0 || length > MaxLength) {
            return null;
        }
        // No character the eye cannot see is ever part of one of these addresses, however a
        // string got hold of it.
        for (var at = from; at < end; at++) {
            if (Unseen(text[at])) {
                return null;
            }
        }
        if (!Uri.TryCreate(text[from..end], UriKind.Absolute, out var uri)) {
            return null;
        }
        if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps) {
            return null;
        }
        // An address with no host, or with a user name written before the host, is not shown as one.
        if (uri.Host.Length == 0 || uri.UserInfo.Length > 0) {
            return null;
        }
        return uri;
    }

    /// <summary>A character that changes what is read and cannot be seen doing it.</summary>
    private static bool Unseen(char c) =>
        c is <= (char)31 or (char)127 or (char)1564 or >= (char)8203 and <= (char)8207 or
            >= (char)8234 and <= (char)8238 or (char)8288 or >= (char)8294 and <= (char)8297 or (char)65279;
}
