/*
 * Form objects for the profile editor: each holds its fields' state, answers display questions
 * (labels, notes, which fields show) and has a SaveAsync or DraftAsync that calls the editor's
 * API. SaveAsync checks fields in order and returns the first problem as text to show; null means
 * the save went through. TransferingLine ends a service line in one of three ways, may create a
 * successor line first, records an exit document, uploads files, and undoes a created line when a
 * later step fails. ExitMail fetches the exit notice and opens it in the user's mail program,
 * returning a message and its kind. The smaller classes carry one value for matching list items.
 */
using Raldalio.Application.DTOs.Consents;
using Raldalio.Application.DTOs.Documents;
using Raldalio.Application.DTOs.Funding;
using Raldalio.Application.DTOs.Services;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client;
using Raldalio.Client.Profile;
using Raldalio.Core.Entities.Tenant.Consents;
using Raldalio.Core.Enums;
using Raldalio.Core.Services;
using EvtaRel.UI.Services;

namespace EvtaRel.UI.Profile.Edit;

public sealed partial class ProfileEditor
{
	/// <summary>A consent being added, or an existing one opened to change what it says.</summary>
	private sealed partial class ConsentForm
	{
		/// <summary>
		/// A server failure is caught and turned into display text by editor.Refused rather than
		/// thrown to the caller.
		/// </summary>
		internal async Task<string?> SaveAsync()
		{
			if (WhoseIts() is not { } kind)
			{
				return "Choose the kind of consent.";
			}

			if (!given.TryParse(out DateTime? givenOn) || givenOn is null)
			{
				return "Give the day it was given.";
			}

			// The selected index is used into ConsentRules.MediaUses below, so an unpicked list
			// (-1) has to be stopped here.
			if (kind == ConsentKind.MediaUse && use.SelectedIndex < 0)
			{
				return "Choose what it may be used for.";
			}

			// A Blank of null counts as not given; at least one of name or organisation must be
			// filled.
			if (kind != ConsentKind.MediaUse && name.Blank is null && organisation.Blank is null)
			{
				return "Give the person's name, or the organisation's.";
			}

			SaveClientConsentRequest request = new SaveClientConsentRequest
			{
				Kind = kind,
				MediaUse = kind == ConsentKind.MediaUse
					? ConsentRules.MediaUses[use.SelectedIndex]
					: null,
				Name = name.Blank,
				Relationship = relationship.Blank,
				Organisation = organisation.Blank,
				Note = note.Blank,
				GivenOn = givenOn.Value
			};

			try
			{
				// A null consent means a new one is being added; otherwise the existing one is
				// updated by its Id.
				if (consent is null)
				{
					await editor._api.AddClientConsentAsync(user.Id, request);
				}
				else
				{
					await editor._api.UpdateClientConsentAsync(user.Id, consent.Id, request);
				}

				return null;
			}
			catch (Exception e)
			{
				return editor.Refused(e);
			}
		}
	}

	/// <summary>
	/// The open form for ending a line: an ordinary end, an end in error, or a transfer to
	/// another line of the same person.
	/// </summary>
	private sealed class TransferingLine
	{
		public ServiceLineListDto line = null!;
		public ServiceTypeDto? successorType;
		/// <summary>
		/// Its Selected value is compared with ExitBranchTransfer and ExitBranchError; any other
		/// value is an ordinary ending.
		/// </summary>
		public SelectField branch = null!;
		/// <summary>
		/// When true, an error ending is sent for approval instead of taking effect on save, which
		/// changes RecordsAtOnce, SaveLabel and NoticeText.
		/// </summary>
		public bool errorNeedsApproval;
		/// <summary>
		/// Together with transferTo, decides whether a transfer moves into this line or opens a new
		/// one.
		/// </summary>
		public ServiceLineListDto? existingSuccessor;
		public SelectField? transferTo;
		public bool successorHasSa;
		public ProfileEditor editor = null!;
		public DateField lastDay = null!;
		public DateField received = null!;
		public AreaField whatWasWrong = null!;
		public SelectField reason = null!;
		/// <summary>
		/// When set, SaveAsync updates this exit document instead of creating another.
		/// </summary>
		public ServiceDocumentListDto? correcting;
		public AreaField outcomes = null!;
		public AreaField comments = null!;
		/// <summary>
		/// Used as the ServiceClientId of a successor line created by a transfer.
		/// </summary>
		public int clientId;

