/*
 * Builds the employment, right-to-work, driver licence, police check, identity document,
 * immigration status and payroll cards of a staff member's profile. Each Build method sets the
 * card head, adds field rows to Items and assigns _apply, a closure run on save. The closure
 * returns an error message when a field does not read, or writes the field values into the request
 * and returns null. The credential cards also offer a Delete ending when something is on file,
 * fill _credentialForm and call AddCredentialFiles. Many fields pass through
 * NeverOfflineField.From with a DTO type and property name, and every Build method shown returns
 * true.
 */
using System.Linq;
using Raldalio.Application.DTOs.Roles;
using Raldalio.Application.DTOs.Users;
using Raldalio.Client.Profile;
using Raldalio.Core;
using Raldalio.Core.Enums;
using Raldalio.Core.Funding;
using Raldalio.Core.People;

namespace EvtaRel.UI.Profile.Edit
{
	/// <summary>The builds for the employment, right-to-work, credential and payroll
	/// cards of a staff member's profile.</summary>
	public sealed partial class ProfileEditor
	{
		// ------------------------------------------------------------------ Employment

		private bool BuildEmployment(UserDetailDto user)
		{
			// StaffDetails may be null, so every read below uses ?. and a user without staff
			// details gets blank fields. The start date falls back to user.StartDate.
			var staff = user.StaffDetails;
			SetHead("Employment record");

			// Administrators are left out of the role picker.
			var roles = (_assignableRoles ?? [])
				.Where(r => r.AuthorityLevel != AuthorityLevel.Administrator)
				.OrderBy(r => r.Rank).ToList();
			var role = new SelectField("Role", roles.Select(r => r.RoleName).ToList(), user.RoleName, true);
			// Without CanChangePosition the role is shown locked, and _apply never sets RoleId, so
			// the save leaves the role unchanged.
			EditItem roleCell = CanChangePosition ? role
				: new LockedField("Role",
					user.RoleName is { Length: > 0 } roleName ? roleName : "Not recorded");

			// EnumSelect returns the field together with its enum values in option order. _apply
			// maps SelectedIndex back through that array, and an index below 0 (nothing picked)
			// becomes null.
			var (empType, empTypeValues) = EnumSelect("Employment type", staff?.EmploymentType,
				blankLabel: "Not set");
			var (basis, basisValues) = EnumSelect("Pay basis", staff?.PayBasis, true, blankLabel: null);
			// "0.##" keeps at most two decimals: 37.5 shows as "37.5", 40 as "40" and 37.333 as
			// "37.33".
			var hours = new TextField("Expected hours", staff?.AvailableHours?.ToString("0.##"),
				suffix: "per week");
			var guaranteed = new TextField("Guaranteed hours", staff?.GuaranteedHours?.ToString("0.##"),
				suffix: "per week", hint: "0 if the agreement guarantees none");
			var start = new DateField("Start date", staff?.StartDate ?? user.StartDate, true);
			var (source, sourceValues) =
				EnumSelect("Recruitment source", staff?.HiredFrom, blankLabel: "Not set");

			// The staff ID is assigned on creation, so it is shown locked.
			Items.Add(new FieldRow(new LockedField("Staff ID", staff?.EmployeeId ?? "Not recorded",
				"Assigned on creation."), roleCell));
			Items.Add(new FieldRow(empType, basis));
			// The layout depends on CanSetGuaranteedHours. With it the rows are (hours,
			// guaranteed) then (start, source). Without it they are (hours, start) then (source,
			// empty), and the guaranteed field is never shown.
			Items.Add(CanSetGuaranteedHours ? new FieldRow(hours, guaranteed)
				: new FieldRow(hours, start));
			Items.Add(CanSetGuaranteedHours ? new FieldRow(start, source)
				: new FieldRow(source, null));

			// Every check that can fail runs before any value is written. So a returned message
			// leaves the request as it was, and null means all fields were written.
			_apply = request =>
			{
				if (!start.TryParse(out var startDate)) return "The start date does not read as a date.";

				// Blank hours are sent as none.
				float? availableHours = null;
				if (hours.Blank != null)
				{
					// float.TryParse follows the current culture. Text such as "abc" stops the
					// save, while negative numbers pass here, unlike guaranteed hours below.
					if (!float.TryParse(hours.Blank, out var parsed))
						return "Expected hours must be a number.";
					availableHours = parsed;
				}

				// Sent only when the caller may set it, so other saves leave it as it is.
				if (CanSetGuaranteedHours)
				{
					float? guaranteedHours = null;
					if (guaranteed.Blank != null)
					{
						// "-1" is rejected and "0" is sent as 0. A blank field is sent as null
						// with GuaranteedHoursSent set, so a blank box still reaches the request.
						if (!float.TryParse(guaranteed.Blank, out var parsedGuaranteed) || parsedGuaranteed < 0)
							return "Guaranteed hours must be a number, 0 or more.";
						guaranteedHours = parsedGuaranteed;
					}
					request.GuaranteedHours = guaranteedHours;
					request.GuaranteedHoursSent = true;
				}

				if (CanChangePosition)
				{
					// The role is matched by name; an unmatched one leaves the role as it is.
					var chosen = roles.FirstOrDefault(r => r.RoleName == role.Selected);
					// The match searches the filtered list, so an administrator role name never
					// yields a RoleId.
					if (chosen != null) request.RoleId = chosen.Id;
				}

				request.EmploymentType = empType.SelectedIndex < 0 ? (EmploymentType?)null
					: empTypeValues[empType.SelectedIndex];
				request.PayBasis = basis.SelectedIndex < 0 ? (PayBasis?)null : basisValues[basis.SelectedIndex];
				request.AvailableHours = availableHours;
				request.StartDate = startDate;
				request.HiredFrom = source.SelectedIndex < 0 ? (RecruitmentSource?)null
					: sourceValues[source.SelectedIndex];
				return null;
			};
			return true;
		}

