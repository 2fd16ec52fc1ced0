using System.Security.Cryptography;
using Raldalio.Core.Cryptography;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// RSA-PSS over a SHA-256 digest, for a device's signature over a request.
/// </summary>
public static class DeviceSignature
{
	/// <summary>
	/// Signs a request with a device key, which is what a device does. A signer that signs the
	/// canonical text itself is given that text; any other signer signs the digest.
	/// </summary>
	public static byte[] Sign(DeviceRequest request, ISigner signer)
	{
		ArgumentNullException.ThrowIfNull(request);
		ArgumentNullException.ThrowIfNull(signer);
		// A canonical signer is given the text, and Verify hashes that same text with SHA-256, so
		// both ways of signing agree only if the signer hashes with SHA-256 and pads with PSS.
		if (signer is ICanonicalSigner canonical)
			return canonical.SignCanonical(System.Text.Encoding.UTF8.GetBytes(request.Canonical));
		return signer.SignHash(request.Digest());
	}

	/// <summary>
	/// Checks a signature over a request digest against the requesting device's key.
	/// </summary>
	/// <param name="deviceKey">
	/// The public key kept for the device the request names. The signature says only that this
	/// device's key was used.
	/// </param>
	public static bool Verify(DeviceRequest request, ReadOnlySpan<byte> signature, RsaPublicKey deviceKey)
	{
		ArgumentNullException.ThrowIfNull(request);
		ArgumentNullException.ThrowIfNull(deviceKey);

		// An RSA signature is exactly the length of the modulus in bytes. For a 2048-bit key that
		// is (2048 + 7) / 8 = 256. Any other length is refused before RSA is built.
		if (signature.Length != (deviceKey.KeySizeInBits + 7) / 8)
			return false;

		using RSA rsa = deviceKey.CreateRsa();
		try
		{
			// The padding and the hash must be the ones the signer used. PKCS#1 v1.5 or another
			// hash would not verify.
			return rsa.VerifyHash(request.Digest(), signature, HashAlgorithmName.SHA256, RSASignaturePadding.Pss);
		}
		catch (CryptographicException)
		{
			return false; // malformed key material cannot verify any signature.
		}
	}
}