		internal bool IsSuccessorCandidate(ServiceLineListDto l)
		{
			// Assumes successorType is set; calling it otherwise throws a NullReferenceException.
			return l.Id != line.Id && l.ServiceTypeId == successorType!.Id;
		}

		internal bool Transferring()
		{
			return branch.Selected == ExitBranchTransfer;
		}

		internal bool ErrorEnding()
		{
			return branch.Selected == ExitBranchError;
		}

		internal bool OrdinaryEnding()
		{
			return !Transferring() && !ErrorEnding();
		}

		internal string? Footnote()
		{
			return OrdinaryEnding() ? EndingFootnote : null;
		}

		internal bool RecordsAtOnce()
		{
			// && binds tighter than ||: true for every transfer, and for an error ending only when
			// it needs no approval.
			return Transferring() || ErrorEnding() && !errorNeedsApproval;
		}

		internal string? SaveLabel()
		{
			if (Transferring())
			{
				return "Record the transfer";
			}

			// Null for ordinary endings and for error endings that need approval.
			return ErrorEnding() && !errorNeedsApproval ? "Record it" : null;
		}

		internal string PendingLabel()
		{
			return RecordsAtOnce() ? "Not recorded yet" : "Not sent yet";
		}

		/// <summary>Whether the transfer opens a new line rather than moving to the one already there.</summary>
		internal bool CreatesSuccessor()
		{
			if (!Transferring())
			{
				return false;
			}

			// If transferTo shows the existing successor's LineLabel, the support moves into that
			// line and this is false; another selection, a null transferTo, or no existing
			// successor gives true.
			return existingSuccessor is null || transferTo?.Selected != LineLabel(existingSuccessor);
		}

		internal bool SaCarriesOver()
		{
			// An existing successor's SA carries over only when the transfer moves into that line;
			// a newly created line never carries one.
			return !CreatesSuccessor() && successorHasSa;
		}

		internal string? TransferSaNote()
		{
			if (!Transferring())
			{
				return null;
			}

			// Only shows the rule's text through RuleNote; SaveAsync passes the same rule to
			// editor.Rule, which can stop the save.
			return editor.RuleNote(ServiceExitRules.TransferSaRule(successorType!.Name, SaCarriesOver()));
		}

		internal bool ShowsLastDay()
		{
			return !ErrorEnding();
		}

		internal string? LastDayNote()
		{
			// No note for error endings or while the last day is empty or unreadable.
			if (ErrorEnding() || !lastDay.TryParse(out DateTime? day) || !day.HasValue)
			{
				return null;
			}

			return ServiceExitRules.SundayRule(day);
		}

		internal bool ShowsReceived()
		{
			return !ErrorEnding();
		}

		internal bool ShowsReason()
		{
			return !ErrorEnding();
		}

		internal bool ShowsOutcomes()
		{
			return !ErrorEnding();
		}

		internal bool ShowsComments()
		{
			return !ErrorEnding();
		}

		internal string? NoticeText()
		{
			if (Transferring())
			{
				return "A transfer needs no approval — the person has not stopped receiving support, so nobody signs it off. It takes effect when it is recorded.";
			}

			if (!ErrorEnding())
			{
				return null;
			}

			return (errorNeedsApproval
					? "Money is left on the client's deposit with nothing decided about it, so a general manager approves this before the line ends. "
					: "The line ends when this is recorded. ") +
				"Its claims and any invoices stay on the record — if the funder was invoiced under this service, arrange the credit with them. Nothing more can be recorded on it.";
		}

		internal string? NoticeKind()
		{
			return Transferring() || ErrorEnding() ? "info" : null;
		}

		internal bool ShowsFiles()
		{
			return !ErrorEnding();
		}