		// -------------------------------------------------------------- Right to work

		private bool BuildRightToWork(UserDetailDto user)
		{
			var staff = user.StaffDetails;
			SetHead("Right to work");

			var induction = new DateField("Health & safety induction",
				staff?.HealthSafetyInductionDate);
			Items.Add(new FieldRow(induction));

			_apply = request =>
			{
				// An unreadable induction date stops the save before the request is touched.
				if (!induction.TryParse(out var inductionDate))
					return "The induction date does not read as a date.";
				request.HealthSafetyInductionDate = inductionDate;
				return null;
			};
			return true;
		}

		// -------------------------------------------------------------------- Licence

		private bool BuildLicence(UserDetailDto user)
		{
			var staff = user.StaffDetails;
			SetHead("Driver licence");

			// Delete is offered when a number is on file, a licence class other than None is set,
			// or RealDate finds an expiry.
			if (!string.IsNullOrEmpty(staff?.DriversLicenceNumber)
				|| staff?.DriversLicenceType is not (null or DriversLicenceType.None)
				|| ProfileFormat.RealDate(staff?.DriversLicenceExpiry) != null)
				Ending("Delete", "delete-credential:credLicence");

			var (licenceType, licenceTypeValues) =
				EnumSelect("Class", staff?.DriversLicenceType, blankLabel: null);

			NeverOfflineField.From(licenceType, typeof(StaffDetailsDto), "DriversLicenceType");

			var number = NeverOfflineField.From(
				new TextField("Reference", staff?.DriversLicenceNumber), typeof(StaffDetailsDto), "DriversLicenceNumber");
			var expiry = NeverOfflineField.From(
				new DateField("Expires", staff?.DriversLicenceExpiry), typeof(StaffDetailsDto), "DriversLicenceExpiry");
			Items.Add(new FieldRow(number, licenceType));
			Items.Add(new FieldRow(expiry));
			// The licence card fills only the Reference, LicenceClass and Expires slots; the
			// others are null.
			_credentialForm = new CredentialForm(Reference: number, LicenceClass: licenceType,
				Outcome: null, Checked: null, Expires: expiry, Issued: null,
				Country: null, DocumentType: null, Status: null, BirthCertificateNumber: null);
			// Files are filed under "DriverLicence" with an empty second list.
			AddCredentialFiles(user, "DriverLicence", []);

			_apply = request =>
			{
				// The expiry is checked first, so an unreadable date returns before the class,
				// number or expiry is written.
				if (!expiry.TryParse(out var inExpiry))
					return "The expiry does not read as a date.";
				request.DriversLicenceType = licenceType.SelectedIndex < 0 ? (DriversLicenceType?)null
					: licenceTypeValues[licenceType.SelectedIndex];
				request.DriversLicenceNumber = number.Blank;
				request.DriversLicenceExpiry = inExpiry;
				return null;
			};
			return true;
		}

