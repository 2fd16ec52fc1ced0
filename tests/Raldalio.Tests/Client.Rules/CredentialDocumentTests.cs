/*
 * Checks the HR credential readers: parsing a passport's machine-readable lines and the labelled
 * text of police checks and licences, refusing documents past their date, filling a second read
 * into the gaps left by the first, and warning when the document's person differs from the record.
 */
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace Raldalio.Tests.Client.Rules;

/// <summary>What a dropped HR credential reads as, and what is refused or warned about.</summary>
public class CredentialDocumentTests
{
    /// <summary>
    /// A passport page given as plain text: a heading line, then the two machine-readable lines the
    /// parser takes its fields from.
    /// </summary>
    private const string Passport =
        "NEW ZEALAND PASSPORT\nP<NZLTAYLOR<<ANNA<MARIA<<<<<<<<<<<<<<<<<<<<<\nLA12345675NZL8503127F3104013<<<<<<<<<<<<<<04\n";

    [Fact]
    public void A_passport_page_is_read_from_its_machine_readable_lines()
    {
        var read = CredentialDocumentParser.Parse(HrCredentialFiles.Passport, Passport)!;

        Assert.Equal(IdentityDocumentType.Passport, read.DocumentType);
        Assert.Equal("LA1234567", read.Reference);
        Assert.Equal("NZL", read.Country);
        Assert.Equal(new DateTime(2031, 4, 1), read.Expires);
        Assert.Equal(new DateTime(1985, 3, 12), read.DateOfBirth);
    }

    [Theory]
    [InlineData(HrCredentialFiles.PoliceCheck, "Vetting result\nRequest ID: NZP123456\nDate of result: 12/03/2025\nThere is no criminal record to release.", "Current", "NZP123456")]
    [InlineData(HrCredentialFiles.DriverLicence, "DRIVER LICENCE\n5a AB123456\n4b Expiry 01/02/2030\nClass 1F", "Full", "AB123456")]
    public void The_facts_a_form_asks_for_are_read_beside_their_labels(string category, string text, string word, string reference)
    {
        var read = CredentialDocumentParser.Parse(category, text)!;

        // A police check reports an Outcome and a licence a LicenceClass, so the test compares
        // whichever one is set against a single expected word.
        Assert.Equal(word, (object?)read.Outcome?.ToString() ?? read.LicenceClass?.ToString());
        Assert.Equal(reference, read.Reference);
        Assert.True(read.HasAny);
    }

    [Theory]
    [InlineData(HrCredentialFiles.DriverLicence, "2026-01-31", null, true)]
    [InlineData(HrCredentialFiles.DriverLicence, "2026-03-01", null, false)]
    [InlineData(HrCredentialFiles.PoliceCheck, null, "2022-01-01", true)]
    [InlineData(HrCredentialFiles.PoliceCheck, null, "2024-01-01", false)]
    public void A_document_out_of_date_is_refused(string category, string? expires, string? checkedOn, bool refused)
    {
        var read = new CredentialDocumentRead
        {
            Category = category,
            Expires = expires is null ? null : DateTime.Parse(expires),
            Checked = checkedOn is null ? null : DateTime.Parse(checkedOn),
        };

        // Against the fixed check day, a licence that expired the day before is refused and one
        // expiring about a month later is not. With three police-check years, a check over four
        // years old is refused and one about two years old is not.
        var refusal = CredentialDropRules.ExpiredRefusal(read, "scan.pdf", new DateTime(2026, 2, 1), policeCheckYears: 3);

        Assert.Equal(refused, refusal is not null);
    }

    [Fact]
    public void A_later_file_fills_only_what_the_first_left_unread_and_a_different_person_is_warned_of()
    {
        var first = new CredentialDocumentRead { Category = HrCredentialFiles.Passport, Reference = "LA1234567" };
        var second = CredentialDocumentParser.Parse(HrCredentialFiles.Passport, Passport)!;

        // Gaps keeps only what the second read adds, so the reference both reads share comes back
        // null and the country, read only by the second, is kept.
        var gaps = CredentialDocumentRead.Gaps(first, second);
        // The names match and the birth date is one day off, so exactly one warning comes back,
        // about the date of birth.
        var warnings = CredentialIdentityCheck.Warnings(second, "Maria", "Taylor", new DateTime(1985, 3, 13)).ToList();

        Assert.Null(gaps.Reference);
        Assert.Equal("NZL", gaps.Country);
        Assert.Single(warnings);
        Assert.Contains("date of birth", warnings[0]);
    }
}