		internal async Task<string?> SaveAsync()
		{
			bool transferring = Transferring();
			bool errorEnding = ErrorEnding();

			DateTime? day;
			if (errorEnding)
			{
				// Error endings have no last-day field, so the line's start date is used; a year
				// of 1900 or earlier (default(DateTime) has year 1) falls back to today.
				day = line.StartDate.Year > 1900
					? line.StartDate.Date
					: DateTime.Today;
			}
			else if (!lastDay.TryParse(out day) || !day.HasValue)
			{
				return "Give the last day of service.";
			}

			// A non-null result from editor.Rule is the refusal text and stops the save.
			if (!errorEnding && editor.Rule(ServiceExitRules.SundayRule(day)) is { } sunday)
			{
				return sunday;
			}

			DateTime? receivedOn = null;
			// Only an unreadable received date stops the save; a null one is later sent as
			// default(DateTime).
			if (!errorEnding && !received.TryParse(out receivedOn))
			{
				return "The received date does not read as a date.";
			}

			if (errorEnding && (whatWasWrong.Blank is null))
			{
				return "Say what was wrong with this line — it is the only record of why it ended.";
			}

			// Only ordinary endings carry a reason, taken from ExitReasons by the picked index.
			ReasonForExit? reasonForExit = null;
			if (OrdinaryEnding())
			{
				if (reason.SelectedIndex < 0)
				{
					return "Pick the reason this service is ending.";
				}

				reasonForExit = ExitReasons[reason.SelectedIndex];
			}

			// The SA rule shown by TransferSaNote is enforced here with the same arguments.
			if (transferring && successorType is not null
				&& editor.Rule(ServiceExitRules.TransferSaRule(successorType.Name, SaCarriesOver())) is { } saRefusal)
			{
				return saRefusal;
			}

			// Checked after every field check, so field problems are reported first.
			if (editor.HoldForOverride() is { } refusal)
			{
				return refusal;
			}

			// A correction re-dates the existing end rather than adding a second one.
			if (correcting is not null)
			{
				try
				{
					await editor._api.UpdateServiceDocumentAsync(correcting.Id, new UpdateServiceDocumentRequest
					{
						ServiceLineId = line.Id,
						DocumentType = ServiceDocumentType.DateOfExit,
						StartDate = day.Value,
						EndDate = day.Value,
						ReceivedDate = receivedOn ?? default,
						ReasonForExit = reasonForExit,
						OutcomesAchieved = errorEnding ? null : outcomes.Blank,
						AddedInError = errorEnding,
						Notes = errorEnding ? whatWasWrong.Blank : comments.Blank,
						Resubmits = true,
						OverrideRules = editor.Overriding
					});
					// Error endings upload no files, matching ShowsFiles hiding that field for
					// them.
					return errorEnding ? null : await editor.FlushFilesAsync(correcting.Id);
				}
				catch (Exception edit)
				{
					return editor.Refused(edit);
				}
			}

			// receiving is the successor line stored on the exit document; createdLineId stays 0
			// unless this save created a line, and only a created line is deleted on failure.
			int? receiving = null;
			int createdLineId = 0;
			try
			{
				if (transferring)
				{
					if (successorType is null)
					{
						return "This service has no service it transfers into.";
					}

					if (CreatesSuccessor())
					{
						// The new line starts the day after the last day; its referral date comes
						// from the old line, or the same start day when that has none.
						createdLineId = await editor._api.CreateServiceLineAsync(new CreateServiceLineRequest
						{
							ServiceClientId = clientId,
							ServiceTypeId = successorType.Id,
							NascId = line.NascId,
							NascCoordinator = line.NascCoordinator,
							ReferralDate = line.ReferralDate ?? day.Value.AddDays(1),
							StartDate = day.Value.AddDays(1),
							OverrideRules = editor.Overriding
						});
						receiving = createdLineId;
					}
					else
					{
						receiving = existingSuccessor?.Id;
						if (receiving is null)
						{
							return "Name the line the support moves to.";
						}
					}
				}

				int documentId = await editor._api.CreateServiceDocumentAsync(new CreateServiceDocumentRequest
				{
					ServiceLineId = line.Id,
					DocumentType = ServiceDocumentType.DateOfExit,
					StartDate = day.Value,
					EndDate = day.Value,
					ReceivedDate = receivedOn ?? default,
					ReasonForExit = reasonForExit,
					OutcomesAchieved = errorEnding ? null : outcomes.Blank,
					SuccessorServiceLineId = receiving,
					AddedInError = errorEnding,
					Notes = errorEnding ? whatWasWrong.Blank : comments.Blank,
					OverrideRules = editor.Overriding
				});

				string? filesRefused;
				// The exit document already exists, so a file failure hands its id, and
				// createdLineId (0 if none), to RollBackAsync, whose text is returned.
				if (!errorEnding && (filesRefused = await editor.FlushFilesAsync(documentId)) is not null)
				{
					return await editor.RollBackAsync(documentId, filesRefused, createdLineId);
				}

				return null;
			}
			catch (Exception e)
			{
				// A line created for the transfer is removed again, so it is not left behind
				// with nothing transferring into it.
				if (createdLineId > 0)
				{
					try
					{
						using (Continuation.Begin())
						{
							await editor._api.DeleteServiceLineAsync(createdLineId);
						}
					}
					catch (Exception rollback)
					{
						// Both the original error and the failed removal are reported, since the
						// created line is left on the record.
						return $"{e.ToUserMessage()} The {successorType?.Name} line was created before this failed and could not " +
							"be removed again — it is on the record, Awaiting service authorisation, with nothing transferring into it. " +
							$"Removing it failed with: {rollback.ToUserMessage()}";
					}
				}

				// With no created line, or after it was removed, the original error is reported as
				// usual.
				return editor.Refused(e);
			}
		}
	}