		// --------------------------------------------------------------- Police check

		private bool BuildPoliceCheck(UserDetailDto user)
		{
			var staff = user.StaffDetails;
			SetHead("Police check");

			// Delete appears once any of status, reference or a real check date is on file.
			if (staff?.PoliceCheckStatus != null
				|| !string.IsNullOrEmpty(staff?.PoliceCheckReference)
				|| ProfileFormat.RealDate(staff?.PoliceCheckDate) != null)
				Ending("Delete", "delete-credential:credPolice");

			var (outcome, outcomeValues) =
				EnumSelect("Outcome", staff?.PoliceCheckStatus, blankLabel: "Not set");

			NeverOfflineField.From(outcome, typeof(StaffDetailsDto), "PoliceCheckStatus");

			var reference = NeverOfflineField.From(
				new TextField("Reference", staff?.PoliceCheckReference), typeof(StaffDetailsDto), "PoliceCheckReference");
			var checkedOn = NeverOfflineField.From(
				new DateField("Checked", staff?.PoliceCheckDate), typeof(StaffDetailsDto), "PoliceCheckDate");

			// The expiry follows the outcome and the check date, by the years set on
			// Admin. Read-only.
			var years = staff?.PoliceCheckYears ?? 3;
			// The text is recomputed from the live outcome and check date. Cleared or
			// WithConditions plus a readable date gives PoliceCheckRules.Expires formatted by
			// ProfileFormat.Day. Any other or blank outcome gives "No expiry for this outcome". An
			// unreadable date, or a null from Expires, gives "Enter the check date". Without
			// PoliceCheckYears, years is 3.
			var expires = new DerivedField("Expires", () =>
			{
				var status = outcome.SelectedIndex < 0 ? (PoliceCheckStatus?)null
					: outcomeValues[outcome.SelectedIndex];
				if (status is not (PoliceCheckStatus.Cleared or PoliceCheckStatus.WithConditions))
					return "No expiry for this outcome";

				return checkedOn.TryParse(out var on)
					&& PoliceCheckRules.Expires(status, on, years) is { } date
					? ProfileFormat.Day(date)
					: "Enter the check date";
			}, $"{PoliceCheckRules.YearsLabel(years)} after the check date, as set on Admin › Settings › Required records.");

			Items.Add(new FieldRow(reference, outcome));
			Items.Add(new FieldRow(checkedOn, expires));
			// The police card fills Reference, Outcome and Checked. The derived expiry is not
			// passed as Expires.
			_credentialForm = new CredentialForm(Reference: reference, LicenceClass: null,
				Outcome: outcome, Checked: checkedOn, Expires: null, Issued: null,
				Country: null, DocumentType: null, Status: null, BirthCertificateNumber: null);
			AddCredentialFiles(user, "PoliceCheck", []);

			_apply = request =>
			{
				if (!checkedOn.TryParse(out var checkDate))
					return "The check date does not read as a date.";
				request.PoliceCheckStatus = outcome.SelectedIndex < 0 ? (PoliceCheckStatus?)null
					: outcomeValues[outcome.SelectedIndex];
				request.PoliceCheckReference = reference.Blank;
				request.PoliceCheckDate = checkDate;
				return null;
			};
			return true;
		}

		// ------------------------------- Passport / birth certificate / resident's visa

