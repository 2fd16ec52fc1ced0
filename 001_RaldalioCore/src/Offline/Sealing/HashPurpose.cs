namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// Which kind of key a hash is made under.
/// </summary>
public enum HashKeyRole
{
	/// <summary>
	/// The key that names sealed files.
	/// </summary>
	Naming = 1,

	/// <summary>
	/// The key the never-list is hashed under.
	/// </summary>
	NeverList = 2,
}

/// <summary>
/// What a keyed hash is made for - a domain label that names the use the hash serves - and the
/// kind of key it belongs under, which the label decides.
/// </summary>
public readonly record struct HashPurpose : IEquatable<HashPurpose>
{
	/// <summary>
	/// Only this prefix decides the role, so any label that starts with it is hashed under the
	/// never-list key and none else.
	/// </summary>
	private const string NeverListPrefix = "never-list/";

	/// <summary>
	/// A person's name, as a name a sealed file is filed under.
	/// </summary>
	public static HashPurpose PersonFile { get; } = new("person-file");

	/// <summary>
	/// An account user's name, as a name a sealed file is filed under.
	/// </summary>
	public static HashPurpose AccountName { get; } = new("account-name");

	/// <summary>
	/// A table row match-item's name, as a name a sealed file is filed under.
	/// </summary>
	public static HashPurpose ItemScope { get; } = new("item-scope");

	private readonly string _label;
	private readonly HashKeyRole _role;

	/// <summary>
	/// Names a purpose by its label, which becomes the first segment of the hashed message, so no
	/// purpose can ever produce the bytes of another.
	/// </summary>
	/// <param name="label">
	/// 1 to 64 of a-z, 0-9, '.', '-' and '/'. The label and the value are joined by one newline, so
	/// the label holds none. A label that starts with the never-list prefix belongs under the
	/// never-list key.
	/// </param>
	public HashPurpose(string label)
	{
		// A default HashPurpose skips this constructor and holds a null label and a zero role.
		// Hash refuses it because of that null label.
		if (!IsLabel(label))
			throw new ArgumentException("A purpose label is 1 to 64 of a-z, 0-9, dot, hyphen and slash.", nameof(label));
		_label = label;
		// The role comes from the label, so a caller cannot pair a label with the other kind of
		// key.
		_role = label.StartsWith(NeverListPrefix, StringComparison.Ordinal) ? HashKeyRole.NeverList : HashKeyRole.Naming;
	}

	public string Label => _label;

	public HashKeyRole Role => _role;

	/// <summary>
	/// The purpose of a never-list base, named by the field it is for.
	/// </summary>
	public static HashPurpose NeverListBase(string field)
	{
		// The field is checked in the constructor too: the whole label, prefix included, must be
		// at most 64 characters. That leaves a field at most 53 characters from the same set.
		if (string.IsNullOrEmpty(field))
			throw new ArgumentException("A never-list base names its field.", nameof(field));
		return new HashPurpose(NeverListPrefix + field);
	}

	private static bool IsLabel(string label)
	{
		if (string.IsNullOrEmpty(label) || label.Length > 64)
			return false;
		foreach (char c in label)
		{
			// There is no newline and no upper case, so the separator after the label can never be
			// part of a label.
			bool ok = c is >= 'a' and <= 'z' or >= '0' and <= '9' or '.' or '-' or '/';
			if (!ok)
				return false;
		}
		return true;
	}
}
