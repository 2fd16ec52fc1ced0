namespace Raldalio.Application.DTOs.Training;

/// <summary>
/// What the model could make of one picture of a paper certificate.
///
/// <see cref="Read"/> says whether anything came back at all, which tells
/// the screen to put up the help box.
/// </summary>
public sealed class TrainingCertificateReadDto
{
    /// <summary>
    /// Whether the model gave an answer back. False leaves the box standing
    /// with the picture in it and the message in <see cref="Problem"/>.
    /// </summary>
    public bool Read { get; set; }

    /// <summary>
    /// Set when nothing could be read, and to the visitor, not to a log.
    /// Blank when <see cref="Read"/> is true.
    /// </summary>
    public string? Problem { get; set; }

    /// <summary>
    /// The model's own answer to whether this is a certificate at all - a
    /// payslip, a photo of the wrong shelf.
    /// </summary>
    public bool NotCertificate { get; set; }

    /// <summary>
    /// What else we think it is, in the model's own words, for the message
    /// back to the person. Blank when it is a certificate.
    /// </summary>
    public string? NotCertificateWhat { get; set; }

    /// <summary>The name on the certificate, as printed, kept for the card.</summary>
    public string? NameAsPrinted { get; set; }

    /// <summary>
    /// The crowd member the name is taken to be, when one could be matched.
    /// Null otherwise, which is a guess withheld.
    /// </summary>
    public int? UserId { get; set; }

    /// <summary>More than one name on the picture.</summary>
    public bool TwoPeople { get; set; }

    /// <summary>
    /// What the thing printed on the paper called itself, kept whether or
    /// not it matched a <see cref="CourseId"/>, so the card can say what
    /// was read.
    /// </summary>
    public string? TitleAsPrinted { get; set; }

    /// <summary>
    /// True where the title printed was a code - CCNA, IGCSE - and
    /// <see cref="CourseId"/> is what it stands for.
    /// </summary>
    public bool TitleIsCode { get; set; }

    /// <summary>The course the title read matched to, when it found one.</summary>
    public int? CourseId { get; set; }

    /// <summary>
    /// A further course the certificate is taken to record alongside
    /// <see cref="CourseId"/>, when there is one.
    /// </summary>
    public int? MeanCourseId { get; set; }

    /// <summary>Professional development level, when the title named one and we keep it.</summary>
    public int? Level { get; set; }

    /// <summary>The kind of course a record of this one is made as.</summary>
    public TrainingType? SuggestedType { get; set; }

    /// <summary>
    /// The provider or scheme the course belongs to, where the title maps
    /// onto one - Udemy, Coursera.
    /// </summary>
    public string? Provider { get; set; }

    /// <summary>The organisation the certificate was awarded by, as printed.</summary>
    public string? Issuer { get; set; }

    /// <summary>NZQF reference where printed.</summary>
    public string? Nzqf { get; set; }

    /// <summary>New Zealand Student Number where printed.</summary>
    public string? Nsn { get; set; }

    /// <summary>
    /// The issuer's own certificate or transcript number where there is one
    /// that means anything.
    /// </summary>
    public string? Number { get; set; }

    /// <summary>When the work was finished, where the certificate says.</summary>
    public DateTime? CompletedOn { get; set; }

    /// <summary>When the certificate was issued, where the certificate says.</summary>
    public DateTime? IssuedOn { get; set; }

    /// <summary>
    /// One unit or module of a multi-part qualification rather than the
    /// whole of it, where the paper says so - "Accredited Module",
    /// "Accredited Unit".
    /// </summary>
    public bool PartOnly { get; set; }
}