	/// <summary>Opens the exit notice to the NASC as a draft in the user's own mail program.</summary>
	private sealed class ExitMail
	{
		public ProfileEditor editor = null!;
		public ServiceLineListDto line = null!;
		public bool stamped;

		/// <summary>
		/// Every outcome comes back as a message and a kind, "warn" or "info"; a failed fetch
		/// becomes a warning rather than an exception.
		/// </summary>
		internal async Task<(string Message, string Kind)> DraftAsync(IMailDrafter mail)
		{
			ExitMailDraftDto draft;
			try
			{
				draft = await editor._api.GetServiceLineExitMailAsync(line.Id);
			}
			catch (Exception e)
			{
				return (e.ToUserMessage(), "warn");
			}

			// A null or empty NASC name is shown as "The NASC".
			string nasc = draft.NascName is { Length: > 0 } named ? named : "The NASC";
			if (string.IsNullOrWhiteSpace(draft.To))
			{
				return (nasc + " has no email address on record, and neither does this service line, so no mail opened. Add the NASC email on the service line, or send the exit to them yourself.", "warn");
			}

			MailRecipients.ParsedRecipients to = MailRecipients.Parse(draft.To);
			// The To line is refused if any part is unreadable or it holds no addresses.
			if (to.Unreadable is not null || to.Addresses.Count == 0)
			{
				return ($"The NASC email on record, \"{draft.To.Trim()}\", is not an email address{to.Hint}, so no mail opened. " +
					"Correct it with Edit line on this service, or email the NASC yourself.", "warn");
			}

			MailRecipients.ParsedRecipients cc = MailRecipients.Parse(draft.Cc);
			// Copies are optional: an unreadable Cc is dropped with a warning in leftOff instead
			// of blocking the draft.
			string? copies = cc.Unreadable is null && cc.Addresses.Count > 0 ? string.Join(", ", cc.Addresses) : null;
			string leftOff = cc.Unreadable is not null
				? $" The copy to \"{draft.Cc.Trim()}\" was left off: it is not an email address{cc.Hint}."
				: string.Empty;
			string recipients = string.Join(", ", to.Addresses);

			if (!await mail.OpenDraftAsync(recipients, draft.Subject, draft.Body, copies))
			{
				return ($"No mail program on this computer opened the draft. Email {recipients} yourself " +
					$"with the subject \"{draft.Subject}\".", "warn");
			}

			string sentTo = copies is null ? recipients : recipients + ", copied to " + copies;
			// stamped picks the shorter text without the approve step; the kind is "warn" only
			// when a copy was left off.
			return (stamped
					? "Your mail program has the draft to " + sentTo + ". Send it from there." + leftOff
					: "Your mail program has the draft to " + sentTo + ". Send it, then approve. Approving asks the day it went." + leftOff,
				leftOff.Length > 0 ? "warn" : "info");
		}
	}

	private sealed class FileGroups
	{
		public IReadOnlyList<FilesField> groups = null!;

		internal bool InCategories(DocumentListDto d)
		{
			// Category names match regardless of case, in any of the groups.
			return groups.Any(g => g.OnlyCategories.Contains(d.Category, StringComparer.OrdinalIgnoreCase));
		}

		internal bool IsOnlyFile(DocumentListDto d)
		{
			return groups.Any(g => g.OnlyFileId == d.Id);
		}
	}

	private sealed class BillingLineById
	{
		public int id;

		/// <summary>
		/// Compares only the Id, for use as a predicate when searching billing lines.
		/// </summary>
		internal bool Matches(FunderBillingLineDto l)
		{
			return l.Id == id;
		}
	}

	private sealed partial class DisabilityChoice
	{
		public int lookup;
		public SelectField picker = null!;
		public List<DisabilityDto> offered = null!;
		public ServiceClientDetailsDto client = null!;
		public int? existingId;
		public SelectField primary = null!;

		/// <summary>
		/// Compares the disability's Id with lookup, for use as a predicate over the offered list.
		/// </summary>
		internal bool Matches(DisabilityDto d)
		{
			return d.Id == lookup;
		}
	}
}