		private bool BuildPassport(UserDetailDto user)
		{
			var staff = user.StaffDetails;
			// held is the identity document type found on the staff details, or null. It picks the
			// card name, whether Delete shows and the file category.
			var held = IdentityDocumentRules.Held(staff);
			SetHead(IdentityDocumentRules.CardName(held));

			// Delete is offered only with a document on file.
			if (held != null) Ending("Delete", "delete-credential:credPassport");

			// Index 0 is treated as passport and 1 as birth certificate by the When conditions
			// below. _apply casts SelectedIndex + 1 to IdentityDocumentType, so option order must
			// track the enum offset by one: index 1 becomes (IdentityDocumentType)2.
			var type = new SelectField("Document", IdentityDocumentRules.TypeOptions,
				held == null ? null : IdentityDocumentRules.TypeLabel(held.Value), true)
				{ AsSegments = true };

			var passportNumber = NeverOfflineField.From(
				new TextField("Passport number", staff?.PassportNumber), typeof(StaffDetailsDto), "PassportNumber");
			var birthNumber = NeverOfflineField.From(
				new TextField("Birth certificate number", staff?.BirthCertificateNumber),
				typeof(StaffDetailsDto), "BirthCertificateNumber");
			var issuingCountries = Countries.All.Select(c => c.Name).ToList();
			// "Not set" sits at index 0 and the countries follow in Countries.All order. Index i
			// therefore maps to Countries.All[i - 1] in _apply and to names[i - 1] in
			// ForeignPassportCountry. A stored code that ByIsoCode cannot match preselects "Not
			// set".
			var issuingField = new SelectField("Issuing authority",
				["Not set", .. issuingCountries],
				Countries.ByIsoCode(staff?.IdentityDocumentCountry)?.Name ?? "Not set",
				hint: "The country that issued it.");
			var issued = new DateField("Issued", staff?.IdentityDocumentIssued);
			var expiry = new DateField("Expires", staff?.IdentityDocumentExpiry);
			// The issuing country picked, by name, when it is not New Zealand; "Not set" sits before the names.
			string? ForeignPassportCountry(List<string> names) =>
				issuingField.SelectedIndex > 0 && Countries.Find(names[issuingField.SelectedIndex - 1]) is { Code: not "NZL" } country
					? country.Name : null;

			Items.Add(new FieldRow(type));
			// The same issuingField instance sits in both number rows, and When shows only the row
			// for the selected type.
			Items.Add(new FieldRow(passportNumber, issuingField) { When = () => type.SelectedIndex == 0 });
			Items.Add(new FieldRow(birthNumber, issuingField) { When = () => type.SelectedIndex == 1 });
			Items.Add(new FieldRow(issued, expiry) { When = () => type.SelectedIndex == 0 });
			Items.Add(new FieldRow(issued) { When = () => type.SelectedIndex == 1 });
			// The foreign passport line shows only while Passport is selected and the picked
			// country's code is not "NZL"; otherwise the note is null.
			Items.Add(new LiveNote(() =>
				type.SelectedIndex == 0 && ForeignPassportCountry(issuingCountries) is { } foreign
					? ForeignPassportLine(foreign)
					: null));

			_credentialForm = new CredentialForm(Reference: passportNumber, LicenceClass: null,
				Outcome: null, Checked: null, Expires: expiry, Issued: issued,
				Country: issuingField, DocumentType: type, Status: null,
				BirthCertificateNumber: birthNumber);
			// With a birth certificate held, "Passport" is passed as the second list; in every
			// other case, including none held, "BirthCertificate" is passed.
			AddCredentialFiles(user, HrCredentialFiles.IdentityCategory(held),
				held == IdentityDocumentType.BirthCertificate ? ["Passport"] : ["BirthCertificate"]);

			_apply = request =>
			{
				// Both dates are read before any write, so either failing leaves the request
				// untouched.
				if (!issued.TryParse(out var issuedDate)) return "The issue date does not read as a date.";
				if (!expiry.TryParse(out var expiryDate)) return "The expiry date does not read as a date.";

				// Both numbers are sent whatever the selected type, so the hidden number is sent
				// with its current value.
				request.PassportNumber = passportNumber.Blank;
				request.BirthCertificateNumber = birthNumber.Blank;
				request.IdentityDocumentType = type.SelectedIndex < 0 ? (IdentityDocumentType?)null
					: (IdentityDocumentType)(type.SelectedIndex + 1);
				// Index 0 ("Not set") and -1 both send a null country.
				request.IdentityDocumentCountry = issuingField.SelectedIndex < 1 ? null
					: Countries.All[issuingField.SelectedIndex - 1].Code;
				request.IdentityDocumentIssued = issuedDate;
				request.IdentityDocumentExpiry = expiryDate;
				return null;
			};
			return true;
		}

		/// <summary>Said once the passport number on the visa is changed: the Passport card holds the same number, so
		/// saving here changes (or clears) it there too.</summary>
		private static string? VisaNoticeLine(string value, bool changed) => !changed ? null
			: value.Trim().Length > 0 ? "Saving changes the passport number on the Passport card too."
			: "Saving clears the passport number on the Passport card too.";

