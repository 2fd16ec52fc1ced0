using System;
using Raldalio.Core.Enums;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Payroll;

/// <summary>
/// Whether there is something to pay a shift under: paid shifts of waged staff with no
/// pay code, and pay lines under a retired code or under a duplicate of an active one.
/// </summary>
public static class PayCodeChecks
{
	public enum Standing { Good, Missing, Retired, Duplicate }

	public enum Kind { NoCode, LeaveNoCode, Retired, Duplicate }

	public sealed record Problem(Kind Kind, string Key, int StaffId, DateTime Date, PayCode Code, PayCode Twin = null);

	public static (Standing Standing, PayCode Twin) Of(PayCode code, IReadOnlyList<PayCode> all)
	{
		// A code with no type still counts where it pays mileage, a cell phone allowance or
		// travel.
		if (code is null || code.Type == PayrollCodeType.NotPaid && !code.Mileage && !code.CellPhoneAllowance && !code.Travel)
			return (Standing.Missing, null);
		if (!code.Active) return (Standing.Retired, null);

		// The lowest Id among active codes of the same name is named as the twin, so the same twin
		// is reported on every run.
		var twin = all.Where(c => c.Active && c.Id != code.Id && SameName(c.Name, code.Name))
			.OrderBy(c => c.Id).FirstOrDefault();
		return twin is null ? (Standing.Good, null) : (Standing.Duplicate, twin);
	}

	/// <summary>Trimmed and case-insensitive: "Responsiveness 3A" and "Responsiveness 3A " are one name.</summary>
	public static bool SameName(string a, string b) =>
		!String.IsNullOrWhiteSpace(a) && String.Equals(a.Trim(), b?.Trim(), StringComparison.OrdinalIgnoreCase);

	/// <param name="paidLeave">Group key -> whether that leave is paid. A key NOT in it is not leave, and is reported as having no code; a key in it is reported only where the leave is paid.</param>
	public static IReadOnlyList<Problem> Find(
		IReadOnlyList<PayShift> shifts,
		IReadOnlyList<PayLine> lines,
		IReadOnlySet<int> waged,
		IReadOnlyList<PayCode> codes,
		IReadOnlyDictionary<string, bool> paidLeave)
	{
		var problems = new List<Problem>();

		// Only what would be paid, and only to an employee.
		foreach (var shift in shifts)
		{
			var native = shift.Native;
			// Unpaid shifts, shifts of zero or negative hours, shifts with no native record and
			// shifts of staff not waged are all passed over.
			if (native is not { Paid: true, Hours: > 0 } || !waged.Contains(shift.StaffId)) continue;

			if (shift.TypeCode is null || shift.TypeCode.Type == PayrollCodeType.NotPaid)
			{
				// A leave key that is present but unpaid is reported as nothing at all.
				if (paidLeave.TryGetValue(native.Key, out var leave))
				{
					if (leave) problems.Add(new Problem(Kind.LeaveNoCode, native.Key, shift.StaffId, shift.Start, shift.TypeCode));
				}
				else problems.Add(new Problem(Kind.NoCode, native.Key, shift.StaffId, shift.Start, shift.TypeCode));
			}
		}

		// A retired or duplicate code is asked of the line that pays it.
		var byId = codes.ToDictionary(c => c.Id);
		foreach (var line in lines)
		{
			// Lines with no code, a code not in the list, or no staff member are passed over here;
			// only a line's retired or duplicate code is reported.
			if (line.PayCodeId is not { } id || !byId.TryGetValue(id, out var code) || line.StaffId is not { } staffId) continue;
			var (standing, twin) = Of(code, codes);
			if (standing == Standing.Retired) problems.Add(new Problem(Kind.Retired, line.VisitKey, staffId, line.Date, code));
			else if (standing == Standing.Duplicate) problems.Add(new Problem(Kind.Duplicate, line.VisitKey, staffId, line.Date, code, twin));
		}

		return problems;
	}

	public static string Words(Problem p) => p.Kind switch
	{
		Kind.Retired => $"Paid under {Name(p.Code)}, which is retired. Choose a current code for what pays it.",
		Kind.Duplicate => $"Paid under {Name(p.Code)}, a duplicate of {Name(p.Twin)}. Retire one of the two, and pay under the other.",
		Kind.LeaveNoCode => "Paid leave, and its leave type has no pay code.",
		_ => "Paid, and no pay code applies to it."
	};

	public static string Name(PayCode c) => c is null ? "no code" : $"{(String.IsNullOrWhiteSpace(c.Name) ? "a code with no name" : c.Name.Trim())} (code {c.Id})";
}
