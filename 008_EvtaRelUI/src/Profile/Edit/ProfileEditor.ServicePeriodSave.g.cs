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
	private sealed partial class ServicePeriodDrawer
	{
		internal async Task<string> SaveAuthorisationAsync()
		{
			ServiceLineListDto line = CurrentLine();
			if (line is null)
			{
				return "Pick the service line this service authorisation belongs to.";
			}
			
			bool newLine = AddsLine();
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
			
			string refusal = editor.Rule(AuthorisationWeek.Refusal(line, start.Value, end.Value, null, null));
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
			
			AuthorisationShape shape = Shape();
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
			
			SupersedePlan plan = Plan();
			if (plan.Kind == SupersedeKind.Refused)
			{
				return plan.Message;
			}
			
			if (plan.Kind == SupersedeKind.Replacing)
			{
				refusal = editor.Rule(plan.AdminRule);
				if (refusal is not null)
				{
					return refusal;
				}
			}
			else
			{
				refusal = editor.Rule(AuthorisationContinuity.Refusal(AuthorisationContinuity.Check(start.Value, end.Value, editor.DocumentsOn(line.Id), editor.HoldsOn(line.Id), null)));
				if (refusal is not null)
				{
					return refusal;
				}
			}
			
			if (!TryAllocation(shape.Allocation && !shape.AllocationInUnits ? allocation : null, shape.AllocationInUnits ? units : null, out decimal annualAllocation, out string allocationError))
			{
				return allocationError;
			}
			
			refusal = editor.Rule(FileRefusal(authorisationFiles, true, AuthorisationFileRequired));
			if (refusal is not null)
			{
				return refusal;
			}
			
			PageService followOn = null;
			if (plan.Kind == SupersedeKind.Replacing)
			{
				foreach (SupersedeEdit edit in plan.Edits.Where(e => e.InPlace && e.ReducesAllocation))
				{
					(string problem, PageService page) = await editor.ReductionOrMoveAsync(plan, edit);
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
			
			refusal = editor.HoldForOverride();
			if (refusal is not null)
			{
				return refusal;
			}
			
			if (plan.Kind == SupersedeKind.Replacing && !newLine)
			{
				return await editor.WriteSupersedeAsync(plan, followOn, new CreateServiceDocumentRequest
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
					OverrideRules = editor.Overriding
				});
			}
			
			int createdLineId = 0;
			try
			{
				int lineId = line.Id;
				if (newLine)
				{
					createdLineId = await editor._apiClient.CreateServiceLineAsync(new CreateServiceLineRequest
					{
						ServiceClientId = clientId,
						ServiceTypeId = line.ServiceTypeId,
						NascId = nascs[nasc.SelectedIndex].Id,
						NascCoordinator = coordinator?.Blank,
						ReferralDate = referralDate,
						ReturningPrimaryTeamId = returningTeam?.SelectedId,
						OverrideRules = editor.Overriding
					});
					lineId = createdLineId;
				}
				
				int documentId = await editor._apiClient.CreateServiceDocumentAsync(new CreateServiceDocumentRequest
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
					OverrideRules = editor.Overriding
				});
				
				string fileError = await editor.FlushFilesAsync(documentId);
				if (fileError is not null)
				{
					return await editor.RollBackAsync(documentId, fileError, createdLineId);
				}
				
				editor.QueueNextService();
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
							await editor._apiClient.DeleteServiceLineAsync(createdLineId);
						}
					}
					catch (Exception removal)
					{
						return $"{failure.ToUserMessage()} The {line.ServiceTypeName} line was created before this failed and could not " + $"be removed again — it is on the record, Awaiting service authorisation. Removing it failed with: {removal.ToUserMessage()}";
					}
				}
				
				return editor.Refused(failure);
			}
		}
	}
}