		/// <summary>The visa notice when the passport on file is from another country.</summary>
		public static string ForeignPassportLine(string country) =>
			$"The passport is from {country}. Drop the visa enquiry (VisaView) result here, or fill in the status.";

		// ------------------------------------------- Immigration status (VisaView)

		private bool BuildVisa(UserDetailDto user)
		{
			var staff = user.StaffDetails;
			SetHead("Immigration status");

			if (ProfileFormat.RealDate(staff?.VisaExpiry) != null)
				Ending("Clear visa expiry", "delete-credential:credVisa");

			// The status comes from the staff details first, then from the user.
			var status = staff?.ImmigrationStatus ?? user.ImmigrationStatus;
			// Options are the RightToWork.Choices labels in order. SelectedIndex indexes Choices
			// directly in both the When condition and _apply.
			var statusField = NeverOfflineField.From(
				new SelectField("Immigration status", [.. RightToWork.Choices.Select(RightToWork.Label)],
					status is { } now ? RightToWork.Label(now) : null, true),
				typeof(StaffDetailsDto), "ImmigrationStatus");
			var visaExpiry = NeverOfflineField.From(
				new DateField("Visa expires", staff?.VisaExpiry), typeof(StaffDetailsDto), "VisaExpiry");
			// This field writes request.PassportNumber, the same property the Passport card
			// writes, which is why VisaNoticeLine warns when it changes.
			var visaPassport = NeverOfflineField.From(
				new TextField("Passport number on the visa", staff?.PassportNumber,
					hint: "The same number as the Passport card."), typeof(StaffDetailsDto), "PassportNumber");
			Items.Add(new FieldRow(statusField));
			// VisaNoticeLine returns null until the number changes. A whitespace-only value then
			// counts as clearing, because it trims to length 0.
			Items.Add(new LiveNote(() => VisaNoticeLine(visaPassport.Value, visaPassport.Changed)));

			// A citizen whose passport on file was issued elsewhere gets a note.
			if (status == ImmigrationStatus.NzCitizen
				&& IdentityDocumentRules.Held(staff) == IdentityDocumentType.Passport
				&& Countries.ByIsoCode(staff?.IdentityDocumentCountry) is { } issuer
				&& issuer.Code != "NZL")
				Items.Add(new NoteLine($"The passport on file is from {issuer.Name}."));

			// The passport number and expiry show only when a status is picked and
			// RightToWork.WorksIndefinitely is false for it.
			Items.Add(new FieldRow(visaPassport, visaExpiry) { When = () =>
				statusField.SelectedIndex >= 0 && !RightToWork.WorksIndefinitely(
					RightToWork.Choices[statusField.SelectedIndex]) });
			_credentialForm = new CredentialForm(Reference: visaPassport, LicenceClass: null, Outcome: null,
				Checked: null, Expires: visaExpiry, Issued: null,
				Country: null, DocumentType: null, Status: statusField, BirthCertificateNumber: null);
			AddCredentialFiles(user, "WorkVisa", []);

			_apply = request =>
			{
				// An unreadable visa expiry returns before the status, passport number or expiry
				// is written.
				if (!visaExpiry.TryParse(out var visaDate))
					return "The visa expiry does not read as a date.";

				request.ImmigrationStatus = statusField.SelectedIndex < 0
					? null : RightToWork.Choices[statusField.SelectedIndex];
				request.PassportNumber = visaPassport.Blank;
				request.VisaExpiry = visaDate;
				return null;
			};
			return true;
		}

		// ------------------------------------------------------------------ Payroll

