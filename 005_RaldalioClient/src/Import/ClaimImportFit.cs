/*
 * Decides whether a parsed invoice can fill a claim for one client. It rejects non-invoices first,
 * then bills whose NHI or labelled client name belongs to someone else, and only then matches a
 * payee and a purpose. Decide runs these checks in that order, calls MatchPayee for the payee and
 * uses the name helpers for client names. Names are compared as upper-cased word lists or sets,
 * and NameOnPage and OneSlip tolerate one-letter misreadings and prefixes. No state is kept
 * between calls, and every verdict comes back as a ClaimInvoiceFit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Raldalio.Client.Import;

/// <summary>
/// Checks whether a parsed invoice fits a claim: that it is an invoice, that it is for this client, which payee it is
/// from and which purpose it may be for.
///
/// All pure functions over the parser's output. The verdict is returned as a <see cref="ClaimInvoiceFit"/> for the caller
/// to carry through to the form.
/// </summary>
public static class ClaimImportFit
{
    // Separators stripped from a line before an NHI is looked for on it.
    private static readonly char[] NonAlphanumeric = [' ', ',', '.', ':', ';', '·', '—', '-', '(', ')', '[', ']', '/', '#', '\t', '"', '\''];

    /// <param name="clientNames">Every name the client may be known by. Empty when there is none.</param>
    public static ClaimInvoiceFit Decide(
        ClaimInvoicePdf parsed,
        IReadOnlyList<string> clientNames,
        string clientNhi,
        IReadOnlyList<ClaimPayee> payees,
        IReadOnlyList<string> purposeLabels)
    {
        if (!parsed.IsInvoice)
        {
            return new ClaimInvoiceFit(ClaimFitOutcome.NotUsable);
        }

        string ownNhi = TaxNumber.NormaliseNhi(clientNhi);
        string billNhi = TaxNumber.NormaliseNhi(parsed.NhiNumber);

        // Client first — an invoice not for her is not something the other findings are worth giving.
        if (billNhi != null && ownNhi != null && billNhi != ownNhi)
        {
            // This rejection needs both NHIs to normalise to non-null values. A missing NHI on
            // either side falls through to the name checks.
            return new ClaimInvoiceFit(ClaimFitOutcome.WrongClient, OtherClientName: parsed.ClientName, OtherClientNhi: parsed.NhiNumber);
        }

        // Blank names, and names that split into no words, are dropped. When knownNames ends up
        // empty, only the NHI can show that the client is named.
        List<List<string>> knownNames = [.. clientNames.Where(n => !string.IsNullOrWhiteSpace(n)).Select(NameWords).Where(t => t.Count > 0)];

        // The client counts as named when her NHI, or one of her names, appears on any line of the page.
        bool namedClient = (ownNhi != null && parsed.TextLines.Any(line => ContainsNhi(line, ownNhi))) ||
                           (knownNames.Count > 0 && parsed.TextLines.Any(line =>
                           {
                               // Tokens upper-cases the line and splits it, so this match ignores
                               // case and most punctuation.
                               HashSet<string> onLine = Tokens(line);
                               return knownNames.Any(known => NameOnPage(known, onLine));
                           }));

        // A labelled client name on a typed invoice that matches none of her names is someone else's bill.
        if (!namedClient && !parsed.FromScan && !parsed.ClientNameUnlabelled &&
            parsed.ClientName is { Length: > 0 } namedAs)
        {
            List<string> onPage = NameWords(namedAs);
            // The comparison runs in both directions, so either side may carry extra middle names
            // or a shortened first name. Scanned pages and unlabelled names never reach this
            // rejection; they only produce the warning below.
            if (onPage.Count > 0 &&
                !knownNames.Any(known =>
                    NameOnPage(known, [.. onPage]) || NameOnPage(onPage, [.. known])))
            {
                return new ClaimInvoiceFit(ClaimFitOutcome.WrongClient, OtherClientName: parsed.ClientName);
            }
        }

        // An unnamed client does not block the fit. It only adds this warning.
        List<string> warnings = namedClient
            ? []
            : ["The invoice does not name this client anywhere that could be read. Check the paper is theirs before the form is filled."];

        // Payee.
        (int? payeeIndex, PayeeMatch payeeMatch, string payeeName) = MatchPayee(parsed, payees);

        // Purpose — the one recorded against the matched payee, when it is still in the list.
        string recordedPurpose = payeeIndex is int i && payees[i].PurposeLabel is { Length: > 0 } stored
            ? purposeLabels.FirstOrDefault(p => string.Equals(p, stored, StringComparison.OrdinalIgnoreCase))
            : null;

        // The stored purpose is used only if a label equal to it, ignoring case, is still in
        // purposeLabels. Otherwise this is null.
        string purposeLabel = recordedPurpose;

        // Otherwise a purpose label that appears on the page, used only when exactly one does.
        List<string> invoicedPurposes = [.. purposeLabels.Where(p => p.Length > 0 && parsed.TextLines.Any(l => l.Contains(p, StringComparison.OrdinalIgnoreCase)))];

        // The payee's purpose wins. Otherwise the one label found on the page is used, and two or
        // more found labels give null. UnmatchedPayeeName is filled only when no payee matched.
        return new ClaimInvoiceFit(
            ClaimFitOutcome.Fits,
            Warnings: warnings,
            MatchedPayeeIndex: payeeIndex,
            PayeeMatchedBy: payeeMatch,
            UnmatchedPayeeName: payeeIndex is null ? payeeName : null,
            MatchedPurpose: purposeLabel ?? (invoicedPurposes.Count == 1 ? invoicedPurposes[0] : null),
            PurposeFromPayee: purposeLabel != null);
    }

    /// <summary>
    /// Which payee the invoice is for. The tax number is the answer; otherwise the first payee whose name fits the
    /// invoice's payee name, and after that the first payee whose whole name appears on a line of the page.
    /// </summary>
    private static (int? Index, PayeeMatch Match, string Name) MatchPayee(ClaimInvoicePdf parsed, IReadOnlyList<ClaimPayee> payees)
    {
        // If the invoice's tax number normalises to null, the number search is skipped and
        // matching goes straight to names.
        string gst = TaxNumber.Normalise(parsed.GstNumber);
        if (gst != null)
        {
            for (int i = 0; i < payees.Count; i++)
            {
                // The first payee with an equal normalised IRD number wins. A payee whose number
                // normalises to null cannot equal a non-null gst.
                if (TaxNumber.Normalise(payees[i].IrdNumber) == gst)
                {
                    return (i, PayeeMatch.Number, null);
                }
            }
        }

        string candidate = parsed.PayeeName;
        // With no payee name on the invoice this is null, and the loop below then matches nothing.
        HashSet<string> nameTokens = candidate is { Length: > 0 } ? Tokens(candidate) : null;
        for (int i = 0; i < payees.Count; i++)
        {
            HashSet<string> payeeTokens = Tokens(payees[i].Name);
            // Either set may contain the other. For example, payee "Acme Physio Limited" gives
            // {ACME, PHYSIO, LTD}, which matches an invoice name of "ACME PHYSIO LTD" or just
            // "Acme Physio".
            if (payeeTokens.Count != 0 && nameTokens != null &&
                (payeeTokens.IsSubsetOf(nameTokens) || nameTokens.IsSubsetOf(payeeTokens)))
            {
                return (i, PayeeMatch.Name, null);
            }
        }

        for (int i = 0; i < payees.Count; i++)
        {
            HashSet<string> payeeTokens = Tokens(payees[i].Name);
            // The whole payee name must sit on a single line. Words spread across several lines do
            // not count.
            if (payeeTokens.Count != 0 && parsed.TextLines.Any(line => payeeTokens.IsSubsetOf(Tokens(line))))
            {
                return (i, PayeeMatch.Name, null);
            }
        }

        // The invoice's own payee name is handed back so it can be shown as unmatched.
        return (null, PayeeMatch.None, parsed.PayeeName);
    }

    // The client's NHI on a line, as one word or split across two adjacent words.
    private static bool ContainsNhi(string line, string nhi)
    {
        // The comparison is exact, so nhi must already be upper case with no separators. For
        // example, "ab 123" splits into AB and 123, whose join matches AB123.
        string[] parts = line.ToUpperInvariant().Split(NonAlphanumeric, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < parts.Length; i++)
        {
            // Only two adjacent pieces are joined, so an NHI broken into three pieces is not
            // found.
            if (parts[i] == nhi || i + 1 < parts.Length && parts[i] + parts[i + 1] == nhi)
            {
                return true;
            }
        }

        return false;
    }

    // Upper case and trailing colon trimmed, "LIMITED" read as "LTD".
    private static HashSet<string> Tokens(string text) =>
        [.. text.Split([' ', ',', '.', '·', '—', '-', '(', ')', '[', ']', '/'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(t => t.ToUpperInvariant().TrimEnd(':'))
                .Select(t => t == "LIMITED" ? "LTD" : t)];

    /// <summary>
    /// Whether two names are the same person's: either name's words found among the other's.
    /// </summary>
    public static bool SamePerson(string a, string b)
    {
        // A blank name on either side never counts as a match.
        if (string.IsNullOrWhiteSpace(a) || string.IsNullOrWhiteSpace(b))
        {
            return false;
        }

        List<string> an = NameWords(a);
        List<string> bn = NameWords(b);

        return an.Count > 0 && bn.Count > 0 &&
            (NameOnPage(an, [.. bn]) || NameOnPage(bn, [.. an]));
    }

    /// <summary>
    /// Unlike Tokens, a hyphen does not split words here, so hyphenated names stay whole and only
    /// their outer hyphens are trimmed. LIMITED is not rewritten, and order is kept because the
    /// first and last positions matter.
    /// </summary>
    private static List<string> NameWords(string text) =>
        [.. text.Split([' ', ',', '.', '·', '—', '(', ')', '[', ']', '/', ':'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                .Select(t => t.Trim('-').ToUpperInvariant())
                .Where(t => t.Length > 0)];

    /// <summary>
    /// Whether a name appears among the words on the page. A hyphenated word counts when all its parts do, and a
    /// hyphenated surname when one part does or is one slip from a word. The first and last words may otherwise be one
    /// slip from a word on the page, and the first word a prefix of one or the other way round; middle words are not
    /// required.
    /// </summary>
    private static bool NameOnPage(IReadOnlyList<string> name, HashSet<string> onPage)
    {
        for (int j = 0; j < name.Count; j++)
        {
            string word = name[j];
            bool surname = j == name.Count - 1;
            // Each word must be found or excused; the first word that fails makes the whole name
            // fail.
            if (onPage.Contains(word))
            {
                continue;
            }

            string[] parts = word.Split('-', StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length > 1)
            {
                if (parts.All(onPage.Contains))
                {
                    continue;
                }

                // A hyphenated surname needs only one part present, or a part of five or more
                // letters within one slip of a page word.
                if (surname && parts.Any(p => onPage.Contains(p) || p.Length >= 5 && onPage.Any(t => OneSlip(p, t))))
                {
                    continue;
                }
            }

            // Middle words are excused once exact and hyphen matches have failed.
            if (j > 0 && !surname)
            {
                continue;
            }

            // A single-word name is its own surname, so it gets no prefix allowance. A first word
            // passes on one slip (five or more letters) or a prefix either way, e.g. JON and
            // JONATHAN. A surname passes only on one slip, e.g. SMYTH and SMITH.
            if (!onPage.Any(t => word.Length >= 5 && OneSlip(word, t) ||
                    !surname && t.Length >= 2 &&
                    (word.StartsWith(t, StringComparison.Ordinal) || t.StartsWith(word, StringComparison.Ordinal))))
            {
                return false;
            }
        }

        // An empty name never counts as present.
        return name.Count > 0;
    }

    // One transcription slip between two names: the same length with one letter changed, or one present in one and not the other.
    private static bool OneSlip(string a, string b)
    {
        // A length gap of two or more needs at least two edits, so it fails at once.
        if (Math.Abs(a.Length - b.Length) > 1)
        {
            return false;
        }

        int i = 0, j = 0, slips = 0;
        while (i < a.Length && j < b.Length)
        {
            if (a[i] == b[j])
            {
                i++;
                j++;
            }
            else if (++slips > 1)
            {
                return false;
            }
            else if (a.Length > b.Length)
            {
                // The longer string skips a character, treating it as the inserted one.
                i++;
            }
            else if (b.Length > a.Length)
            {
                j++;
            }
            else
            {
                // With equal lengths, the only possible slip is a changed letter, so both strings
                // step past it.
                i++;
                j++;
            }
        }

        // Characters left over at either end also count as slips. For example, SMITH against
        // SMITHS leaves one character in b, giving 1, which passes.
        return slips + (a.Length - i) + (b.Length - j) <= 1;
    }
}
