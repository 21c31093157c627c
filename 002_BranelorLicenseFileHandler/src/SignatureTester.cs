using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Branelor.LicenseFileHandler
{
	class SignatureTester
	{
		#region Multilayered Signature Verification

		//This pair of keys is used to create and verify the Signature block of the LicenseFile.
		//The key to sign LicenseFile does not end up on any distributed app.
		//These keys allow anyone to understand that the signature was created with the private key and verified with the public one. Therefore all assets created with the private key can be verified with distributed key, and neither key can be computed from the other.
		//Only the private key is used to create a LicenseFile, while the public key is stored in the assemblies distributed with the application and it's used to validate the signature.
		//
		//Client will authenticate incoming message to make sure it was from you and not from someone else. As asymmetric encryption (private and public keys) is used in licensing, the whole task of verifying license integrity is much safer, and private key never leaves your domain while validation is carried at client end using public key.

		//Public key in form of a byte array masked with XorByte.
		//If you wish to use this component, you are required to change your identification key as this is here only for testing purposes
		private static byte xorByte = 42;
		private static byte[] keyBytes =  new byte[]
		{
			// XOR-masked CSP blob of the public verification key goes here
		}; 

		private RSACryptoServiceProvider rsa;

		private SignatureTester(RSACryptoServiceProvider rsa)
		{
			this.rsa = rsa;
		}

		//static method to read embedded key and create new instance of SignatureTester class
		internal static SignatureTester Create()
		{
			var rsa = new RSACryptoServiceProvider();
			rsa.ImportCspBlob(keyBytes.Select(a=>(byte)(a ^ xorByte)).ToArray());
			// A blob that holds a private key yields null instead of a tester, so callers get a
			// NullReferenceException rather than verifying with a private key.
			return rsa.PublicOnly ? new SignatureTester(rsa) : null;
		}

		internal bool VerifyLicense(LicenseFile licFile)
		{
			// A missing or empty signature counts as invalid without touching the key.
			if (String.IsNullOrEmpty(licFile.Signature))
				return false;
			else
			{
				bool hasValidSignature;
				try
				{
					// The signed payload is the text form without the signature line, so any
					// change to ToLicenseString output, its field order, date format or trimming,
					// invalidates every issued licence.
					hasValidSignature = VerifyString(licFile.Signature, licFile.ToLicenseString(includeSignature: false));
				}
				catch (Exception)
				{
					return false;
				}
				return hasValidSignature;
			}
		}

		private bool VerifyString(string signature, string dataString)
		{
			// Bytes are taken as UTF-16 (Encoding.Unicode); the signing side must encode the same
			// text the same way.
			byte[] data = Encoding.Unicode.GetBytes(dataString);
			byte[] signedData = Convert.FromBase64String(signature);
			// Verification uses SHA-512 with PKCS#1 v1.5 padding; both must match the settings
			// used when signing.
			return rsa.VerifyData(data, signedData, HashAlgorithmName.SHA512, RSASignaturePadding.Pkcs1);
		}
		#endregion
	}
}
