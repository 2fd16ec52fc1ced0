/*
 * Checks the employment fields and copies them into an UpdateUserRequest. Apply returns a message
 * at the first field that fails, and every such return comes before any request field is written.
 * On success it returns null. Guaranteed hours and role are written only when the editor allows
 * them.
 */
using System.Linq;
using Raldalio.Application.DTOs.Users;
using Raldalio.Application.DTOs.Roles;

namespace EvtaRel.UI.Profile.Edit;

#nullable disable

partial class ProfileEditor
{
	private sealed class EmploymentForm
	{
		public DateField start;
		public TextField hours;
		public ProfileEditor editor;
		public TextField guaranteed;
		public System.Collections.Generic.List<RoleDto> roles;
		public SelectField role;
		public SelectField empType;
		public Raldalio.Core.Enums.EmploymentType?[] empTypeValues;
		public SelectField basis;
		public Raldalio.Core.Enums.PayBasis?[] basisValues;
		public SelectField source;
		public Raldalio.Core.Enums.RecruitmentSource?[] sourceValues;
		
		public EmploymentForm() { }
		internal string Apply(UpdateUserRequest request)
		{
			// A parse that succeeds can still yield null, and that null is written as StartDate.
			if (!this.start.TryParse(out System.DateTime? begins))
			{
				return "The start date does not read as a date.";
			}
			
			float? prefers = null;
			var preferred = this.hours.Blank;
			// When Blank gives null, expected hours stay null and no parse is attempted.
			if (preferred is not null)
			{
				if (!float.TryParse(preferred, out float p))
				{
					return "Expected hours must be a number.";
				}
				
				prefers = p;
			}
			
			if (this.editor.CanSetGuaranteedHours)
			{
				float? guarantee = null;
				var raw = this.guaranteed.Blank;
				if (raw is not null)
				{
					// An empty field still sets GuaranteedHoursSent, with a null value.
					if (!float.TryParse(raw, out float g) || g < 0)
					{
						return "Guaranteed hours must be a number, 0 or more.";
					}
					
					guarantee = g;
				}
				
				request.GuaranteedHours = guarantee;
				request.GuaranteedHoursSent = true;
			}
			
			if (this.editor.CanChangePosition)
			{
				// If no role name equals the selection, RoleId keeps whatever value the request
				// already held.
				var position = this.roles.FirstOrDefault(r => r.RoleName == this.role.Selected);
				if (position is not null)
				{
					request.RoleId = position.Id;
				}
			}
			
			// Each values array must line up with its field's options: index 2 reads
			// empTypeValues[2], and an index below 0 gives null.
			request.EmploymentType = this.empType.SelectedIndex >= 0 ? this.empTypeValues[this.empType.SelectedIndex] : null;
			request.PayBasis = this.basis.SelectedIndex >= 0 ? this.basisValues[this.basis.SelectedIndex] : null;
			request.AvailableHours = prefers;
			request.StartDate = begins;
			request.HiredFrom = this.source.SelectedIndex >= 0 ? this.sourceValues[this.source.SelectedIndex] : null;
			return null;
		}
	}
}
