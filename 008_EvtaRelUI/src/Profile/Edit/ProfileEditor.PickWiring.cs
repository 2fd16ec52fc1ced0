/*
 * Replaces a pick field's Edited callback with an EditedRelay that first calls the previous
 * callback, then checks the line's documents.
 */
namespace EvtaRel.UI.Profile.Edit;

#nullable disable

partial class ProfileEditor
{
	private sealed class PickWiring
	{
		public SelectField pick;
		public ProfileEditor.ServicePeriodDrawer drawer;
		
		public PickWiring() { }
		internal void Wire()
		{
			ProfileEditor.EditedRelay a = new();
			a.owner = this;
			a.inner = pick.Edited;
			pick.Edited = a.OnEdited;
		}
	}
}
