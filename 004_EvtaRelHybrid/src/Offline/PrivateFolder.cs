using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace EvtaRel.Hybrid.Offline;

/// <summary>
/// Makes a folder the signed-in Windows user's and inheritance-safe.
/// </summary>
/// <remarks>
/// A folder that is already there is left be.
/// </remarks>
internal static class PrivateFolder
{
	public static void Ensure(string path)
	{
		// An existing folder keeps whatever rules it already has.
		if (Directory.Exists(path))
			return;
		var parent = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(parent))
			Directory.CreateDirectory(parent);

		using var user = WindowsIdentity.GetCurrent();
		var sid =
			user.User ??
				throw new InvalidOperationException(
					"The process has no Windows user.");
		var security = new DirectorySecurity();
		// Protected and without copying inherited rules: only the rule below applies, none from
		// the parent.
		security.SetAccessRuleProtection(true, false);
		security.AddAccessRule(
			new FileSystemAccessRule(
				sid, FileSystemRights.FullControl,
				InheritanceFlags.ContainerInherit |
					InheritanceFlags.ObjectInherit,
				PropagationFlags.None, AccessControlType.Allow));
		// Created with the rules in one step, so the folder is never there without them.
		new DirectoryInfo(path).Create(security);
	}
}