		private bool BuildPayroll(UserDetailDto user)
		{
			var staff = user.StaffDetails;
			SetHead("Payroll inputs");

			// An input the caller may not change is shown locked rather than offered.
			var ird = NeverOfflineField.From(new TextField("IRD number",
				IrdNumberRules.AsIrdPrints(user.IRDNumber) is { Length: > 0 } irdPrints
					? irdPrints : user.IRDNumber, hint: "000-000-000"),
				typeof(UserDetailDto), "IRDNumber");
			// A stored tax code that TaxCodeRules.Normalise turns empty preselects "Not set".
			var taxCode = NeverOfflineField.From(new SelectField("Tax code", TaxCodeRules.Options("Not set"),
				TaxCodeRules.Normalise(staff?.TaxCode) is { Length: > 0 } code ? code : "Not set"),
				typeof(StaffDetailsDto), "TaxCode");

			var (basis, basisValues) =
				EnumSelect("Pay basis", staff?.PayBasis, true, blankLabel: null);
			var hours = new TextField("Expected hours", staff?.AvailableHours?.ToString("0.##"),
				suffix: "per week");

			// No average is shown until there is one above zero.
			var average = staff?.FourWeekAverage is > 0f and var a ? $"{a:0.#} hours" : "Not recorded";

			// The three options map back in _apply: index 0 gives null, 1 gives true and 2 gives
			// false.
			var phonePlan = new SelectField("Phone plan", ["Not set", "On", "Off"],
				staff?.OnPhonePlan is { } phoned ? phoned ? "On" : "Off" : "Not set");
			// inputs decides whether IRD number, tax code and phone plan are editable or locked;
			// hr decides the same for pay basis and expected hours.
			var inputs = CanChangePayrollInputs;
			var hr = CanEditHr;

			Items.Add(new GroupHead("Tax & identity"));
			// The locked IRD value is shown through AsIrdPrints when that gives a non-empty
			// result, and raw otherwise.
			Items.Add(new FieldRow(inputs ? ird : Lock("IRD number",
				IrdNumberRules.AsIrdPrints(user.IRDNumber) is { Length: > 0 } prints
					? prints : user.IRDNumber),
				inputs ? taxCode : Lock("Tax code", TaxCodeRules.Normalise(staff?.TaxCode))));
			// The staff ID is assigned on creation and shown locked.
			Items.Add(new FieldRow(new LockedField("Staff ID", staff?.EmployeeId ?? "Not recorded")));

			Items.Add(new GroupHead("Pay basis"));
			Items.Add(new FieldRow(hr ? basis : Lock("Pay basis", staff?.PayBasis is { } basisNow
					? Humanize(basisNow.ToString()) : null),
				hr ? hours : Lock("Expected hours", staff?.AvailableHours is { } expectedHours
					? $"{expectedHours:0.##} per week" : null)));
			// The average shows with at most one decimal: 31.4 shows as "31.4 hours" and 32 as "32
			// hours". Zero, negative or missing shows "Not recorded".
			Items.Add(new FieldRow(new LockedField("Four-week average", average)));

			Items.Add(new GroupHead("Allowances"));
			Items.Add(new FieldRow(inputs ? phonePlan : Lock("Phone plan",
				staff?.OnPhonePlan is { } phonedOff ? phonedOff ? "On" : "Off" : null)));

			_apply = request =>
			{
				// Blank hours are sent as none; unreadable hours stop the save before anything
				// is written to the request.
				float? payrollHours = null;
				// The hours are the only value here that can stop the save, and they are parsed
				// before any write.
				if (hours.Blank is { } typedHours)
				{
					if (!float.TryParse(typedHours, out var parsedHours))
						return "Expected hours must be a number.";
					payrollHours = parsedHours;
				}
				// _apply reads ird, taxCode, basis, hours and phonePlan whether they were offered
				// or shown locked.
				request.IRDNumber = ird.Value;
				// The options are rebuilt with the same "Not set" label as the field, so
				// SelectedIndex lines up. Index 0 or -1 sends a null tax code.
				request.TaxCode = taxCode.SelectedIndex < 1
					? null : TaxCodeRules.Options("Not set")[taxCode.SelectedIndex];
				request.PayBasis = basis.SelectedIndex < 0 ? null : basisValues[basis.SelectedIndex];
				// As on the Employment card, the hours were checked above.
				request.AvailableHours = payrollHours;
				// As a worked case, "Off" at index 2 is neither 0 nor 1, so false is sent.
				request.OnPhonePlan = phonePlan.SelectedIndex == 0 ? null
					: phonePlan.SelectedIndex == 1;
				return null;
			};
			return true;
		}
	
	/// <summary>A field the viewer may not change, shown as its value or "Not recorded".</summary>
	private static LockedField Lock(string label, string? value) => new(label, value ?? "Not recorded");
}
}
