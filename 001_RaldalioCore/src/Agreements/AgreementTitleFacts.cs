using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Agreements;

public static class AgreementTitleFacts
{
    /// <summary>
    /// The words a held-back title fact reads in, so the gap is named rather than left empty.
    /// </summary>
    public const string WithheldWords = "Not open to you";

    /// <summary>
    /// Only these exact labels count as contact details, matched after trimming and ignoring case.
    /// A label such as "Home phone" reads as Other and is never withheld as a contact.
    /// </summary>
    private static readonly HashSet<string> ClientContactLabels =
        new(["Primary contact", "Contact number", "Email", "Email address", "Phone", "Phone number", "Mobile",
            "Mobile number"], StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// What kind of fact a title row holds, read from its label: an NHI, a contact detail, or something else.
    /// </summary>
    public static AgreementTitleFact KindOf(string label)
    {
        string l = label.Trim();
        // Any label that begins with "NHI", such as "NHI number", counts as identity.
        if (l.StartsWith("NHI", StringComparison.OrdinalIgnoreCase))
            return AgreementTitleFact.Identity;
        return ClientContactLabels.Contains(l) ? AgreementTitleFact.Contact : AgreementTitleFact.Other;
    }

    /// <summary>
    /// The document with the held-back facts' words replaced and marked withheld.
    /// </summary>
    public static AgreementDocument Withhold(AgreementDocument doc, IReadOnlySet<AgreementTitleFact> withheld)
    {
        // With nothing to hold back, the same document instance is returned, not a copy.
        if (withheld.Count == 0 || doc.Title.Count == 0)
            return doc;
        // Labels stay and only values change, so the reader still sees which fact was withheld.
        return doc with
        {
            Title = doc.Title.Select(f => withheld.Contains(KindOf(f.Label))
                ? f with { Value = WithheldWords, Withheld = true }
                : f).ToList(),
        };
    }
}
