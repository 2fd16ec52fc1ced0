using System;
using System.Linq;
using System.Threading.Tasks;
using Raldalio.Application.DTOs.Services;
using Raldalio.Client;
using Raldalio.Client.Import;
using Raldalio.Client.Profile;
using Raldalio.Core.Enums;

namespace EvtaRel.UI.Profile.Edit;

#nullable disable

partial class ProfileEditor
{
	private sealed partial class czn
	{
		internal async Task<string> SaveAuthorisationAsync()
		{
			ServiceLineListDto line = asaj();
			if (line is null)
			{
				return "Pick the service line this service authorisation belongs to.";
			}
			
			bool newLine = asak();
			if (newLine)
			{
				if (nasc is null || nasc.SelectedIndex < 0)
				{
					return "Pick the NASC that funds the new line.";
				}
			}
			
			DateTime? referralDate = null;
			if (newLine)
			{
				if (referral is null || !referral.TryParse(out referralDate))
				{
					return "The referral date does not read as a date.";
				}
				
				if (!referralDate.HasValue)
				{
					return "Give the new line its referral date — it is not on the page.";
				}
				
				ProfileEditor.ReturningTeam team = returningTeam;
				if (team is not null)
				{
					if (team.Field.SelectedIndex < 0)
					{
						return "Pick the team this client returns to.";
					}
				}
			}
			
			if (!from.TryParse(out DateTime? start) || !start.HasValue)
			{
				return "Give the period a start date.";
			}
			
			if (!to.TryParse(out DateTime? end) || !end.HasValue)
			{
				return "Give the period an end date.";
			}
			
			if (end.Value < start.Value)
			{
				return "The period ends before it starts.";
			}
			
			string refusal = asai.Rule(AuthorisationWeek.Refusal(line, start.Value, end.Value, null, null));
			if (refusal is not null)
			{
				return refusal;
			}
			
			if (!received.TryParse(out DateTime? receivedDate))
			{
				return "The received date does not read as a date.";
			}
			
			if (!effective.TryParse(out DateTime? effectiveDate))
			{
				return "The effective date does not read as a date.";
			}
			
			AuthorisationShape shape = asal();
			decimal weeklyHours = default;
			if (shape.Hours && !TryDecimal(hours.Value, out weeklyHours))
			{
				return "Weekly hours reads like 12 or 12.5.";
			}
			
			decimal coordinationHours = default;
			if (shape.Hours && !TryDecimal(coordination.Value, out coordinationHours))
			{
				return "Coordination hours reads like 1.5.";
			}
			
			if (shape.Hours && coordinationHours > weeklyHours)
			{
				return "Coordination hours are part of the weekly hours, not on top of them.";
			}
			
			if (shape.Band && band.SelectedIndex < 0)
			{
				return "Pick the residential band.";
			}
			
			if (shape.Band)
			{
				ResidentialDisabilityType? picked = disability.Picked;
				if (!picked.HasValue)
				{
					return "Pick the disability type: with the band, it sets the daily rate.";
				}
			}
			
			refusal = ReadExceptionRate(exception, shape.Band, out decimal? exceptionRate, out string exceptionReason);
			if (refusal is not null)
			{
				return refusal;
			}
			
			SupersedePlan plan = asap();
			if (plan.Kind == SupersedeKind.Refused)
			{
				return plan.Message;
			}
			
			if (plan.Kind == SupersedeKind.Replacing)
			{
				refusal = asai.Rule(plan.AdminRule);
				if (refusal is not null)
				{
					return refusal;
				}
			}
			else
			{
				refusal = asai.Rule(AuthorisationContinuity.Refusal(AuthorisationContinuity.Check(start.Value, end.Value, asai.DocumentsOn(line.Id), asai.HoldsOn(line.Id), null)));
				if (refusal is not null)
				{
					return refusal;
				}
			}
			
			if (!TryAllocation(shape.Allocation && !shape.AllocationInUnits ? allocation : null, shape.AllocationInUnits ? units : null, out decimal annualAllocation, out string allocationError))
			{
				return allocationError;
			}
			
			refusal = asai.Rule(FileRefusal(authorisationFiles, true, AuthorisationFileRequired));
			if (refusal is not null)
			{
				return refusal;
			}
			
			PageService followOn = null;
			if (plan.Kind == SupersedeKind.Replacing)
			{
				foreach (SupersedeEdit edit in plan.Edits.Where(e => e.InPlace && e.ReducesAllocation))
				{
					(string problem, PageService page) = await asai.ReductionOrMoveAsync(plan, edit);
					if (problem is not null)
					{
						return problem;
					}
					
					if (followOn is null)
					{
						followOn = page;
					}
				}
			}
			
			refusal = asai.HoldForOverride();
			if (refusal is not null)
			{
				return refusal;
			}
			
			if (plan.Kind == SupersedeKind.Replacing && !newLine)
			{
				return await asai.WriteSupersedeAsync(plan, followOn, new CreateServiceDocumentRequest
				{
					ServiceLineId = line.Id,
					DocumentType = ServiceDocumentType.ServiceAuthorisation,
					StartDate = start.Value,
					EndDate = end.Value,
					ReceivedDate = receivedDate.GetValueOrDefault(),
					EffectiveDate = effectiveDate,
					WeeklyHours = weeklyHours,
					CoordinationHours = coordinationHours,
					AnnualAllocation = annualAllocation,
					PurchaseOrderNumber = purchaseOrder.Blank,
					Notes = notes.Blank,
					OverrideRules = asai.Overriding
				});
			}
			
			int createdLineId = 0;
			try
			{
				int lineId = line.Id;
				if (newLine)
				{
					createdLineId = await asai.rnb.CreateServiceLineAsync(new CreateServiceLineRequest
					{
						ServiceClientId = clientId,
						ServiceTypeId = line.ServiceTypeId,
						NascId = nascs[nasc.SelectedIndex].Id,
						NascCoordinator = coordinator?.Blank,
						ReferralDate = referralDate,
						ReturningPrimaryTeamId = returningTeam?.SelectedId,
						OverrideRules = asai.Overriding
					});
					lineId = createdLineId;
				}
				
				int documentId = await asai.rnb.CreateServiceDocumentAsync(new CreateServiceDocumentRequest
				{
					ServiceLineId = lineId,
					DocumentType = ServiceDocumentType.ServiceAuthorisation,
					StartDate = start.Value,
					EndDate = end.Value,
					ReceivedDate = receivedDate.GetValueOrDefault(),
					EffectiveDate = effectiveDate,
					WeeklyHours = weeklyHours,
					CoordinationHours = coordinationHours,
					AnnualAllocation = annualAllocation,
					Band = !shape.Band || band.SelectedIndex < 0 ? null : bandValues[band.SelectedIndex],
					DisabilityType = !shape.Band ? null : disability.Picked,
					ExceptionRate = exceptionRate,
					ExceptionRateReason = exceptionReason,
					PurchaseOrderNumber = purchaseOrder.Blank,
					Notes = notes.Blank,
					OverrideRules = asai.Overriding
				});
				
				string fileError = await asai.FlushFilesAsync(documentId);
				if (fileError is not null)
				{
					return await asai.RollBackAsync(documentId, fileError, createdLineId);
				}
				
				asai.QueueNextService();
				return null;
			}
			catch (Exception failure)
			{
				if (createdLineId > 0)
				{
					try
					{
						using (Continuation.Begin())
						{
							await asai.rnb.DeleteServiceLineAsync(createdLineId);
						}
					}
					catch (Exception removal)
					{
						return $"{failure.ToUserMessage()} The {line.ServiceTypeName} line was created before this failed and could not " + $"be removed again — it is on the record, Awaiting service authorisation. Removing it failed with: {removal.ToUserMessage()}";
					}
				}
				
				return asai.Refused(failure);
			}
		}
	}
}
