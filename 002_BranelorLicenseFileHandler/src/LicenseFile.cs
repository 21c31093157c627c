using System;
using System.IO;
using System.Globalization;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Branelor.LicenseFileHandler
{
	public class LicenseFile
	{
		public class LicenseFileException : Exception
		{
			public LicenseFileException(string message) : base(message)
			{ }
		}

		//This signals to the client app that the license file has a new mandatory content. It won't be possible to read the new license file, and a new compatible version of the client app is required.
		private const int version = 1;
		public int LicenseVersion => version;

		//This could be used to check if located file is actually a license file. It allows also changing the file extension.
		private const string name = "BranelorLicenseFile";

		public DateTime CreationDate { get; set; }

		public enum enLicenseExpiration
		{
			Unlimited,
			Date
		}
		public enLicenseExpiration ExpirationMode { get; set; }

		public DateTime ExpirationDate { get; set; }

		public string VendorName { get; set; }

		public string ProductName { get; set; }

		public string LicenseNumber { get; set; }

		public string DeviceInfo { get; set; }

		public string Signature { get; set; }

		//static method to create a new instance of LicenseFile by reading its contents from disk
		public static LicenseFile FromLicenseFile(string fileName)
		{
			// The existence check runs before any parsing so a missing file surfaces as
			// FileNotFoundException rather than being wrapped in LicenseFileException like every
			// other load failure.
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("Licence file not found.");
			}

			LicenseFile licFile = new LicenseFile();
			try
			{
				licFile.ReadFromLicenseFile(fileName);
			}
			catch (Exception ex)
			{
				throw new LicenseFileException(ex.Message);
			}

			// A file that parses but fails verification is never returned, so callers of this
			// method only ever hold a signed licence.
			if (SignatureTester.Create().VerifyLicense(licFile))
				return licFile;

			throw new LicenseFileException("License is not verified authentic. License Signature is invalid.");
		}

		//The signature could have been compromised since the label was created. If the client app manages to get the same state as the one used to create the signature, Signature token will be considered valid.
		public bool HasValidSignature()
		{
			return SignatureTester.Create().VerifyLicense(this);
		}

		//Check if license is still valid in common way
		public bool HasValidExpirationDate()
		{
			// In Unlimited mode ExpirationDate is ignored, so its stored value does not matter.
			if (ExpirationMode == enLicenseExpiration.Unlimited || DateTime.Now < ExpirationDate)
				return true;
			return false;
		}

		//method to read the contents of an existing license file
		private void ReadFromLicenseFile(string fileName)
		{
			try
			{
				var doc = XElement.Load(fileName); //Read XML Document
				// Dates are read with the de-DE culture to match the de-DE short date pattern used
				// by Write; changing one side alone breaks round-tripping.
				CreationDate = DateTime.Parse(doc.Element("Created").Value, CultureInfo.GetCultureInfo("de-DE"));
				ExpirationMode = (enLicenseExpiration)Enum.Parse(typeof(enLicenseExpiration), doc.Element("ExpirationMode").Value);
				ExpirationDate = DateTime.Parse(doc.Element("Expires").Value, CultureInfo.GetCultureInfo("de-DE"));
				VendorName = ReadString(doc.Element("Vendor"));
				ProductName = ReadString(doc.Element("Product"));
				LicenseNumber = ReadString(doc.Element("LicenseNumber"));
				DeviceInfo = ReadString(doc.Element("DeviceInfo"));
				Signature = doc.Element("Signature").Value;
			}
			catch (Exception ex)
			{
				throw new LicenseFileException("Licence file not loaded: " + ex.Message);
			}
		}

		//trying to read entire string and not just the first part
		private string ReadString(XElement element)
		{
			XNode node = element.FirstNode;
			if (node == null)
			{
				return "";
			}

			// Only a CDATA first child is read as text; plain text content yields null, which
			// later makes ToLicenseString throw on Trim.
			if (element.FirstNode is XCData cData)
			{
				return cData.Value;
			}

			return null;
		}

		//method to write the contents of an existing license file
		public void Write(string fileName)
		{
			try
			{
				XElement lic = new XElement("License");
				XDocument doc = new XDocument(new XDeclaration("1.0", "utf-8", "yes"), lic);
				string dateFormat = CultureInfo.GetCultureInfo("de-DE").DateTimeFormat.ShortDatePattern;

				lic.SetAttributeValue("version", LicenseVersion);
				lic.Add(new XElement("Created", CreationDate.ToString(dateFormat)));
				lic.Add(new XElement("ExpirationMode", ExpirationMode.ToString()));
				lic.Add(new XElement("Expires", ExpirationDate.ToString(dateFormat)));
				lic.Add(CreateElement("Vendor", VendorName));
				lic.Add(CreateElement("Product", ProductName));
				lic.Add(CreateElement("LicenseNumber", LicenseNumber));
				lic.Add(CreateElement("DeviceInfo", DeviceInfo));
				// Signature is written as plain text, not CDATA, and is read back with Value
				// rather than ReadString.
				lic.Add(new XElement("Signature", Signature.Trim()));

				XmlWriterSettings xmlWriterSettings = new XmlWriterSettings { Indent = true };
				using (var w = XmlWriter.Create(fileName, xmlWriterSettings))
				{
					doc.WriteTo(w);
					w.Flush();
				}
			}
			catch (Exception ex)
			{
				throw new LicenseFileException("Licence file not created: " + ex.Message);
			}
		}

		//method to create xml formatted elements of license file
		private XElement CreateElement(string nodeName, string text)
		{
			XElement el = new XElement(nodeName);
			// Text fields are trimmed and CRLF becomes LF before writing, so a value read back can
			// differ from what was set; the signed text also trims, so trailing whitespace does
			// not affect the signature.
			el.Add(new XCData(SanitizeText(text)));

			return el;
		}

		private string SanitizeText(string text)
		{
			return text.Trim().Replace("\r\n","\n");
		}

		//method to return a string of the license file
		public override string ToString()
		{
			return ToLicenseString();
		}

		//method to return a string of the license file
		public string ToLicenseString(bool includeSignature = true)
		{
			string dateFormat = CultureInfo.GetCultureInfo("de-DE").DateTimeFormat.ShortDatePattern;

			StringBuilder sb = new StringBuilder();
			// The name and version head the signed text, so raising the version also invalidates
			// existing signatures.
			sb.Append($"{name} {LicenseVersion}\r\n");
			sb.Append("Created: " + CreationDate.ToString(dateFormat) + "\r\n");
			sb.Append($"Expiration Mode: {ExpirationMode}\r\n");
			sb.Append("Expires: " + ExpirationDate.ToString(dateFormat) + "\r\n");
			sb.Append("Vendor: " + VendorName.Trim() + "\r\n");
			sb.Append("Product: " + ProductName.Trim() + "\r\n");
			sb.Append("License Number: " + LicenseNumber.Trim() + "\r\n");
			sb.Append("Device Info: " + DeviceInfo.Trim() + "\r\n");

			if (includeSignature)
				sb.Append("Signature: " + Signature.Trim() + "\r\n");

			return sb.ToString();
		}

		//method to compare with another license file object
		public bool Equals(LicenseFile lic)
		{
			if (lic is null)
			{
				return false;
			}
			// ExpirationDate is compared only when the mode is Date, matching how expiry checks
			// ignore it for Unlimited licences.
			return (    
				  LicenseVersion == lic.LicenseVersion
				  && CreationDate == lic.CreationDate
				  && ExpirationMode == lic.ExpirationMode
				  && (ExpirationMode == enLicenseExpiration.Unlimited || (ExpirationDate == lic.ExpirationDate))
				  && VendorName == lic.VendorName
				  && ProductName == lic.ProductName
				  && LicenseNumber == lic.LicenseNumber
				  && DeviceInfo == lic.DeviceInfo
				    && Signature == lic.Signature);
		}
	}
}
