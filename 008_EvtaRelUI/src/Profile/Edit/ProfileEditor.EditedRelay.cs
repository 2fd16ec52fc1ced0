/*
 * Chains onto a pick field's Edited callback: after the earlier handler runs, it starts loading
 * documents for the drawer's current line when none are held for it yet.
 */
using Raldalio.Application.DTOs.Services;

namespace EvtaRel.UI.Profile.Edit;

#nullable disable

partial class ProfileEditor
{
	private sealed class EditedRelay
	{
		public System.Action inner;
		public ProfileEditor.PickWiring owner;
		
		public EditedRelay() { }
		internal void OnEdited()
		{
			this.inner?.Invoke();
			ServiceLineListDto line = this.owner.drawer.CurrentLine();
			if (line is not null)
			{
				// Lines whose id is zero or below never trigger a load.
				if (line.Id > 0 && !this.owner.drawer.editor._lineDocuments.ContainsKey(line.Id))
				{
					this.owner.drawer.editor.EnsureLineDocumentsAsync(line.Id);
				}
			}
		}
	}
}
