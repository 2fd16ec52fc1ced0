using System.Text.Json.Serialization;
using Raldalio.Core.Comms;

namespace Raldalio.Client.Comms
{
	/// <summary>One compose step's face in the numbered list: its step, title, value, state and whether it
	/// is open.</summary>
	public sealed record CommsStepFace(CommsComposeStep Step, string Title, string Value, string State, bool Open);
}
