/*
 * Turns the rows of cells read from a provider's invoice PDF into a ClaimInvoicePdf holding the
 * reference, total, GST, service period, payee, client, tax and NHI numbers, contact details and
 * bank account. Parse first joins each row's cells into one text line with a two-space gutter, and
 * later steps split cells on that gutter again. A taxi ride printout is tried first and, when its
 * figures add up to the lone last figure, it is the whole result; otherwise a page that never says
 * "invoice" or "claim" is rejected. Each field then comes from an ordered chain of fallbacks, from
 * explicit labels down to looser layout guesses, some over the text lines and some over cell X
 * positions. The payee is settled before the client because the client searches drop any name that
 * agrees with the payee or with the caller's own names.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Raldalio.Core.Funding;

namespace Raldalio.Client.Import;

/// <summary>
/// What an invoice a provider sends says about itself - the proposed reference, the amount due, the
/// client and the provider's own contact and bank details.
/// </summary>
public static class ClaimInvoiceParser
{
    /// <summary>
    /// Which reading of an invoice produced what is kept, so a wrong reading is visible rather than
    /// silent.
    /// </summary>
    public const int Version = 3;

    /// <summary>
    /// Gives the version as a label; with Version 3 this reads "reader 3".
    /// </summary>
    public static string VersionName => $"reader {Version}";

    /// <summary>
    /// A taxi booking printout: each ride row is a booking number, a pick-up time and a fare, and the
    /// total stands alone on the last row.
    /// </summary>
    public const string TaxiChargeName = "TaxiCharge New Zealand Limited";

    private const string MonthName =
        @"(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|june?|july?|aug(?:ust)?|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)(?![a-z])\.?";

    // The longest service period taken from one invoice.
    private const int MaxPeriodDays = 92;

    // How far a cell may sit from a heading and still be read as under it.
    private const double SameColumn = 100d;

    /// <summary>
    /// Matches a whole tidied cell reading "client name", in any case; the reimbursement request
    /// reader takes its value from the row above.
    /// </summary>
    private static readonly Regex ClientCaption = new(@"(?i)^client\s+name$", RegexOptions.Compiled);
    private static readonly Regex ReferenceCaption = new(
        @"(?i)^reference\s+(?:number|no\.?)$", RegexOptions.Compiled);

    /// <summary>
    /// A cell that begins with a bracketed booking number of five to eight digits, such as
    /// "[1234567]", marks a ride row; the cells before it hold the passenger name.
    /// </summary>
    private static readonly Regex RideNumber = new(@"^\[\d{5,8}\]", RegexOptions.Compiled);
    /// <summary>
    /// A clock time with seconds followed by a weekday abbreviation, such as "14:05:00 Tue"; the
    /// ride's dates are looked for only in the text before where this starts.
    /// </summary>
    private static readonly Regex RideTime = new(
        @"\b\d{1,2}:\d{2}:\d{2}\s+(?:Mon|Tue|Wed|Thu|Fri|Sat|Sun)\b", RegexOptions.Compiled);
    /// <summary>
    /// Strips a card suffix written as "- TM card" or ": tm card" from the end of a passenger name.
    /// </summary>
    private static readonly Regex TaxiCardTail = new(
        @"(?i)\s*[-:]\s*tm\s+card$", RegexOptions.Compiled);
    /// <summary>
    /// The whole string must be a figure with no dollar sign: optional minus, comma thousands or
    /// plain digits, and at most two decimals. "1,234.50" and "35" match; "$35" and "12.345" do
    /// not.
    /// </summary>
    private static readonly Regex PlainFigure = new(
        @"^-?(?:\d{1,3}(?:,\d{3})+|\d+)(?:\.\d{1,2})?$", RegexOptions.Compiled);

    /// <summary>The private-use glyph slots some fonts put where punctuation belongs, and the
    /// full-width brackets, mapped back to the characters they are.</summary>
    private static readonly Dictionary<char, char> PrivateGlyphs = new()
    {
        ['\uE088'] = '-',
        ['\uE092'] = ':',
        ['\uE09D'] = '+',
        ['\uE081'] = '(',
        ['\uE082'] = ')',
        ['\uE0A4'] = '*',
        ['（'] = '(',
        ['）'] = ')',
    };

    /// <summary>
    /// A whole cell that heads the recipient block, such as "Bill to:", "Invoice to" or just "To";
    /// the lines above the first one are treated as the issuer's.
    /// </summary>
    private static readonly Regex RecipientHeading = new(
        @"(?i)^(?:bill(?:ed)?\s*to|invoice\s*to|charge\s*to|sold\s*to|to)\s*[:\-]?$",
        RegexOptions.Compiled);
    /// <summary>
    /// Finds an address with a local part, an at sign, a domain and a top-level part of at least
    /// two letters.
    /// </summary>
    private static readonly Regex EmailPattern = new(
        @"[A-Za-z0-9._%+\-]+@[A-Za-z0-9.\-]+\.[A-Za-z]{2,}", RegexOptions.Compiled);

    // New Zealand mobiles: 02x, or +64 2x / 64 2x.
    private static readonly Regex MobilePattern = new(
        @"(?<![\d\-+])(?:\+?64\s?|0)2\d(?:[ \-]?\d){6,8}(?![\d\-])", RegexOptions.Compiled);
    /// <summary>
    /// Matches a leading +64 or 64 country code so LocalForm can replace it with a single 0.
    /// </summary>
    private static readonly Regex CountryCode = new(@"^\+?64\s?", RegexOptions.Compiled);
    /// <summary>
    /// A line carrying one of these words is searched for a mobile number before any other line.
    /// </summary>
    private static readonly Regex MobileLabel = new(@"(?i)\b(mobile|mob|cell|txt|text)\b", RegexOptions.Compiled);

    // NN-NNNN-NNNNNNN-NN, with hyphen or space grouping, as NZ providers print their account
    // number.
    private static readonly Regex BankAccountPattern = new(
        @"(?<![\d\-])\d{2}[\- ]\d{4}[\- ]\d{7}[\- ]\d{2,3}(?![\d\-])", RegexOptions.Compiled);
    /// <summary>
    /// Captures at least three characters after an account-name label; FindLabelled then keeps only
    /// the text up to the first two-space gutter.
    /// </summary>
    private static readonly Regex AccountNameLabel = new(
        @"(?i)\b(?:account\s*name|a/c\s*name|account\s*holder|name\s+of\s+(?:bank\s+)?account)\s*[:\-]?\s+(.{3,})",
        RegexOptions.Compiled);
    /// <summary>
    /// Captures at least five characters after an address label, which FindAddress returns tidied.
    /// </summary>
    private static readonly Regex AddressLabel = new(
        @"(?i)\baddress\s*[:\-]?\s+(.{5,})", RegexOptions.Compiled);
    // Line one of a street: a number, an optional flat, a name.
    private static readonly Regex StreetLine = new(
        @"^\d+[A-Za-z]?(?:/\d+[A-Za-z]?)?\s+[A-Za-z][A-Za-z'\-\.]*(?:\s+[A-Za-z0-9'\-\.,]+){1,8}$",
        RegexOptions.Compiled);

    // IRD and GST numbers, with or without the label.
    private static readonly Regex TaxNumberLabel = new(
        @"(?i)\b(?:GST|IRD)\s*(?:reg(?:istration)?\.?|number|no\.?|num\.?|#)?\s*[:.\-]?\s*(\d[\d\s\-_]{6,}\d)",
        RegexOptions.Compiled);
    /// <summary>
    /// Hyphen-grouped as 2 or 3 digits, then 3, then 3, with no digit or hyphen on either side, so
    /// a hyphenated bank account number does not yield one.
    /// </summary>
    private static readonly Regex BareTaxNumber = new(
        @"(?<![\d\-])\d{2,3}-\d{3}-\d{3}(?![\d\-])", RegexOptions.Compiled);
    /// <summary>
    /// A cell holding only a GST or IRD caption, with dotted forms like "G.S.T." allowed; the
    /// number is looked for in the two rows under it.
    /// </summary>
    private static readonly Regex TaxNumberHeading = new(
        @"(?i)^(?:g\.?\s?s\.?\s?t\.?|ird)\s*(?:reg(?:istration)?\.?|number|no\.?|num\.?|#)?\s*[:.\-]?$",
        RegexOptions.Compiled);
    private static readonly Regex NhiLabel = new(
        @"(?i)\bNHI\s*(?:number|no\.?|num\.?|#)?\s*[:.\-]?\s*([A-HJ-NP-Z]{3}\s?\d{2}[\dA-HJ-NP-Z]\d)\b",
        RegexOptions.Compiled);

    // The invoice's own number.
    private static readonly Regex InvoiceNumberLabel = new(
        @"(?i)(?<![a-z])inv(?:oice)?\.?\s*(?:number|num\.?|no\.?|#)\s*[:\-]?\s*([A-Z0-9][A-Z0-9\-/]*)",
        RegexOptions.Compiled);
    /// <summary>
    /// "Invoice" followed by a value of at least three characters; it ranks below the explicit
    /// invoice-number label in FindReference.
    /// </summary>
    private static readonly Regex InvoiceWordLabel = new(
        @"(?i)\binvoice\s*[:\-]?\s+([A-Z0-9][A-Z0-9\-/]{2,})", RegexOptions.Compiled);
    /// <summary>
    /// "Reference" followed by a value of at least three characters; as with the other labels, the
    /// value only counts if it contains a digit.
    /// </summary>
    private static readonly Regex ReferenceLabel = new(
        @"(?i)\breference\s*[:\-]?\s+([A-Z0-9][A-Z0-9\-/]{2,})", RegexOptions.Compiled);

    // A caption that has the figure under it rather than beside it.
    private static readonly Regex InvoiceNumberHeader = new(
        @"(?i)^(?:tax\s+)?inv(?:oice)?\.?\s*(?:number|no\.?|num\.?|#)\s*[:\-]?$", RegexOptions.Compiled);
    /// <summary>
    /// A whole cell such as "Our ref", "Your Reference No." or "Reference:", with the value under
    /// it rather than beside it.
    /// </summary>
    private static readonly Regex ReferenceHeader = new(
        @"(?i)^(?:our|your)?\s*(?:reference|ref)\s*(?:number|no\.?|#)?\s*[:\-]?$", RegexOptions.Compiled);
    /// <summary>
    /// A cell that is only the title "Invoice" or "Tax Invoice"; a reference is looked for in the
    /// rows under it as a late fallback.
    /// </summary>
    private static readonly Regex InvoiceTitleHeader = new(
        @"(?i)^(?:tax\s+)?invoice\s*[:\-]?$", RegexOptions.Compiled);

    // A letterhead's own pattern for a reference number: letters, a hyphen, then more.
    private static readonly Regex BareReference = new(
        @"\b[A-Z]{2,5}-[A-Z0-9]{3,}\b", RegexOptions.Compiled);

    // Dollar amounts, with or without the sign.
    private static readonly Regex Money = new(
        @"\$\s*(-?(?:\d{1,3}(?:,\d{3})+|\d+)(?:\.\d{1,2})?)(?![\d])|(?<![\d.])(-?\d{1,3}(?:,\d{3})*\.\d{2})(?![\d.])",
        RegexOptions.Compiled);

    // "Total: 481" with no cents or dollar sign: only when the word is written this way, and
    // refused when a count word stands anywhere on the line.
    private static readonly Regex BareTrailingFigure = new(
        @"(?i)^\s*(?:grand\s+|invoice\s+)?total(?:\s+(?:amount|due|payable|invoice))?\s*[:\-]?\s*(\d{1,3}(?:,\d{3})+|\d{2,})\s*$",
        RegexOptions.Compiled);
    /// <summary>
    /// When a total line carries no money figure and one of these count words appears, its bare
    /// number is not taken as the total, so "Total hours 12" gives no amount.
    /// </summary>
    private static readonly Regex CountedIn = new(
        @"(?i)\b(?:hours?|hrs?|km|kms|kilometres?|qty|quantity|units?|sessions?|days?|weeks?)\b",
        RegexOptions.Compiled);
    /// <summary>
    /// "Total" followed directly by a count word; FindTotal skips such a line unless it also holds
    /// a dollar sign.
    /// </summary>
    private static readonly Regex CountTotal = new(
        @"(?i)\btotal\s+(?:hours?|hrs?|km|kms|kilometres?|qty|quantity|units?|sessions?|days?|weeks?)\b",
        RegexOptions.Compiled);

    // Statements of why there is no GST. Checked before anything else about GST.
    private static readonly Regex NoGst = new(
        @"(?i)\b(?:no\s+gst|gst\s+exempt|exempt\s+from\s+gst|not\s+(?:gst\s+)?registered(?:\s+for\s+gst)?|zero[\s\-]?rated|gst\s+not\s+(?:charged|applicable)|gst\s*[:\-]?\s*nil)\b",
        RegexOptions.Compiled);
    // A tax line, but not the heading of a tax invoice.
    private static readonly Regex TaxLine = new(@"(?i)\b(?:sales\s+)?tax\b(?!\s+invoice)", RegexOptions.Compiled);

    // Dates written in full. Slash dates are day-first, which is how New Zealand writes them; ISO
    // dates are accepted too.
    private static readonly Regex DatePattern = new(
        @"\b\d{1,2}/\d{1,2}/\d{2,4}\b|\b\d{4}-\d{2}-\d{2}\b|\b\d{1,2}-\d{1,2}-\d{4}\b|\b\d{1,2}\.\d{1,2}\.\d{2,4}\b|\b\d{1,2}(?:st|nd|rd|th)?\s+(?:of\s+)?(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|june?|july?|aug(?:ust)?|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)(?![a-z])\.?,?\s+\d{4}\b|\b(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|june?|july?|aug(?:ust)?|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)(?![a-z])\.?\s+\d{1,2}(?:st|nd|rd|th)?,?\s+\d{4}\b",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);
    /// <summary>
    /// Day-first slash formats, so "03/04/2024" parses as 3 April 2024; two-digit years follow the
    /// invariant culture's calendar rule for expanding them.
    /// </summary>
    private static readonly string[] SlashFormats = { "d/M/yyyy", "d/M/yy" };
    /// <summary>
    /// Dash dates are either ISO year-first or day-first with a four-digit year, matching the two
    /// dash shapes DatePattern accepts.
    /// </summary>
    private static readonly string[] DashFormats = { "yyyy-MM-dd", "d-M-yyyy" };
    /// <summary>
    /// Dotted dates are day-first, as "3.4.2024" for 3 April.
    /// </summary>
    private static readonly string[] DotFormats = { "d.M.yyyy", "d.M.yy" };
    /// <summary>
    /// Applied after ParseDate removes ordinals, "of", commas and dots, so "3rd of March, 2024" is
    /// tried as "3 March 2024" and "Mar. 3, 2024" as "Mar 3 2024".
    /// </summary>
    private static readonly string[] WordFormats = { "d MMM yyyy", "d MMMM yyyy", "MMM d yyyy", "MMMM d yyyy" };
    /// <summary>
    /// "w/e" is captured in the week group, so it counts as a seven-day week; only a fortnight
    /// group gives fourteen days.
    /// </summary>
    private static readonly Regex PeriodEnding = new(
        @"(?i)\b(?:(?<week>week)\s+(?:ending|ended)|(?<fortnight>fortnight)\s+(?:ending|ended)|(?<week>w/e))\b",
        RegexOptions.Compiled);

    // What may stand between two dates that make a range.
    private static readonly Regex RangeWord = new(@"(?i)^\s*(?:to|-|–|until|till|through)\s*$", RegexOptions.Compiled);
    /// <summary>
    /// A line that starts with a service-dates label ending in a colon; on such a line even a
    /// single date is taken as the whole period.
    /// </summary>
    private static readonly Regex ServiceDatesLabel = new(
        @"(?i)^\s*(?:service\s+dates?|dates?\s*(?:\(s\))?\s+of\s+service|dates)\s*:", RegexOptions.Compiled);
    /// <summary>
    /// A start-or-from word and later an end, to or finish word on the same line; as the line above
    /// a line of dates, it lets that line be read as a range without a range word.
    /// </summary>
    private static readonly Regex StartEndHeading = new(
        @"(?i)\b(?:start|from)(?:\s+date)?\b.*\b(?:end|to|finish)(?:\s+date)?\b", RegexOptions.Compiled);

    // A start or end label with its date: the label must end in a colon or be followed by a
    // gutter of spaces.
    private static readonly Regex StartLabel = new(
        @"(?i)^\s*(?:[a-z]+\s+){0,2}?(?:start(?:ing)?|from|commenc\w*|begin\w*)(?:\s+date)?\s*[:\-]|^\s*(?:[a-z]+\s+)?(?:start|from|commenc\w*)\s+date\s{2,}",
        RegexOptions.Compiled);
    /// <summary>
    /// Mirrors the start label: the end word must be followed by a colon or hyphen, or by "date"
    /// and a gutter of two or more spaces.
    /// </summary>
    private static readonly Regex EndLabel = new(
        @"(?i)^\s*(?:[a-z]+\s+){0,2}?(?:end(?:ing)?|to|until|finish\w*)(?:\s+date)?\s*[:\-]|^\s*(?:[a-z]+\s+)?(?:end|to|finish\w*)\s+date\s{2,}",
        RegexOptions.Compiled);
    /// <summary>
    /// A line with one of these words has its dates counted as the document's own, unless it also
    /// names the service dates.
    /// </summary>
    private static readonly Regex DocumentDateWord = new(
        @"(?i)\b(?:dated?|due|issued?|generated|submitted|signed|printed|paid|payments?|received|dob|birth|expir\w*|valid|evaluation|as\s+of|effective)\b",
        RegexOptions.Compiled);
    // A heading whose dates, on the lines under it, are the document's rather than the service's.
    private static readonly Regex DocumentDateHeading = new(
        @"(?i)\b(?:due|issued?|payments?|paid|received|invoice\s+date|statement\s+date)\b",
        RegexOptions.Compiled);
    // "Date of service(s)" and "Service date(s)" name the service even beside a document word.
    private static readonly Regex ServiceDateWords = new(
        @"(?i)\bdates?\s+of\s+service\b|\bservice\s+dates?\b", RegexOptions.Compiled);

    // An invoice's own date, beside its label or under its heading.
    private static readonly Regex InvoiceDateLabel = new(
        @"(?i)(?:^|\s{2})(?:tax\s+)?(?:invoice|issue)\s+date\s*[:\-]?\s+", RegexOptions.Compiled);
    /// <summary>
    /// A whole cell that is only an invoice-date or issue-date caption; the date is read from the
    /// cell under it.
    /// </summary>
    private static readonly Regex InvoiceDateHeading = new(
        @"(?i)^(?:tax\s+)?(?:invoice|issue)\s+date\s*:?$", RegexOptions.Compiled);
    /// <summary>
    /// A plain "Date" label, at the start of a line or after a two-space gutter; it is tried last
    /// for the invoice date.
    /// </summary>
    private static readonly Regex BareDateLabel = new(@"(?i)(?:^|\s{2})date\s*[:\-]?\s+", RegexOptions.Compiled);
    // What a follow-up invoice says about the next visit, which is not what it was charged for.
    private static readonly Regex Booking = new(
        @"(?i)\b(?:next|scheduled|upcoming|booked|booking)\b", RegexOptions.Compiled);
    // A date running onto the next line - the day, then the month and year.
    private static readonly Regex DayAtEnd = new(@"\b\d{1,2}(?:st|nd|rd|th)?$", RegexOptions.Compiled);
    /// <summary>
    /// The rest of a date split across lines: a whole cell holding only a month name and a
    /// four-digit year.
    /// </summary>
    private static readonly Regex MonthYearAlone = new(
        @"(?i)^(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|june?|july?|aug(?:ust)?|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)(?![a-z])\.?,?\s+\d{4}$",
        RegexOptions.Compiled);
    /// <summary>
    /// A line naming both "invoice" and "date" in either order; when it holds no date, the lines
    /// under it are treated as document dates.
    /// </summary>
    private static readonly Regex InvoiceAndDateHeading = new(
        @"(?i)\binvoice\b.*\bdate\b|\bdate\b.*\binvoice\b", RegexOptions.Compiled);

    // A day and a month with no year; the page's own year completes it.
    private static readonly Regex PartialDatePattern = new(
        @"\b(?<d>\d{1,2})(?:st|nd|rd|th)?[\s\-/]+(?:of\s+)?" +
        @"(?<m>(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|june?|july?|aug(?:ust)?" +
        @"|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)(?![a-z])\.?)(?![a-z])(?!,?\s+\d{4})" +
        @"|\b(?<d>\d{2})/(?<n>\d{2})\b(?![/\d])" +
        // A day and month followed by a colon, as a label naming the week worked.
        @"|\b(?<d>\d{1,2})/(?<n>\d{1,2})(?=:)",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    // A range of days in one month. A year is optional on the end; the page's year stands in for
    // it when it is missing.
    private static readonly Regex DayRange = new(
        @"(?i)\b(?<a>\d{1,2})(?:st|nd|rd|th)?\s*(?:-|–|to)\s*(?<b>\d{1,2})(?:st|nd|rd|th)?\s+(?:of\s+)?(?<m>(?:jan(?:uary)?|feb(?:ruary)?|mar(?:ch)?|apr(?:il)?|may|june?|july?|aug(?:ust)?|sep(?:t(?:ember)?)?|oct(?:ober)?|nov(?:ember)?|dec(?:ember)?)(?![a-z])\.?)(?:\s+(?<y>\d{4}))?",
        RegexOptions.Compiled);

    /// <summary>
    /// Compared against whole cells without case; IsItemsHeading needs at least two of them on one
    /// line to call it the line-items heading.
    /// </summary>
    private static readonly HashSet<string> ItemColumnWords = new(StringComparer.OrdinalIgnoreCase)
    {
        "description", "qty", "quantity", "rate", "unit price", "price", "amount", "hours", "hrs", "units",
        "total", "line total", "item", "items", "details", "amount nzd", "total price",
    };

    /// <summary>
    /// Removes ordinal suffixes that follow a digit, the word "of", and commas, so word dates fit
    /// the exact formats.
    /// </summary>
    private static readonly Regex Ordinal = new(
        @"(?i)(?<=\d)(?:st|nd|rd|th)\b|\bof\b|,", RegexOptions.Compiled);

    // A label for the person the claim is for.
    private static readonly Regex ClientLabel = new(
        @"(?i)\b(?:client(?:\s+name)?|customer|participant|care of|c/o|in respect of|on behalf of|re)\s*[:\-]\s*(.+)",
        RegexOptions.Compiled);
    /// <summary>
    /// Anchored at the line start, so "From:" in the middle of a sentence does not supply a payee.
    /// </summary>
    private static readonly Regex FromLabel = new(
        @"(?i)^(?:from|contractor'?s?(?:\s+name)?|supplier(?:\s+name)?|schedular\s+contractor)\s*[:\-]\s*(.+)",
        RegexOptions.Compiled);
    /// <summary>
    /// "Name:" at the start of a line; Parse applies it only to header lines above any client
    /// label, so a later client "Name:" is not read as the payee.
    /// </summary>
    private static readonly Regex BareNameLabel = new(@"(?i)^name\s*:\s*(.+)", RegexOptions.Compiled);
    /// <summary>
    /// Removes a trailing parenthesised or bracketed note, even one with no closing bracket, so
    /// "Name (sole trader)" leaves "Name".
    /// </summary>
    private static readonly Regex TrailingNote = new(@"\s*[\(\[][^\)\]]*[\)\]]?\s*$", RegexOptions.Compiled);
    /// <summary>
    /// A whole cell such as "Payee", "Paid to" or "Contractor / Payee"; the payee name is in the
    /// cell under it.
    /// </summary>
    private static readonly Regex PayeeHeading = new(
        @"(?i)^(?:contractor\s*/\s*payee|payee|paid\s+to|pay\s+to)\s*:?$", RegexOptions.Compiled);
    /// <summary>
    /// A whole cell or line that is only "Client", "Participant" or either with "name"; Parse also
    /// uses it to end the header lines.
    /// </summary>
    private static readonly Regex ClientHeading = new(
        @"(?i)^(?:client|participant)(?:\s+name)?\s*:?$", RegexOptions.Compiled);
    /// <summary>
    /// Locates "c/o" or "care of" in a client line whose value is our own name, so the name before
    /// it can be taken.
    /// </summary>
    private static readonly Regex CareOf = new(@"(?i)\b(?:care of|c/o)\s*[:\-]?", RegexOptions.Compiled);
    /// <summary>
    /// A line starting "Department:"; the value can stand in for the client only when it reads as a
    /// person's name of two or more words.
    /// </summary>
    private static readonly Regex DepartmentLabel = new(
        @"(?i)^department\s*:\s*(.+)", RegexOptions.Compiled);
    /// <summary>
    /// A department value containing any of these words is a team rather than a person and is not
    /// taken as the client.
    /// </summary>
    private static readonly Regex TeamWord = new(
        @"(?i)\b(?:accounts?|payable|receivable|finance|payroll|admin\w*|operations|support|services?|team|office|department)\b",
        RegexOptions.Compiled);

    // The private-client prefix, and what may separate our own name from a client's printed after
    // it.
    private static readonly Regex ClientKind = new(@"(?i)^private\s+client\b\s*", RegexOptions.Compiled);
    /// <summary>
    /// Removes an optional "Ltd" or "Limited" and one separator left between our own name and the
    /// text run on after it.
    /// </summary>
    private static readonly Regex AfterOurName = new(
        @"(?i)^\s*(?:ltd|limited)?\s*(?:[-–,/:]|c/o)?\s*", RegexOptions.Compiled);
    /// <summary>
    /// Text after our name that starts with one of these words is still part of our own name, not a
    /// client.
    /// </summary>
    private static readonly Regex OurNameRunOn = new(
        @"(?i)^(?:trust|group|holdings|services|nz|new zealand|inc|co)\b", RegexOptions.Compiled);
    /// <summary>
    /// Captures the person after a dash that follows an organisation ending in limited, ltd, group
    /// or trust, as in "Org Limited - Person".
    /// </summary>
    private static readonly Regex OrgThenPerson = new(
        @"(?i)^.+?\b(?:limited|ltd|group|trust)\s+[-–]\s+(?<person>[^\-–]+)$",
        RegexOptions.Compiled);
    /// <summary>
    /// A whole cell that is only a cost centre caption, in either spelling, with an optional colon.
    /// </summary>
    private static readonly Regex CostCentreHeading = new(
        @"(?i)^cost\s*cent(?:re|er)\s*:?$", RegexOptions.Compiled);
    /// <summary>
    /// Removes a "c/o", "c/-" or "care of" clause and everything after it from a recipient name.
    /// </summary>
    private static readonly Regex CareOfTail = new(@"(?i)\s+(?:c/o|c/-|care\s+of)\b.*$", RegexOptions.Compiled);
    /// <summary>
    /// A name ending in "t/a" or "trading as" is joined with the name on the next row in the same
    /// column.
    /// </summary>
    private static readonly Regex TradingAs = new(@"(?i)\b(?:t/a|trading\s+as)$", RegexOptions.Compiled);
    /// <summary>
    /// A "Ship to" caption, which counts as a heading cell rather than a value.
    /// </summary>
    private static readonly Regex ShipTo = new(@"(?i)^ship(?:ped)?\s*to\s*[:\-]?$", RegexOptions.Compiled);
    /// <summary>
    /// Captions such as "Invoice date", "Invoice no." or "Due date" that may stand in the
    /// second-last cell of the row the issuer's name ends.
    /// </summary>
    private static readonly Regex DocumentHeadingCell = new(
        @"(?i)^(?:invoice\s+(?:date|number|no\.?)|date|due\s+date)\s*:?$", RegexOptions.Compiled);
    /// <summary>
    /// Two or more of these words in one text mark it as a sentence rather than a name.
    /// </summary>
    private static readonly HashSet<string> SentenceWords = new()
    {
        "if", "on", "of", "for", "by", "is", "are", "please", "your", "our", "this", "with", "to", "be",
    };

    /// <summary>
    /// ReadsAsLabel matches a short cell against these words exactly, or by a label followed by a
    /// space, so "due date" counts through "due".
    /// </summary>
    private static readonly string[] MetadataLabels =
    {
        "due", "date", "dated", "page", "terms", "payment", "payment terms", "reference", "ref", "order",
        "account", "bill", "bill to", "ship", "ship to", "sold", "attention", "attn", "total", "subtotal",
        "balance", "amount", "tax", "gst", "ird", "quantity", "qty", "rate", "description", "period",
        "number", "no", "phone", "email", "mobile", "client", "client name", "name", "contractor",
        "contractor name", "customer", "to", "from", "address", "details", "service period",
    };

    /// <summary>
    /// Reads the PDF's rows with the service authorisation reader and parses them; ourNames are
    /// names on the receiving side, kept out of the payee and client.
    /// </summary>
    public static ClaimInvoicePdf Read(Stream pdf, IReadOnlyCollection<string>? ourNames = null)
        => Parse(ServiceAuthorisationPdfReader.Read(pdf), ourNames);

    public static ClaimInvoicePdf Parse(List<PdfRow> rows, IReadOnlyCollection<string>? ourNames = null)
    {
        var result = new ClaimInvoicePdf();
        // Private glyphs are mapped back before anything else, so every pattern below sees plain
        // hyphens, colons and brackets.
        rows = rows.Select(WithoutPrivateGlyphs).ToList();
        var ours = ourNames ?? Array.Empty<string>();
        // Cells are joined with two spaces, the gutter that FirstCell, IsItemsHeading and the
        // two-space label patterns rely on; empty lines are dropped, so a line's index need not
        // equal its row's index.
        var lines = rows
            .Select(r => string.Join("  ", r.Cells.Select(c => c.Text)).Trim())
            .Where(l => l.Length > 0)
            .ToList();
        result.TextLines = lines;
        result.HasText = lines.Count > 0;
        // With no text at all there is nothing to read, so only the rejection reason is set and
        // IsInvoice stays unset.
        if (!result.HasText)
        {
            result.RejectionReason = "That file has no text in it to read. If it is a scan or a photo of an invoice, there is nothing a reader can take off it.";
            return result;
        }

        // The taxi printout is tried before the invoice-word test, so such a printout is read even
        // when it never says "invoice".
        if (ReadTaxiChargeCut(rows, result)) return result;

        // The word test is a plain, case-insensitive substring check, so "invoiced" or "claimant"
        // anywhere also lets the page through.
        if (!lines.Any(l => l.Contains("invoice", StringComparison.OrdinalIgnoreCase)
                            || l.Contains("claim", StringComparison.OrdinalIgnoreCase)))
        {
            result.RejectionReason = "That file does not read as an invoice or a claim form, so nothing was filled from it.";
            return result;
        }

        result.IsInvoice = true;
        result.Reference = FindReference(rows, lines);
        result.Total = FindTotal(lines);
        result.GstShown = FindGstShown(lines);
        (result.PeriodStart, result.PeriodEnd) = FindPeriod(lines);
        // A page with no period, no service-day dates, and no "period" or week-ending wording is
        // taken to be for the invoice's own date, used as both ends and flagged.
        if (result.PeriodStart == null && result.PeriodEnd == null && NamesNoServiceDay(lines)
            && FindInvoiceDate(rows, lines) is { } invoiceDate)
        {
            result.PeriodStart = invoiceDate;
            result.PeriodEnd = invoiceDate;
            result.PeriodIsInvoiceDate = true;
        }

        // The header is every line before the first client label or client heading; with neither
        // present it is the whole page.
        var header = lines
            .TakeWhile(l => !ClientLabel.IsMatch(l) && !ClientHeading.IsMatch(Tidy(l)))
            .ToList();
        // Counts the header lines above the line-items heading; NameCell looks at that many of the
        // first rows.
        var beforeItems = header.TakeWhile(l => !IsItemsHeading(l)).Count();
        // The payee comes from the first that yields: a From or contractor label anywhere, a
        // "Name:" in the header, a name beside a caption cell, a name under a payee heading, the
        // issuer beside a recipient heading, the letterhead, and the bank account holder last.
        result.PayeeName = FindLabelled(lines, FromLabel, ours)
            ?? FindLabelled(header, BareNameLabel, ours)
            ?? NameCell(rows.Take(beforeItems).ToList(), ours)
            ?? UnderPayeeHeading(rows, ours)
            ?? IssuerBesideRecipientHeading(rows, ours)
            ?? Letterhead(lines, ours)
            ?? AccountHolder(lines, ours);

        // Done after the payee because several client searches reject a name that agrees with the
        // payee.
        result.ClientName = FindClient(rows, lines, ours, result.PayeeName);
        // The layout-only guesses run only when no labelled client was found, and their result is
        // flagged as unlabelled.
        if (result.ClientName == null && UnlabelledClient(rows, lines, ours, result.PayeeName) is { } unlabelled)
        {
            result.ClientName = unlabelled;
            result.ClientNameUnlabelled = true;
        }

        result.GstNumber = FindGstNumber(rows, lines);
        result.NhiNumber = FindNhi(lines);
        // A reimbursement request can overwrite the client, payee and reference found above.
        if (IsReimbursementRequest(lines)) ReadReimbursementRequest(rows, result);

        // Email and mobile come only from the issuer's lines above the recipient heading, so the
        // recipient's own contact details are not taken; the bank account and address are searched
        // over the whole page.
        var issuer = IssuerLines(lines);
        result.Email = FindEmail(issuer);
        result.Mobile = FindMobile(issuer);
        result.BankAccount = FindBankAccount(lines);
        // Our names are not excluded here, so the account name is returned as printed even when it
        // is ours.
        result.AccountName = FindLabelled(lines, AccountNameLabel, Array.Empty<string>());
        result.Address = FindAddress(lines, result.PayeeName);
        return result;
    }

    /// <summary>
    /// Only when the first text line, trimmed, is exactly this title in any case.
    /// </summary>
    private static bool IsReimbursementRequest(List<string> lines)
        => lines.Count > 0 && lines[0].Trim().Equals("REIMBURSEMENT REQUEST", StringComparison.OrdinalIgnoreCase);

    // A reimbursement request prints each value above its caption.
    private static void ReadReimbursementRequest(List<PdfRow> rows, ClaimInvoicePdf result)
    {
        // Starts at 1 because the value is read from the row above; it stops at the first row
        // holding a client caption, whether or not its value reads as a name.
        for (var i = 1; i < rows.Count; i++)
        {
            var name = ValueAboveCaption(rows, i, ClientCaption);
            if (name == null) continue;

            if (ReadsAsName(name))
            {
                // The same name is also set as the payee, and the unlabelled flag is cleared
                // because it came from a caption.
                result.ClientName = StripFiller(name);
                result.ClientNameUnlabelled = false;
                result.PayeeName = result.ClientName;
            }
            // The reference is read from the same caption row, from the value above its reference
            // caption.
            var reference = ValueAboveCaption(rows, i, ReferenceCaption);
            if (reference != null) result.Reference = reference;
            return;
        }
    }

    /// <summary>
    /// Finds the caption's cell and takes the first cell in the row above whose X lies from 12 left
    /// of the caption up to just before the next cell. With a caption at X 200 and the next cell at
    /// 320, the window is 188 to 319.
    /// </summary>
    private static string? ValueAboveCaption(List<PdfRow> rows, int i, Regex caption)
    {
        var cells = rows[i].Cells;
        var column = cells.ToList().FindIndex(cell => caption.IsMatch(Tidy(cell.Text)));
        if (column < 0) return null;

        var left = cells[column].X - 12;
        var right = column + 1 < cells.Count ? cells[column + 1].X - 1 : double.MaxValue;
        var above = rows[i - 1].Cells.FirstOrDefault(c => c.X >= left && c.X < right);
        // When no cell falls in the window, the default cell's missing text is treated as empty,
        // and an empty value gives null.
        var value = Tidy(above.Text ?? string.Empty);
        return value.Length > 0 ? value : null;
    }

    /// <summary>
    /// A ride row is one with a bracketed booking number followed by a clock time and weekday. The
    /// page is read as a taxi printout only when there is at least one ride, the last row is a
    /// single plain figure, and either the figure-only rows or all the ride fares sum to exactly
    /// that figure; otherwise it returns false and leaves the result alone.
    /// </summary>
    private static bool ReadTaxiChargeCut(List<PdfRow> rows, ClaimInvoicePdf result)
    {
        var rides = new List<(string Name, DateTime? Day, decimal? Fare)>();
        var firstRide = -1;
        for (var j = 0; j < rows.Count; j++)
        {
            var cells = rows[j].Cells;
            var number = cells.ToList().FindIndex(c => RideNumber.IsMatch(Tidy(c.Text)));
            if (number < 0) continue;

            // The ride text runs from the booking number's cell to the end of the row, so the time
            // check does not see the passenger name.
            var ride = string.Join("  ", cells.Skip(number).Select(c => c.Text));
            var time = RideTime.Match(ride);
            if (!time.Success) continue;

            if (firstRide < 0) firstRide = j;
            // The fare is the last space-separated token of the row's last cell.
            var fare = cells[cells.Count - 1].Text.Split(' ', StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
            var name = TaxiCardTail.Replace(
                Tidy(string.Join(" ", cells.Take(number).Select(c => c.Text))), string.Empty);
            // Only dates before the clock time are considered, and the last of them is the ride's
            // day.
            var days = WholeDates(ride.Substring(0, time.Index));
            DateTime? day = days.Count >= 1 ? days[^1] : null;
            // A fare token that is not a plain figure leaves the fare null, which later makes the
            // fare sum null.
            decimal? amount = fare != null && PlainFigure.IsMatch(fare) ? Figure(fare) : null;
            rides.Add((name, day, amount));
        }
        if (rides.Count == 0) return false;

        var last = rows[^1].Cells;
        // The lone figure must be the only cell on the very last row; anything else means this is
        // not the printout.
        if (last is not { Count: 1 } || !PlainFigure.IsMatch(last[0].Text.Trim())) return false;
        var total = Figure(last[0].Text.Trim());

        // Takes the rows from the first ride to the one before last in which every token is a
        // plain figure, and keeps the last token of each. Rows "12.50  3.00  15.50" and "20.00"
        // give 15.50 and 20.00.
        var columnTotals = rows.Skip(firstRide).SkipLast(1)
            .Select(r => r.Cells.SelectMany(c => c.Text.Split(' ', StringSplitOptions.RemoveEmptyEntries)).ToList())
            .Where(t => t.Count > 0 && t.All(PlainFigure.IsMatch))
            .Select(t => Figure(t[t.Count - 1]))
            .ToList();
        // The fares are summed only when every ride has one.
        decimal? fares = rides.All(r => r.Fare.HasValue) ? rides.Sum(r => r.Fare!.Value) : null;
        // Accepted when either sum equals the total: fares 15.50 and 20.00 against a last row of
        // 35.50 pass; fares that add to 35.00 fail unless the column figures give 35.50.
        if (!(columnTotals.Count > 0 && columnTotals.Sum() == total) && fares != total) return false;

        result.IsInvoice = true;
        result.PayeeName = TaxiChargeName;
        result.Total = total;
        // For this printout GST is always set as shown.
        result.GstShown = true;

        // Picks the month holding most dated rides, with ties going to the later month; three
        // rides in March and one in February give 1 to 31 March.
        var month = rides
            .Where(r => r.Day.HasValue)
            .GroupBy(r => (r.Day!.Value.Year, r.Day.Value.Month))
            .OrderByDescending(g => g.Count())
            .ThenByDescending(g => g.Key)
            .FirstOrDefault();
        if (month != null)
        {
            var (year, monthNumber) = month.Key;
            result.PeriodStart = new DateTime(year, monthNumber, 1);
            result.PeriodEnd = new DateTime(year, monthNumber, DateTime.DaysInMonth(year, monthNumber));
        }

        // The client is the name most rides agree on and is flagged as unlabelled, since no label
        // names it.
        var client = AgreedName(rides.Select(r => r.Name));
        if (client != null)
        {
            result.ClientName = client;
            result.ClientNameUnlabelled = true;
        }
        return true;
    }

    // The name most rides agree on: the commonest first name among the written ones, then the
    // commonest rest.
    private static string? AgreedName(IEnumerable<string> written)
    {
        // Splits each written name into words, dropping names with no words.
        var names = written
            .Select(n => n.Split(' ', StringSplitOptions.RemoveEmptyEntries))
            .Where(w => w.Length != 0)
            .ToList();
        // Only names of two or more words count as full; with none, no client is given.
        var full = names.Where(w => w.Length > 1).ToList();
        if (full.Count == 0) return null;

        // A one-word name still counts toward the first name, but only when it equals the first
        // word of some full name, ignoring case.
        var firstNames = full.Select(w => w[0]).ToHashSet(StringComparer.OrdinalIgnoreCase);

        // Picks the most frequent text ignoring case, keeping the first-seen spelling on ties; a
        // word with no capital letter gets its first letter raised, so "bb" becomes "Bb" while
        // "McX" is left as it is.
        string Agreed(IEnumerable<string> said) => said
            .GroupBy(s => s, StringComparer.OrdinalIgnoreCase)
            .OrderByDescending(g => g.Count())
            .Select(g => string.Join(" ", g.Key.Split(' ').Select(w =>
                w.Any(char.IsUpper) ? w : char.ToUpperInvariant(w[0]) + w.Substring(1))))
            .First();

        // With rides written "Aa Bb", "aa bb" and "Aa", the first names give "Aa" three times and
        // the rest gives "Bb" twice, so the result is "Aa Bb".
        var name = Agreed(names.Select(w => w[0]).Where(firstNames.Contains))
                   + " " + Agreed(full.Select(w => string.Join(" ", w.Skip(1))));
        // The joined name must still read as a name, so a pair of non-name words gives null.
        return ReadsAsName(name) ? name : null;
    }

    /// <summary>
    /// Commas are removed before parsing; callers only pass text already matched as a plain figure.
    /// </summary>
    private static decimal Figure(string text)
        => decimal.Parse(text.Replace(",", ""), NumberStyles.Number, CultureInfo.InvariantCulture);

    /// <summary>
    /// Returns the same string when none of its characters is in the glyph table, and otherwise
    /// swaps each mapped character.
    /// </summary>
    private static string Unglyphed(string text)
    {
        if (!text.Any(PrivateGlyphs.ContainsKey)) return text;
        return new string(text.Select(c => PrivateGlyphs.TryGetValue(c, out var plain) ? plain : c).ToArray());
    }

    /// <summary>
    /// Builds a new row with the glyphs mapped in both its cells and its words, leaving the other
    /// values of the row as they were.
    /// </summary>
    private static PdfRow WithoutPrivateGlyphs(PdfRow row)
        => row with
        {
            Cells = row.Cells.Select(c => c with { Text = Unglyphed(c.Text) }).ToList(),
            Words = row.Words.Select(c => c with { Text = Unglyphed(c.Text) }).ToList(),
        };

    /// <summary>
    /// Null or empty text is never ours; otherwise any of our names that
    /// ClaimReadReportRules.NamesAgree matches makes it ours.
    /// </summary>
    private static bool IsOurs(string? text, IReadOnlyCollection<string> ours)
        => !string.IsNullOrEmpty(text) && ours.Any(o => ClaimReadReportRules.NamesAgree(text, o));

    // The lines before the recipient heading, which are the issuer's own.
    private static List<string> IssuerLines(List<string> lines)
    {
        // With no recipient heading, or with it on the very first line, the whole page counts as
        // the issuer's.
        var recipient = lines.FindIndex(l => RecipientHeading.IsMatch(Tidy(l)));
        return recipient <= 0 ? lines : lines.Take(recipient).ToList();
    }

    private static string? FindEmail(List<string> lines)
        => lines.Select(l => EmailPattern.Match(l)).FirstOrDefault(m => m.Success)?.Value;

    /// <summary>
    /// A number on a line with a mobile label wins; failing that, the first mobile-shaped number on
    /// any issuer line is taken.
    /// </summary>
    private static string? FindMobile(List<string> lines)
    {
        foreach (var line in lines)
        {
            if (!MobileLabel.IsMatch(line)) continue;
            var labelled = MobilePattern.Match(line);
            if (labelled.Success) return LocalForm(labelled.Value);
        }
        var any = lines.Select(l => MobilePattern.Match(l)).FirstOrDefault(m => m.Success);
        return any == null ? null : LocalForm(any.Value);
    }

    /// <summary>
    /// Collapses whitespace and swaps the country code for one 0, so "+64 21 123 4567" becomes "021
    /// 123 4567"; a number already starting 02 is only tidied.
    /// </summary>
    private static string LocalForm(string mobile)
    {
        var local = Tidy(mobile);
        return CountryCode.IsMatch(local) ? CountryCode.Replace(local, "0", 1) : local;
    }

    /// <summary>
    /// The first account-shaped number on the page, with spaces turned into hyphens, so "12 3456
    /// 7890123 00" becomes "12-3456-7890123-00".
    /// </summary>
    private static string? FindBankAccount(List<string> lines)
    {
        var account = lines.Select(l => BankAccountPattern.Match(l)).FirstOrDefault(m => m.Success);
        return account == null ? null : Tidy(account.Value).Replace(' ', '-');
    }

    /// <summary>
    /// The account holder is tried last for the payee; pipe characters become spaces and the result
    /// must read as a name that is not ours.
    /// </summary>
    private static string? AccountHolder(List<string> lines, IReadOnlyCollection<string> ours)
    {
        var holder = FindLabelled(lines, AccountNameLabel, ours);
        if (holder == null) return null;
        var name = Regex.Replace(holder.Replace('|', ' '), @"\s+", " ").Trim();
        return name.Length >= 3 && ReadsAsName(name) && !IsOurs(name, ours) ? name : null;
    }

    /// <summary>
    /// A labelled address anywhere wins; otherwise the first street-shaped line among the four
    /// lines after the first line that contains the payee name is returned.
    /// </summary>
    private static string? FindAddress(List<string> lines, string? payeeName)
    {
        foreach (var line in lines)
        {
            var labelled = AddressLabel.Match(line);
            if (labelled.Success) return Tidy(labelled.Groups[1].Value);
        }

        // FindIndex gives -1 when the payee name is absent, so adding one leaves 0 and no
        // unlabelled street is sought.
        var afterName = string.IsNullOrEmpty(payeeName)
            ? 0
            : lines.FindIndex(l => l.Contains(payeeName, StringComparison.OrdinalIgnoreCase)) + 1;
        if (afterName <= 0) return null;

        foreach (var line in lines.Skip(afterName).Take(4))
        {
            var street = Tidy(line);
            if (StreetLine.IsMatch(street)) return street;
        }
        return null;
    }

    /// <summary>
    /// Collapses every run of whitespace to one space, trims, then drops trailing commas.
    /// </summary>
    private static string Tidy(string text)
        => Regex.Replace(text, @"\s+", " ").Trim().TrimEnd(',');

    /// <summary>
    /// Collects candidates in order: labelled GST or IRD values and any hyphen-grouped number
    /// inside them, values in the two rows under a tax-number heading, then every bare
    /// hyphen-grouped number. Of those TaxNumber.Normalise accepts, the first that
    /// IrdNumberRules.IsValid passes is preferred, else the first accepted.
    /// </summary>
    private static string? FindGstNumber(List<PdfRow> rows, List<string> lines)
    {
        var found = new List<string>();
        foreach (var line in lines)
        {
            var labelled = TaxNumberLabel.Match(line);
            if (!labelled.Success) continue;
            var number = labelled.Groups[1].Value.Trim();
            found.Add(number);
            var bare = BareTaxNumber.Match(number);
            if (bare.Success) found.Add(bare.Value);
        }

        for (var i = 0; i + 1 < rows.Count; i++)
        {
            foreach (var heading in rows[i].Cells)
            {
                if (!TaxNumberHeading.IsMatch(Tidy(heading.Text))) continue;
                foreach (var row in rows.Skip(i + 1).Take(2))
                {
                    // The value is the cell within 12 of the heading's X, or the whole row when
                    // that row has a single cell.
                    var value = row.CellNear(heading.X, 12) ?? (row.Cells.Count == 1 ? row.Cells[0].Text : null);
                    // Only digits, spaces and hyphens may appear, and the number must normalise;
                    // the first such row under a heading ends the search for that heading.
                    if (value != null && Regex.IsMatch(Tidy(value), @"^[\d\s\-]+$")
                        && TaxNumber.Normalise(Tidy(value)) != null)
                    {
                        found.Add(Tidy(value));
                        break;
                    }
                }
            }
        }

        foreach (var line in lines)
            foreach (Match bare in BareTaxNumber.Matches(line))
                found.Add(bare.Value);

        var numbers = found.Where(c => TaxNumber.Normalise(c) != null).ToList();
        return numbers.FirstOrDefault(IrdNumberRules.IsValid) ?? numbers.FirstOrDefault();
    }

    /// <summary>
    /// Returns the first labelled NHI on the page with spaces removed and letters uppercased.
    /// </summary>
    private static string? FindNhi(List<string> lines)
    {
        foreach (var line in lines)
        {
            var nhi = NhiLabel.Match(line);
            if (nhi.Success) return nhi.Groups[1].Value.Replace(" ", "").ToUpperInvariant();
        }
        return null;
    }

    /// <summary>
    /// Tries, in order, an invoice-number label, a value under an invoice-number heading, "Invoice"
    /// with a value, a reference label, a value under a reference heading, a value under the
    /// invoice title, and a bare letters-hyphen reference.
    /// </summary>
    private static string? FindReference(List<PdfRow> rows, List<string> lines)
    {
        return Labelled(InvoiceNumberLabel)
            ?? UnderHeading(InvoiceNumberHeader, true)
            ?? Labelled(InvoiceWordLabel)
            ?? Labelled(ReferenceLabel)
            ?? UnderHeading(ReferenceHeader)
            ?? UnderHeading(InvoiceTitleHeader)
            ?? Bare();

        string? Labelled(Regex label)
        {
            foreach (var line in lines)
            {
                var m = label.Match(line);
                // A labelled value counts only if it contains a digit, so "Invoice number:
                // pending" is passed over; trailing dots and commas are trimmed.
                if (m.Success && m.Groups[1].Value.Any(char.IsDigit))
                    return m.Groups[1].Value.TrimEnd('.', ',');
            }
            return null;
        }

        // Looks in the three rows under each matching heading cell for a cell within 12 of its X;
        // only the invoice-number heading passes numberAllowed.
        string? UnderHeading(Regex heading, bool numberAllowed = false)
        {
            for (var b = 0; b < rows.Count; b++)
            {
                foreach (var cell in rows[b].Cells)
                {
                    if (!heading.IsMatch(cell.Text.Trim())) continue;
                    foreach (var row in rows.Skip(b + 1).Take(3))
                    {
                        var value = row.CellNear(cell.X, 12);
                        if (value != null && ReadsAsReference(Tidy(value), numberAllowed)) return Tidy(value);
                    }
                }
            }
            return null;
        }

        // The first letters-hyphen code on any line that also contains a digit.
        string? Bare()
        {
            foreach (var line in lines)
            {
                var m = BareReference.Match(line);
                if (m.Success && m.Value.Any(char.IsDigit)) return m.Value;
            }
            return null;
        }
    }

    /// <summary>
    /// A reference is 1 to 40 characters, at least 3 unless numberAllowed, with no whitespace, at
    /// least one digit, no leading dollar sign and no date. A value that parses as a number is
    /// refused unless numberAllowed and it is all letters and digits: "1024" passes under an
    /// invoice-number heading but not under a reference heading, and "1,024.00" fails both.
    /// </summary>
    private static bool ReadsAsReference(string value, bool numberAllowed = false)
    {
        if (value.Length is < 1 or > 40 || (value.Length < 3 && !numberAllowed)) return false;
        if (value.Any(char.IsWhiteSpace) || !value.Any(char.IsDigit) || value[0] == '$' || DatePattern.IsMatch(value))
            return false;

        var isFigure = decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out _);
        return numberAllowed ? value.All(char.IsLetterOrDigit) || !isFigure : !isFigure;
    }

    /// <summary>
    /// Ranks each total-like line and keeps the last positive figure of the highest rank, a later
    /// line winning a tie. "Total $100.00" then "Amount due $80.00" gives 80, while "Total incl GST
    /// $115.00" at rank 3 beats both.
    /// </summary>
    private static decimal? FindTotal(List<string> lines)
    {
        decimal? best = null;
        var bestRank = -1;
        decimal? subtotal = null;
        var gstCharged = false;
        foreach (var line in lines)
        {
            var lower = line.ToLowerInvariant();
            // Subtotal lines are remembered, unless they say excl, and never compete as totals.
            if (lower.Contains("subtotal") || lower.Contains("sub-total") || lower.Contains("sub total"))
            {
                if (!lower.Contains("excl") && LastFigure(line) is { } sub && sub > 0) subtotal = sub;
                continue;
            }
            // Any other line mentioning excl is ignored, so a total excluding GST is not taken.
            if (lower.Contains("excl")) continue;
            // A count total such as "Total hours 12" is skipped unless the line also has a dollar
            // sign.
            if (CountTotal.IsMatch(line) && !line.Contains('$')) continue;
            // A GST line without incl is not a total; a positive figure on it records that GST was
            // charged.
            if (lower.Contains("gst") && !lower.Contains("incl"))
            {
                if (LastFigure(line) is { } gst && gst > 0) gstCharged = true;
                continue;
            }

            var rank = lower.Contains("amount as invoiced") ? 3
                : lower.Contains("incl") && lower.Contains("total") ? 3
                : lower.Contains("amount due") || lower.Contains("total due") || lower.Contains("invoice total")
                  || lower.Contains("balance due") || lower.Contains("payable") || lower.Contains("please pay") ? 2
                : lower.Contains("total") ? 1
                : -1;
            if (rank < 0) continue;

            var figure = LastFigure(line);
            // Without a money figure, a bare whole number after a total word, such as "Total:
            // 481", is taken only when no count word appears on the line.
            if (figure == null && !CountedIn.IsMatch(line))
            {
                var bare = BareTrailingFigure.Match(line);
                if (bare.Success && decimal.TryParse(bare.Groups[1].Value.Replace(",", ""), NumberStyles.Number,
                        CultureInfo.InvariantCulture, out var whole))
                    figure = whole;
            }
            if (figure > 0 && rank >= bestRank)
            {
                bestRank = rank;
                best = figure;
            }
        }
        // The subtotal stands in only when no total was found and no positive GST line was seen,
        // since a subtotal before GST would understate the amount.
        return best ?? (gstCharged ? null : subtotal);
    }

    /// <summary>
    /// Takes the last money match on the line; group 1 is an amount after a dollar sign, group 2 a
    /// bare amount with exactly two decimals.
    /// </summary>
    private static decimal? LastFigure(string line)
    {
        var matches = Money.Matches(line);
        if (matches.Count == 0) return null;
        var last = matches[matches.Count - 1];
        var figure = (last.Groups[1].Success ? last.Groups[1] : last.Groups[2]).Value.Replace(",", "");
        return decimal.TryParse(figure, NumberStyles.Number, CultureInfo.InvariantCulture, out var amount) ? amount : null;
    }

    /// <summary>
    /// Returns false as soon as any line says GST was not charged. Among GST or tax lines that are
    /// not tax-number lines, an incl total with a figure sets true, and other figures, outside excl
    /// and subtotal lines, set true once any is positive. Failing figures, a mention such as "incl"
    /// or "plus gst" gives true, and nothing at all gives null.
    /// </summary>
    private static bool? FindGstShown(List<string> lines)
    {
        if (lines.Any(l => NoGst.IsMatch(l))) return false;

        bool? shown = null;
        var mentioned = false;
        foreach (var line in lines)
        {
            var lower = line.ToLowerInvariant();
            var gst = lower.Contains("gst");
            if (!gst && !TaxLine.IsMatch(line)) continue;
            if (TaxNumberLabel.IsMatch(line)) continue;

            if (LastFigure(line) is { } figure)
            {
                if (lower.Contains("incl") && lower.Contains("total")) shown = true;
                else if (!lower.Contains("excl") && !lower.Contains("subtotal"))
                    shown = shown.GetValueOrDefault() || figure > 0;
            }
            else if (gst && (lower.Contains("incl") || lower.Contains("plus gst") || lower.Contains("gst inclusive")))
            {
                mentioned = true;
            }
        }
        if (shown.HasValue) return shown;
        return mentioned ? true : null;
    }

    /// <summary>
    /// Tries, in order: a week- or fortnight-ending line with one date; labelled period lines;
    /// unlabelled range lines; start and end labels on nearby lines; the unlabelled ranges
    /// combined; and last the spread of service dates.
    /// </summary>
    private static (DateTime? Start, DateTime? End) FindPeriod(List<string> lines)
    {
        foreach (var line in lines)
        {
            var ending = PeriodEnding.Match(line);
            if (!ending.Success) continue;
            var lower = line.ToLowerInvariant();
            // Lines about due or issue dates are skipped, so "week ending" on a due line gives no
            // period.
            if (lower.Contains("due") || lower.Contains("issued")) continue;
            var dates = WholeDates(line);
            if (dates.Count == 1)
            {
                var end = dates[0];
                // The end date is counted back 6 days for a week and 13 for a fortnight: week
                // ending 14 March gives 8 to 14 March, fortnight ending 14 March gives 1 to 14
                // March.
                return (end.AddDays(ending.Groups["fortnight"].Success ? -13 : -6), end);
            }
        }

        // The page's common year completes dates written without one.
        var year = PageYear(lines);
        var ranges = new List<(DateTime Start, DateTime End)>();
        // Labelled lines are scanned first over the whole page, so a labelled period wins even
        // when an unlabelled range comes earlier.
        foreach (var labelled in new[] { true, false })
        {
            for (var n = 0; n < lines.Count; n++)
            {
                var line = lines[n];
                var lower = line.ToLowerInvariant();
                if (lower.Contains("due") || lower.Contains("issued")) continue;

                var serviceDates = ServiceDatesLabel.IsMatch(line);
                var isLabelled = lower.Contains("period") || serviceDates
                                 || (lower.Contains("from") && lower.Contains(" to "));
                if (labelled != isLabelled) continue;
                // An unlabelled line counts as a range only if it has " to ", an en dash, " - ",
                // or a start-and-end heading on the line above.
                if (!labelled && !lower.Contains(" to ") && !line.Contains('–') && !line.Contains(" - ")
                    && !(n > 0 && StartEndHeading.IsMatch(lines[n - 1])))
                    continue;

                var dates = AllDates(line, year);
                // On a labelled line with a page year, a day range in one month comes first:
                // "Period: 3-9 March" with page year 2024 gives 3 to 9 March 2024, and a year
                // written after the month overrides the page year.
                if (labelled && year is { } pageYear)
                {
                    var range = DayRange.Match(line);
                    if (range.Success && MonthOf(range.Groups["m"].Value) is { } month)
                    {
                        var rangeYear = range.Groups["y"].Success
                            ? int.Parse(range.Groups["y"].Value, CultureInfo.InvariantCulture)
                            : pageYear;
                        if (Day(rangeYear, month, range.Groups["a"].Value) is { } rangeStart
                            && Day(rangeYear, month, range.Groups["b"].Value) is { } rangeEnd
                            && rangeEnd >= rangeStart)
                            return (rangeStart, rangeEnd);
                    }
                }

                // A service-dates line with a single date is a one-day period.
                if (dates.Count == 1 && labelled && serviceDates) return (dates[0], dates[0]);
                if (dates.Count < 2) continue;

                // Two dates joined only by a range word are preferred; otherwise the first and
                // last dates on the line are used.
                var (start, finish) = JoinedPair(line) ?? (dates[0], dates[^1]);
                // A pair that runs backwards or spans more than MaxPeriodDays is passed over.
                if (finish < start || (finish - start).TotalDays > MaxPeriodDays) continue;
                if (labelled) return (start, finish);
                ranges.Add((start, finish));
            }
        }

        if (BothEndsLabelled(lines, year) is { } both) return both;

        // Unlabelled ranges are merged when the whole span fits within MaxPeriodDays; otherwise
        // the first range found is kept.
        if (ranges.Count > 0)
        {
            var earliest = ranges.Min(r => r.Start);
            var latest = ranges.Max(r => r.End);
            return (latest - earliest).TotalDays <= MaxPeriodDays
                ? (earliest, latest)
                : (ranges[0].Start, ranges[0].End);
        }
        return ServiceDates(lines, year);
    }

    // Two whole dates with only a range word between them.
    private static (DateTime, DateTime)? JoinedPair(string line)
    {
        // Finds the whole dates on the line with their positions, dropping any that do not parse.
        var dates = DatePattern.Matches(line)
            .Select(m => (Start: m.Index, End: m.Index + m.Length, Date: ParseDate(m.Value)))
            .Where(d => d.Date.HasValue)
            .ToList();
        for (var i = 0; i + 1 < dates.Count; i++)
        {
            // The text between two neighbouring dates must be nothing but a range word such as
            // "to" or a dash.
            if (RangeWord.IsMatch(line.Substring(dates[i].End, dates[i + 1].Start - dates[i].End)))
                return (dates[i].Date!.Value, dates[i + 1].Date!.Value);
        }
        return null;
    }

    /// <summary>
    /// Needs a start-labelled line with exactly one date and an end-labelled line within the next
    /// four lines, also with exactly one date, no earlier and no more than MaxPeriodDays later.
    /// </summary>
    private static (DateTime?, DateTime?)? BothEndsLabelled(List<string> lines, int? year)
    {
        for (var i = 0; i < lines.Count; i++)
        {
            if (!StartLabel.IsMatch(lines[i])) continue;
            var starts = AllDates(lines[i], year);
            if (starts.Count != 1) continue;
            var start = starts[0];
            foreach (var line in lines.Skip(i + 1).Take(4))
            {
                if (!EndLabel.IsMatch(line)) continue;
                var ends = AllDates(line, year);
                if (ends.Count == 1 && ends[0] >= start && (ends[0] - start).TotalDays <= MaxPeriodDays)
                    return (start, ends[0]);
            }
        }
        return null;
    }

    /// <summary>
    /// When the page has document dates, service dates are kept only from 120 days before to 62
    /// days after the latest of them; the remaining dates must span at most 62 days. A document
    /// date of 30 April with service dates 2 and 20 April gives 2 to 20 April.
    /// </summary>
    private static (DateTime? Start, DateTime? End) ServiceDates(List<string> lines, int? year)
    {
        var (service, document) = DatesOnPage(lines, year);
        if (document.Count > 0)
        {
            var anchor = document.Max();
            service = service.Where(d => d >= anchor.AddDays(-120) && d <= anchor.AddDays(62)).ToList();
        }
        if (service.Count == 0) return (null, null);

        var first = service.Min();
        var last = service.Max();
        if (!((last - first).TotalDays <= 62)) return (null, null);
        return (first, last);
    }

    /// <summary>
    /// True when no date on the page counts as a service date and no line says "period" or names a
    /// week or fortnight ending.
    /// </summary>
    private static bool NamesNoServiceDay(List<string> lines)
        => DatesOnPage(lines, PageYear(lines)).Service.Count == 0
           && !lines.Any(l => l.Contains("period", StringComparison.OrdinalIgnoreCase) || PeriodEnding.IsMatch(l));

    /// <summary>
    /// Tries a date after an invoice or issue date label, then a date under such a heading, then a
    /// date after a plain "Date" label.
    /// </summary>
    private static DateTime? FindInvoiceDate(List<PdfRow> rows, List<string> lines)
    {
        return After(InvoiceDateLabel) ?? Under() ?? After(BareDateLabel);

        DateTime? After(Regex label)
        {
            foreach (var line in lines)
            {
                var m = label.Match(line);
                if (!m.Success) continue;
                // Only the text after the label is searched, and the first date found there is
                // returned.
                var dates = WholeDates(line.Substring(m.Index + m.Length));
                if (dates.Count >= 1) return dates[0];
            }
            return null;
        }

        DateTime? Under()
        {
            for (var i = 0; i + 1 < rows.Count; i++)
            {
                foreach (var cell in rows[i].Cells)
                {
                    if (!InvoiceDateHeading.IsMatch(Tidy(cell.Text))) continue;
                    var below = rows[i + 1].CellNear(cell.X, 12);
                    if (below == null) continue;
                    var dates = WholeDates(below);
                    // The cell under the heading must hold exactly one whole date.
                    if (dates.Count == 1) return dates[0];
                }
            }
            return null;
        }
    }

    // The dates on the page split into those of the service and those of the document itself.
    private static (List<DateTime> Service, List<DateTime> Document) DatesOnPage(List<string> lines, int? year)
    {
        // Sorts every date on the page into service and document dates, so later steps can tell
        // the service period from the invoice's own dates.
        var service = new List<DateTime>();
        var document = new List<DateTime>();
        var underHeading = false;
        var gap = false;
        // Each line's dates are read together with a date whose month and year run onto the next
        // line.
        var dates = lines.Select((_, i) => AllDates(WithDateRunOn(lines, i), year)).ToList();

        // Lines above the items heading, or above the first money line when there is no heading,
        // count as document dates, but only if some line from there on has a date; otherwise items
        // falls back to 0.
        var items = lines.FindIndex(IsItemsHeading);
        if (items <= 0) items = lines.FindIndex(l => Money.IsMatch(l));
        if (items <= 0 || !dates.Skip(items).Any(d => d.Count > 0)) items = 0;

        for (var h = 0; h < lines.Count; h++)
        {
            var line = lines[h];
            var found = dates[h];

            bool isDocument;
            // A line is the document's when it sits under a document heading, lies above the
            // items, or has a document word without service-date wording.
            if (underHeading || h < items || (DocumentDateWord.IsMatch(line) && !ServiceDateWords.IsMatch(line)))
                isDocument = true;
            else
                isDocument = items == 0 && found.Count == 1 && WholeDates(line).Count == 1
                             && DatePattern.Match(line).Value.Length == Tidy(line).Length;

            // A dateless line with a due, issued or invoice-date heading marks the line under it
            // as document dates; one dateless line in between extends that to the line after, and
            // further gaps end it.
            var heading = found.Count == 0 && (DocumentDateHeading.IsMatch(line) || InvoiceAndDateHeading.IsMatch(line));
            underHeading = heading || (underHeading && !gap && found.Count == 0);
            gap = !heading && found.Count == 0 && underHeading;

            // Dates on a booking line, or on the line under a dateless booking line, are left out
            // of the service dates.
            var booking = Booking.IsMatch(line)
                          || (h > 0 && dates[h - 1].Count == 0 && Booking.IsMatch(lines[h - 1]));
            if (isDocument) document.AddRange(found);
            else if (!booking) service.AddRange(found);
        }
        return (service, document);
    }

    /// <summary>
    /// When a line's first cell ends in a day number and the next line's first cell is just a month
    /// and year, those two are joined: "14" over "March 2024" gives "14 March 2024". The rest of
    /// the line is not kept in that case.
    /// </summary>
    private static string WithDateRunOn(List<string> lines, int i)
    {
        if (i + 1 >= lines.Count) return lines[i];
        var day = FirstCell(lines[i]);
        if (day == null || !DayAtEnd.IsMatch(day)) return lines[i];
        var monthYear = FirstCell(lines[i + 1]);
        return monthYear != null && MonthYearAlone.IsMatch(monthYear) ? day + " " + monthYear : lines[i];
    }

    /// <summary>
    /// Counts whole cells, split on the two-space gutter and stripped of a trailing colon or dot,
    /// that are item column words; two or more make the items heading.
    /// </summary>
    private static bool IsItemsHeading(string line)
        => line.Split("  ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Count(c => ItemColumnWords.Contains(c.TrimEnd(':', '.'))) >= 2;

    /// <summary>
    /// Date-shaped matches that do not parse as real dates are dropped.
    /// </summary>
    private static List<DateTime> WholeDates(string line)
        => DatePattern.Matches(line).Select(m => ParseDate(m.Value)).OfType<DateTime>().ToList();

    /// <summary>
    /// Adds day-and-month dates completed with the page year, skipping any that start inside a
    /// whole date, and returns all dates in order of position. With page year 2024, "12/03" gives
    /// 12 March 2024 and "5 June" gives 5 June 2024.
    /// </summary>
    private static List<DateTime> AllDates(string line, int? year)
    {
        var whole = DatePattern.Matches(line).ToList();
        var found = whole
            .Select(m => (m.Index, Date: ParseDate(m.Value)))
            .Where(f => f.Date.HasValue)
            .Select(f => (f.Index, Date: f.Date!.Value))
            .ToList();

        if (year is { } pageYear)
        {
            foreach (Match partial in PartialDatePattern.Matches(line))
            {
                if (whole.Any(w => partial.Index >= w.Index && partial.Index < w.Index + w.Length)) continue;

                int? month = partial.Groups["m"].Success
                    ? MonthOf(partial.Groups["m"].Value)
                    : int.TryParse(partial.Groups["n"].Value, out var number) ? number : null;
                if (month is { } m && Day(pageYear, m, partial.Groups["d"].Value) is { } day)
                    found.Add((partial.Index, day));
            }
        }
        return found.OrderBy(f => f.Index).Select(f => f.Date).ToList();
    }

    // The year most whole dates on the page carry.
    private static int? PageYear(List<string> lines)
    {
        // Counts the year of every whole date on the page; the most common wins and a tie goes to
        // the later year.
        var years = lines.SelectMany(l => WholeDates(l)).Select(d => d.Year).ToList();
        if (years.Count == 0) return null;
        return years
            .GroupBy(y => y)
            .OrderByDescending(g => g.Count())
            .ThenByDescending(g => g.Key)
            .First().Key;
    }

    /// <summary>
    /// Matches on the first three letters after trimming a dot, so "Sept." gives 9 and "June" gives
    /// 6.
    /// </summary>
    private static int? MonthOf(string name)
    {
        var key = name.Trim().TrimEnd('.').ToLowerInvariant();
        var index = Array.FindIndex(
            new[] { "jan", "feb", "mar", "apr", "may", "jun", "jul", "aug", "sep", "oct", "nov", "dec" },
            m => key.StartsWith(m, StringComparison.Ordinal));
        return index >= 0 ? index + 1 : null;
    }

    /// <summary>
    /// Returns null for a day that is not plain digits or does not exist in that month, so 31 April
    /// gives no date.
    /// </summary>
    private static DateTime? Day(int year, int month, string day)
    {
        if (!int.TryParse(day, NumberStyles.None, CultureInfo.InvariantCulture, out var d)
            || month < 1 || month > 12 || d < 1 || d > DateTime.DaysInMonth(year, month))
            return null;
        return new DateTime(year, month, d);
    }

    /// <summary>
    /// Picks the format set from the separator: a slash, then a dotted date, then a dash; anything
    /// else is read as a word date.
    /// </summary>
    private static DateTime? ParseDate(string text)
    {
        text = text.Trim();
        if (text.Contains('/'))
            return DateTime.TryParseExact(text, SlashFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var slash)
                ? slash : null;
        if (Regex.IsMatch(text, @"^\d{1,2}\.\d{1,2}\.\d{2,4}$"))
            return DateTime.TryParseExact(text, DotFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dot)
                ? dot : null;
        if (text.Contains('-'))
            return DateTime.TryParseExact(text, DashFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var dash)
                ? dash : null;

        // "Sept" becomes "Sep" because the exact formats only know the three-letter abbreviation.
        var words = Regex.Replace(
            Regex.Replace(Ordinal.Replace(text, " ").Replace(".", " "), @"(?i)\bsept\b", "Sep"),
            @"\s+", " ").Trim();
        return DateTime.TryParseExact(words, WordFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date)
            ? date : null;
    }

    /// <summary>
    /// Takes the cell within 12 of a payee heading's X in the row under it, if it reads as a name
    /// and is not ours.
    /// </summary>
    private static string? UnderPayeeHeading(List<PdfRow> rows, IReadOnlyCollection<string> ours)
    {
        for (var i = 0; i + 1 < rows.Count; i++)
        {
            foreach (var cell in rows[i].Cells)
            {
                if (!PayeeHeading.IsMatch(Tidy(cell.Text))) continue;
                var below = rows[i + 1].CellNear(cell.X, 12);
                var name = below != null ? Tidy(below) : null;
                if (ReadsAsName(name) && !IsOurs(name, ours)) return StripFiller(name!.TrimEnd('.', ','));
            }
        }
        return null;
    }

    /// <summary>
    /// Looks for a caption cell such as "Name", "Contractor name" or "Contractor" and takes the
    /// cell just after it, with any trailing note removed.
    /// </summary>
    private static string? NameCell(List<PdfRow> rows, IReadOnlyCollection<string> ours)
    {
        foreach (var row in rows)
        {
            for (var c = 0; c + 1 < row.Cells.Count; c++)
            {
                if (!Regex.IsMatch(Tidy(row.Cells[c].Text),
                        @"(?i)^(?:(?:contractor|supplier|payee|business|company)\s+)?name\s*:?$|^contractor\s*:?$"))
                    continue;
                var name = TrailingNote.Replace(Tidy(row.Cells[c + 1].Text), string.Empty);
                if (ReadsAsName(name) && !IsOurs(name, ours)) return StripFiller(name.TrimEnd('.', ','));
            }
        }
        return null;
    }

    /// <summary>
    /// Tries a client label on any line, then a client heading cell in a row, then a client heading
    /// on its own line, and after those the cost centre, department and recipient heading
    /// fallbacks.
    /// </summary>
    private static string? FindClient(List<PdfRow> rows, List<string> lines, IReadOnlyCollection<string> ours, string? payee)
    {
        foreach (var line in lines)
        {
            var label = ClientLabel.Match(line);
            if (!label.Success) continue;
            // The label's value is cut at the first two-space gutter and a leading "private
            // client" is removed.
            var value = FirstCell(label.Groups[1].Value);
            var name = value != null ? ClientKind.Replace(value, string.Empty) : null;
            // When the value is our own name, the client is taken from before a "c/o" on the same
            // line; with no c/o the line is passed over.
            if (IsOurs(name, ours))
            {
                // Our own name with the client's in front of "c/o".
                var careOf = CareOf.Match(line);
                if (!careOf.Success) continue;
                var before = FirstCell(line.Substring(0, careOf.Index));
                if (before == null || !ReadsAsName(before) || IsOurs(before, ours)) continue;
                return StripFiller(before.TrimEnd('.', ','));
            }
            // A labelled value needs only three characters and a letter; the stricter name test is
            // not applied here.
            if (name != null && name.Length >= 3 && name.Any(char.IsLetter))
                return StripFiller(name.TrimEnd('.', ','));
        }

        for (var j = 0; j < rows.Count; j++)
        {
            for (var k = 0; k < rows[j].Cells.Count; k++)
            {
                var heading = rows[j].Cells[k];
                if (!ClientHeading.IsMatch(Tidy(heading.Text))) continue;

                // With three or more cells in the heading row, the cell under the heading is tried
                // before the one beside it, as in a row of column headings.
                if (rows[j].Cells.Count >= 3 && j + 1 < rows.Count)
                {
                    var below = rows[j + 1].CellNear(heading.X, 12);
                    if (below != null && ReadsAsName(Tidy(below)) && !IsOurs(below, ours))
                        return StripFiller(Tidy(below).TrimEnd('.', ','));
                }
                if (k + 1 < rows[j].Cells.Count)
                {
                    var beside = Tidy(rows[j].Cells[k + 1].Text);
                    if (ReadsAsName(beside) && !IsOurs(beside, ours)) return StripFiller(beside.TrimEnd('.', ','));
                }
                if (j + 1 < rows.Count)
                {
                    var below = rows[j + 1].CellNear(heading.X, 12);
                    if (below != null && ReadsAsName(Tidy(below)) && !IsOurs(below, ours))
                        return StripFiller(Tidy(below).TrimEnd('.', ','));
                }
            }
        }

        // Covers a client heading that stands alone on its own line, taking the first cell of the
        // next line.
        for (var r = 0; r + 1 < lines.Count; r++)
        {
            if (!ClientHeading.IsMatch(Tidy(lines[r]))) continue;
            var name = FirstCell(lines[r + 1]);
            if (name != null && ReadsAsName(name) && !IsOurs(name, ours)) return StripFiller(name.TrimEnd('.', ','));
        }

        return ClientUnderCostCentre(rows, ours, payee)
            ?? ClientAsDepartment(lines, ours)
            ?? ClientUnderRecipientHeading(rows, ours, payee);
    }

    /// <summary>
    /// Accepts a department value only if it reads as a name, is not ours, has no team word and has
    /// at least two words.
    /// </summary>
    private static string? ClientAsDepartment(List<string> lines, IReadOnlyCollection<string> ours)
    {
        foreach (var line in lines)
        {
            var department = DepartmentLabel.Match(line);
            if (!department.Success) continue;
            var name = FirstCell(department.Groups[1].Value);
            if (name != null && ReadsAsName(name) && !IsOurs(name, ours) && !TeamWord.IsMatch(name)
                && name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length >= 2)
                return StripFiller(name.TrimEnd('.', ','));
        }
        return null;
    }

    /// <summary>
    /// Guesses the client from layout alone, trying our name with a client run on after it, an
    /// organisation then a person beside a recipient heading, a name under a reference heading in
    /// an invoice-number row, and a layout tied to two footer phrases.
    /// </summary>
    private static string? UnlabelledClient(List<PdfRow> rows, List<string> lines, IReadOnlyCollection<string> ours, string? payee)
    {
        string Clean(string name) => StripFiller(name.TrimEnd('.', ','));

        // A client must read as a name and be neither ours nor the payee.
        bool IsClient(string name) => ReadsAsName(name) && !IsOurs(name, ours)
                                      && (string.IsNullOrEmpty(payee) || !ClaimReadReportRules.NamesAgree(name, payee));

        // The header is the rows above the items heading row, or every row when there is none or
        // it is first.
        var items = rows.FindIndex(r => IsItemsHeading(string.Join("  ", r.Cells.Select(c => c.Text))));
        var header = items > 0 ? items : rows.Count;

        // Our own name with the client's run on after it.
        foreach (var row in rows.Take(header))
        {
            foreach (var cell in row.Cells)
            {
                foreach (var our in ours)
                {
                    var text = Tidy(cell.Text);
                    // The cell must start with our name and be longer than it; the remainder, less
                    // a "Ltd" and a separator, is the candidate.
                    if (text.Length <= our.Length || !text.StartsWith(our, StringComparison.OrdinalIgnoreCase)) continue;
                    var rest = AfterOurName.Replace(text.Substring(our.Length), string.Empty).Trim();
                    if (IsClient(rest) && !OurNameRunOn.IsMatch(rest)) return Clean(rest);
                }
            }
        }

        // An organisation then a person beside the recipient heading.
        foreach (var row in rows.Take(header))
        {
            if (row.Cells.Count <= 1 || !RecipientHeading.IsMatch(Tidy(row.Cells[0].Text))) continue;
            var person = OrgThenPerson.Match(Tidy(row.Cells[1].Text));
            if (person.Success && IsClient(person.Groups["person"].Value)) return Clean(person.Groups["person"].Value);
        }

        // A name under the reference heading of a row that also heads the invoice number.
        for (var s = 0; s + 1 < rows.Count; s++)
        {
            var cells = rows[s].Cells;
            if (!cells.Any(c => InvoiceNumberHeader.IsMatch(Tidy(c.Text)))) continue;
            foreach (var cell in cells)
            {
                if (!ReferenceHeader.IsMatch(Tidy(cell.Text))) continue;
                var below = rows[s + 1].CellNear(cell.X, 12);
                if (below != null && IsClient(Tidy(below))) return Clean(Tidy(below));
            }
        }

        // When either footer phrase appears, only the first row with an invoice-number heading is
        // used: a name in its first cell when the heading is not first, else a single-cell row
        // just above; otherwise null.
        if (lines.Any(l => l.Contains("Powered by Hnry", StringComparison.OrdinalIgnoreCase)
                           || l.Contains("Save these account details as a Payee", StringComparison.OrdinalIgnoreCase)))
        {
            for (var x = 0; x < rows.Count; x++)
            {
                var cells = rows[x].Cells;
                var number = cells.ToList().FindIndex(c => InvoiceNumberHeader.IsMatch(Tidy(c.Text)));
                if (number < 0) continue;

                if (number > 0 && IsClient(Tidy(cells[0].Text))) return Clean(Tidy(cells[0].Text));
                if (number == 0 && x > 0 && rows[x - 1].Cells is { Count: 1 } above && IsClient(Tidy(above[0].Text)))
                    return Clean(Tidy(above[0].Text));
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Reads the cell under a cost centre heading that lies between the neighbouring cells' X
    /// positions. Only the first such heading is tried, and null is returned when its value is not
    /// accepted.
    /// </summary>
    private static string? ClientUnderCostCentre(List<PdfRow> rows, IReadOnlyCollection<string> ours, string? payee)
    {
        for (var a = 0; a + 1 < rows.Count; a++)
        {
            var cells = rows[a].Cells;
            for (var d = 0; d < cells.Count; d++)
            {
                if (!CostCentreHeading.IsMatch(Tidy(cells[d].Text))) continue;

                var left = d > 0 ? cells[d - 1].X + 1 : double.MinValue;
                var right = d + 1 < cells.Count ? cells[d + 1].X - 1 : double.MaxValue;
                var below = rows[a + 1].Cells.FirstOrDefault(u => u.X >= left && u.X < right);
                var name = Tidy(below.Text ?? string.Empty);
                if (ReadsAsName(name) && !IsOurs(name, ours)
                    && (string.IsNullOrEmpty(payee) || !ClaimReadReportRules.NamesAgree(name, payee)))
                    return StripFiller(name.TrimEnd('.', ','));
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Only the first row whose first cell is a recipient heading is used; other cells in the same
    /// column are those within SameColumn of its X.
    /// </summary>
    private static string? ClientUnderRecipientHeading(List<PdfRow> rows, IReadOnlyCollection<string> provider, string? payee)
    {
        bool IsPayee(string text) => !string.IsNullOrEmpty(payee) && ClaimReadReportRules.NamesAgree(text, payee);

        for (var b = 0; b < rows.Count; b++)
        {
            if (rows[b].Cells.Count == 0) continue;
            var heading = rows[b].Cells[0];
            if (!RecipientHeading.IsMatch(Tidy(heading.Text))) continue;

            string? InColumn(PdfRow row)
            {
                var text = row.Cells.FirstOrDefault(c => Math.Abs(c.X - heading.X) <= SameColumn).Text;
                return text == null ? null : Tidy(text);
            }

            if (rows[b].Cells.Count > 1)
            {
                var beside = Tidy(rows[b].Cells[1].Text);
                // A non-heading cell beside the heading decides the result: with a colon heading a
                // name is returned, a value that is not the payee gives null, and only the payee's
                // own name lets the rows below be searched.
                if (!IsHeadingCell(beside))
                {
                    if (Tidy(heading.Text).EndsWith(':') && ReadsAsName(beside) && !IsOurs(beside, provider) && !IsPayee(beside))
                        return StripFiller(beside.TrimEnd('.', ','));
                    if (!IsPayee(beside)) return null;
                }
            }

            var below = rows.Skip(b + 1).Take(4).ToList();
            // Checks up to three rows below, skipping the payee's name; a name that is ours stops
            // the search with null.
            for (var i = 0; i < below.Count && i < 3; i++)
            {
                var name = InColumn(below[i]);
                if (name == null || !ReadsAsName(name)) continue;
                // A name ending in a trading-as phrase is joined with the next row's cell in the
                // same column.
                if (TradingAs.IsMatch(name) && i + 1 < below.Count && InColumn(below[i + 1]) is { } tradingName)
                    name = name + " " + tradingName;
                if (IsPayee(name)) continue;
                if (IsOurs(name, provider)) return null;
                // Trailing notes and any care-of clause are removed before the filler is stripped.
                return StripFiller(CareOfTail.Replace(TrailingNote.Replace(name, string.Empty), string.Empty).TrimEnd('.', ','));
            }
            return null;
        }
        return null;
    }

    /// <summary>
    /// A cell counts as a heading if it ends in a colon, is a ship-to or recipient caption, reads
    /// as a label, or contains "invoice".
    /// </summary>
    private static bool IsHeadingCell(string cell)
        => cell.EndsWith(':') || ShipTo.IsMatch(cell) || RecipientHeading.IsMatch(cell) || ReadsAsLabel(cell)
           || cell.Contains("invoice", StringComparison.OrdinalIgnoreCase);

    // The issuer's name at the far right of a row whose left cell is the recipient heading.
    private static string? IssuerBesideRecipientHeading(List<PdfRow> rows, IReadOnlyCollection<string> ours)
    {
        // The recipient heading must have no colon and the row under it a cell within 12 of the
        // heading; the second-last cell must be a recipient, ship-to or document caption, and the
        // last cell is the candidate.
        for (var a = 0; a + 1 < rows.Count; a++)
        {
            var cells = rows[a].Cells;
            if (cells.Count < 2 || !RecipientHeading.IsMatch(Tidy(cells[0].Text)) || Tidy(cells[0].Text).EndsWith(':'))
                continue;
            if (rows[a + 1].CellNear(cells[0].X, 12) == null) continue;

            var caption = Tidy(cells[cells.Count - 2].Text);
            if (!RecipientHeading.IsMatch(caption) && !ShipTo.IsMatch(caption) && !DocumentHeadingCell.IsMatch(caption))
                continue;

            var name = Tidy(cells[cells.Count - 1].Text);
            if (ReadsAsName(TrailingNote.Replace(name, string.Empty)) && !IsOurs(name, ours))
                return StripFiller(name.TrimEnd('.', ','));
        }
        return null;
    }

    /// <summary>
    /// A name is 3 to 80 characters, does not start with a digit, and has at most two digits; it
    /// has no colon, hash, email, date, web address or the word invoice. It is at most eight words,
    /// with fewer than two sentence words, and is not a label: "Please pay by" fails on "please"
    /// and "by".
    /// </summary>
    private static bool ReadsAsName(string? text)
    {
        if (text == null || text.Length < 3 || text.Length > 80) return false;
        if (!text.Any(char.IsLetter) || char.IsDigit(text[0]) || !LooksLikeWords(text)) return false;
        if (text.EndsWith(':') || EmailPattern.IsMatch(text) || DatePattern.IsMatch(text)) return false;
        if (text.StartsWith("www.", StringComparison.OrdinalIgnoreCase) || text.Contains('@')) return false;
        if (text.Contains(':') || text.Contains('#') || text.Count(char.IsDigit) > 2) return false;
        if (text.Contains("invoice", StringComparison.OrdinalIgnoreCase)) return false;

        var words = text.ToLowerInvariant().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length > 8 || words.Count(SentenceWords.Contains) >= 2) return false;
        return !ReadsAsLabel(text);
    }

    /// <summary>
    /// The text up to the first two-space gutter, trimmed, or null when there is none.
    /// </summary>
    private static string? FirstCell(string text)
        => text.Split("  ", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).FirstOrDefault();

    /// <summary>
    /// The first labelled value, cut at the gutter, that is not ours and has at least three
    /// characters and a letter, with filler and trailing dots or commas removed.
    /// </summary>
    private static string? FindLabelled(List<string> lines, Regex label, IReadOnlyCollection<string> ours)
    {
        foreach (var line in lines)
        {
            var m = label.Match(line);
            if (!m.Success) continue;
            var value = FirstCell(m.Groups[1].Value);
            if (!IsOurs(value, ours) && value != null && value.Length >= 3 && value.Any(char.IsLetter))
                return StripFiller(value.TrimEnd('.', ','));
        }
        return null;
    }

    // Mostly letters, and at least one word of three letters or more.
    private static bool LooksLikeWords(string text)
    {
        // At least 70 percent of the non-space characters must be letters: "Unit 4B" has 5 letters
        // in 6 and passes, "12-3456-7890" fails.
        var visible = text.Where(c => !char.IsWhiteSpace(c)).ToList();
        return visible.Count > 0
               && visible.Count(char.IsLetter) * 10 >= visible.Count * 7
               && text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Any(w => w.Count(char.IsLetter) >= 3);
    }

    /// <summary>
    /// Only texts of one or two words can be labels; "Due date:" is one because it starts with "due
    /// ", and "Total" is one by an exact match.
    /// </summary>
    private static bool ReadsAsLabel(string cell)
    {
        var text = cell.Trim().TrimEnd(':', '.', ',').ToLowerInvariant();
        if (text.Split(' ', StringSplitOptions.RemoveEmptyEntries).Length > 2) return false;
        return MetadataLabels.Contains(text)
               || MetadataLabels.Any(l => text.StartsWith(l + " ", StringComparison.Ordinal));
    }

    // Drops the underscores of a form's blank line.
    private static string StripFiller(string text)
    {
        // Trims underscores from both ends and turns inner ones into spaces, so "___Aa___Bb___"
        // becomes "Aa Bb"; a value made only of underscores is returned trimmed.
        var stripped = text.Trim('_', ' ', '\t').Replace("_", " ").Trim();
        return stripped.Length > 0 ? Regex.Replace(stripped, @"\s{2,}", " ") : text.Trim();
    }

    // The first line at the top of the page that reads as a business name.
    private static string? Letterhead(List<string> lines, IReadOnlyCollection<string> ours)
    {
        // Considers the first cells of the first six lines; a cell is passed over if it looks like
        // a label, date, invoice, statement or claim title, is ours, or has a date after it on its
        // line.
        var top = lines.Take(8).ToList();
        for (var b = 0; b < Math.Min(6, top.Count); b++)
        {
            var line = top[b];
            var name = FirstCell(line);
            if (name == null || name.Length < 3 || !name.Any(char.IsLetter) || !LooksLikeWords(name)
                || name.EndsWith(':') || name.Length > 80
                || name.Contains("invoice", StringComparison.OrdinalIgnoreCase)
                || name.Contains("statement", StringComparison.OrdinalIgnoreCase)
                || name.Contains("claim", StringComparison.OrdinalIgnoreCase)
                || DatePattern.IsMatch(name) || char.IsDigit(name[0])
                || DatePattern.IsMatch(line.Substring(Math.Min(line.Length, line.IndexOf(name, StringComparison.Ordinal) + name.Length)))
                || ReadsAsLabel(name) || IsOurs(name, ours))
                continue;

            var letterhead = StripFiller(name.TrimEnd('.', ','));
            // A longer first cell later in the top eight lines that starts with the same text and
            // reads as a name is preferred, so "Aa" followed by "Aa Bb Services" gives the longer
            // name.
            foreach (var next in top.Skip(b + 1))
            {
                var longer = FirstCell(next);
                if (longer != null && longer.Length > letterhead.Length
                    && longer.StartsWith(letterhead, StringComparison.OrdinalIgnoreCase) && ReadsAsName(longer))
                    return StripFiller(longer.TrimEnd('.', ','));
            }
            return letterhead;
        }
        return null;
    }
}
