using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Services;

/// <summary>
/// The link between the system and one bank, and the keys that prove it.
/// </summary>
/// <remarks>
/// <para>
/// SSH and PGP are two separate pairs and nothing ties them together: the SSH
/// pair secures the connection itself, the PGP pair secures the files.
/// The private keys are stored sealed.
/// </para>
/// </remarks>
public class BankLink
{
	public int Id { get; set; }

	public BankLinkBank Bank { get; set; }

	/// <summary>Our public half of the OpenSSH key pair, as written in authorized_keys.</summary>
	public string SshPublicKey { get; set; } = string.Empty;

	/// <summary>The fingerprint of the pair, as shown to the bank.</summary>
	public string SshFingerprint { get; set; } = string.Empty;

	/// <summary>Our private key, sealed at rest.</summary>
	public string SshPrivateKeySealed { get; set; } = string.Empty;

	/// <summary>Our public half of the PGP key pair, ASCII-armoured.</summary>
	public string PgpPublicKey { get; set; } = string.Empty;

	/// <summary>The fingerprint of the PGP pair.</summary>
	public string PgpFingerprint { get; set; } = string.Empty;

	/// <summary>Our private key, sealed at rest.</summary>
	public string PgpPrivateKeySealed { get; set; } = string.Empty;

	/// <summary>
	/// When this key set was generated.
	/// </summary>
	public DateTime MadeAt { get; set; }

	public int MadeBy { get; set; }
}

/// <summary>
/// A report on how a claim form was read, kept in the tenant database.
/// </summary>
public class ClaimReadReport
{
	public int Id { get; set; }

	/// <summary>Where the report came from.</summary>
	public ClaimReadReportSource Source { get; set; }

	/// <summary>The reading's outcome at the time.</summary>
	public ClaimReadOutcome Outcome { get; set; }

	/// <summary>The name of the file that was read.</summary>
	public string FileName { get; set; } = string.Empty;

	/// <summary>
	/// Status tracks the report's handling, which is separate from the reading's Outcome.
	/// </summary>
	public ClaimReadReportStatus Status { get; set; }
	/// <summary>The client the form was read for, if known.</summary>
	public int? ClientId { get; set; }

	/// <summary>The service claim the form was read for, if known.</summary>
	public int? ServiceClaimId { get; set; }

	/// <summary>Our reading at the time of the report.</summary>
	public string? ReadJson { get; set; }

	/// <summary>The values read off the form.</summary>
	public string? AnswersJson { get; set; }

	/// <summary>
	/// True when the answers were taken from the claim rather than read off the form.
	/// </summary>
	public bool AnswersFromClaim { get; set; }

	/// <summary>The text of the form's pages.</summary>
	public string? PageText { get; set; }

	/// <summary>A plain-language summary of the form.</summary>
	public string? FormSummary { get; set; }

	/// <summary>The person's free text.</summary>
	public string? Note { get; set; }

	/// <summary>The system version that produced the report.</summary>
	public string? AppVersion { get; set; }

	public DateTime ReportedAt { get; set; }

	public int ReportedById { get; set; }

	/// <summary>When the report was last checked.</summary>
	public DateTime? CheckedAt { get; set; }

	/// <summary>The version the report was checked under.</summary>
	public string? CheckedVersion { get; set; }

	/// <summary>What outcome the check earned.</summary>
	public ClaimReadOutcome? CheckedOutcome { get; set; }

	/// <summary>
	/// The reading made under <see cref="CheckedVersion"/>.
	/// </summary>
	public string? CheckedReadJson { get; set; }

	/// <summary>
	/// Set together with ClosedById when the report is closed.
	/// </summary>
	public DateTime? ClosedAt { get; set; }

	public int? ClosedById { get; set; }

	public DateTime? ModifiedAt { get; set; }

	public int? ModifiedById { get; set; }
}
/// <summary>
/// One contribution rate for a client: a per day amount charged from a given date.
/// </summary>
public class ClientContribution
{
	/// <summary>At most this much written behind a contribution.</summary>
	public const int NoteMax = 500;

	public int Id { get; set; }

	public int ClientId { get; set; }

	/// <summary>The day the rate starts.</summary>
	public DateTime FromDate { get; set; }

	/// <summary>
	/// A per-day amount. A rate stays in force from FromDate until a later rate starts.
	/// </summary>
	public decimal DailyAmount { get; set; }

	/// <summary>
	/// Length is capped at NoteMax.
	/// </summary>
	public string? Note { get; set; }

	/// <summary>
	/// How the rate came to be recorded.
	/// </summary>
	public ClientContributionSource Source { get; set; }

	public DateTime CreatedAt { get; set; }

	public int? CreatedBy { get; set; }

	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }
}

/// <summary>
/// One deposit book held for a client.
/// </summary>
public class ClientDeposit
{
	public int Id { get; set; }

	public int ClientId { get; set; }

	public DateTime CreatedAt { get; set; }

	public int? CreatedBy { get; set; }

	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }

	public virtual ICollection<ClientDepositMovement> Movements { get; set; } = new List<ClientDepositMovement>();

	/// <summary>What was decided about the money left when the client exited.</summary>
	public virtual ICollection<ClientDepositExitDecision> ExitDecisions { get; set; } =  new List<ClientDepositExitDecision>();
}

/// <summary>
/// What became of a client's deposit book once a decision was made at exit.
/// </summary>
public class ClientDepositExitDecision
{
	public int Id { get; set; }

	public int DepositId { get; set; }

	public virtual ClientDeposit Deposit { get; set; } =  null!;
	/// <summary>
	/// The service document the decision relates to, if any.
	/// </summary>
	public int? ServiceDocumentId { get; set; }

	public DepositExitOutcome Outcome { get; set; }

	/// <summary>The amount left unspent at exit.</summary>
	public decimal UnspentAtExit { get; set; }

	public string Reason { get; set; } = string.Empty;

	public DateTime CreatedAt { get; set; }

	public int? CreatedBy { get; set; }

	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }
}

/// <summary>
/// One movement of money into or out of a deposit book.
/// </summary>
public class ClientDepositMovement
{
	public int Id { get; set; }

	public int DepositId { get; set; }

	public virtual ClientDeposit Deposit { get; set; } =  null!;

	public DepositMovementKind Kind { get; set; }

	public DateTime MovementDate { get; set; }

	/// <summary>
	/// Whether money goes in or out is given by Kind.
	/// </summary>
	public decimal Amount { get; set; }

	/// <summary>
	/// A reference for the movement, such as a payment note number.
	/// </summary>
	public string? Reference { get; set; }

	public FundsArrivalMethod? HowItArrived { get; set; }

	/// <summary>
	/// The bank's own identifier for the deposit or transfer.
	/// </summary>
	public string? BankReference { get; set; }

	/// <summary>
	/// The system user who handed over the money. Left null when they are not
	/// a user, in which case <see cref="ReceivedFromName"/> names them.
	/// </summary>
	public int? ReceivedFromUserId { get; set; }

	/// <summary>
	/// The name of whoever handed over the money.
	/// </summary>
	public string? ReceivedFromName { get; set; }

	/// <summary>
	/// The account the money was paid to.
	/// </summary>
	public string? PaidToAccount { get; set; }

	public string? Reason { get; set; }

	public DateTime CreatedAt { get; set; }

	public int? CreatedBy { get; set; }

	public bool IsDeleted { get; set; }

	public DateTime? DeletedAt { get; set; }

	public int? DeletedBy { get; set; }
}
