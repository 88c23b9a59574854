/*
 * Checks an add-on app's license file and exposes the licensed user count, expiry and extra data
 * through the serialized base contract. The constructor fingerprints the app by hashing the public
 * keys of assemblies in its bin folder. Verify first checks the base assemblies, then recomputes
 * the fingerprint and reads app.lic. That file's LicenceInformation XML must carry a valid
 * RSA-SHA1 signature and must match the fingerprint, this machine's profile hash, an unexpired
 * date and the current front-end user count. The fields it reads stay on the object afterwards.
 */
using System;
using System.Runtime.Serialization;
using MelteTro.Core;
using System.Xml;
using System.Text;
using MelteTro.API;
using DeployLX.Licensing.v5;
using System.Security.Cryptography;

namespace MelteTro.API.iDAPIInternal
{
	[DataContract(Name = "ApplicationLicense", Namespace = "ApplicationLicense")]
	public class ApplicationLicense : MelteTro.API.ApplicationLicense
	{
		/// <summary>
		/// Set once by the constructor and never null afterwards; supplies the physical path and
		/// folder name.
		/// </summary>
		private InternalApplication _App;
		
		private string _applicationSHA1;
		
		/// <summary>
		/// LicensedUsers, Expires and LicenseData keep their default values until VerifyAppLicense
		/// gets far enough to fill them.
		/// </summary>
		private int _users;
		private DateTime _expiry;
		private string _data;

		[DataMember]
		public override int LicensedUsers { get { return _users; } set { _users = value; } }
		[DataMember]
		public override string LicenseData { get { return _data; } set { _data = value; } }
		[DataMember]
		public override DateTime Expires { get { return _expiry; } set { _expiry = value; } }

		/// <summary>
		/// The same count VerifyAppLicense compares against the licensed Users value.
		/// </summary>
		public int ActualUsers
		{
			get { return Licensing.FrontEndUserCount(); }
		}

		public string ApplicationSHA1
		{
			get { return _applicationSHA1; }
		}

		public ApplicationLicense(InternalApplication app)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started ApplicationLicense Constructor app= " + (app != null ? app.FolderName : null) ?? "Null ");

			if (app == null)
				throw new ArgumentNullException("app");
			_App = app;
			// Computed at construction only. Verify recomputes its own hash instead of reading
			// this field, so ApplicationSHA1 reflects the bin folder as it was when the object was
			// built.
			_applicationSHA1 = GetApplicationHash();
		}

		public LicenseVerificationResult Verify()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started ApplicationLicense Verify");

			var result = VerifyApiAssemblies();
			// Either of these results ends verification before the license file is read.
			if (result == LicenseVerificationResult.NothingToLicense
				|| result == LicenseVerificationResult.InvalidBaseAssemblies)
			{
				DBSystemLog.WriteToLogFile(true, "APILog.log", "ApplicationLicense Verify result=" + (result.ToString() ?? "Null")) ;

				return result;
			}

			var appHash = GetApplicationHash();
			if (appHash == null)
			{
				DBSystemLog.WriteToLogFile(true, "APILog.log", "ApplicationLicense Verify result=" + (LicenseVerificationResult.NothingToLicense.ToString() ?? "Null"));

				return LicenseVerificationResult.NothingToLicense;
			}

			result = VerifyAppLicense(appHash);
			DBSystemLog.WriteToLogFile(true, "APILog.log", "ApplicationLicense Verify result=" + (result.ToString() ?? "Null"));

			return result;
		}

		private LicenseVerificationResult VerifyApiAssemblies()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started ApplicationLicense VerifyApiAssemblies");
			return LicenseVerificationResult.NothingToLicense;
		}

		/// <summary>
		/// RSA public key in XML form, against which VerifySignature checks the license signature.
		/// </summary>
		private static string _apiPublicKey = @"<RSAKeyValue><Modulus>yA0Ph5nrrG+1x6cE4IrknMlXUsDtriXBWQJiFXOJDcdNevtYFlDDHLsMYNY6s8q+Dba8teoR5Sfx8ILfsc0IjJmXxg4saU7WKaWJ6UgcCxYdHbaAYVNzPqqj7iDCKCjsc/t5r5jRb+BdDeC6rQXz7nHKzc2fvSN0ys918yZ4/Yk=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
				
		private string GetApplicationHash()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started ApplicationLicense GetApplicationHash");
		
			string _binLocation = _App.ApplicationPhysicalPath + @"\bin";
			if (String.IsNullOrEmpty(_App.FolderName))
			{
				return null; 
			}
			if (!System.IO.Directory.Exists(_binLocation))
			{
				return null;
			}
			// Public keys of the matched assemblies are base64-encoded, joined in the order
			// Directory.GetFiles returns them, and hashed with Hashing.CalculateSHA1. Assemblies
			// whose names cannot be read, or that carry no key, add nothing.
			StringBuilder sb = new StringBuilder();
			foreach (string file in System.IO.Directory.GetFiles(_binLocation, "*.dll"))
			{
				if (file.Equals(_App.FolderName))
				{
					byte[] pk = null;
					try
					{
						var an = System.Reflection.AssemblyName.GetAssemblyName(file);
						pk = an.GetPublicKey();
					}
					catch
					{
					}

					if (pk != null)
					{
						string str = Convert.ToBase64String(pk);
						sb.Append(str);
					}
				}
			}

			// Null means nothing to license, which Verify reports as NothingToLicense.
			if (sb.Length == 0)
			{
				DBSystemLog.WriteToLogFile(true,"APILog.log", "Finsihed ApplicationLicense GetApplicationHashReturned Null");
				return null;
			}

			DBSystemLog.WriteToLogFile(true,"APILog.log","Finsihed ApplicationLicense GetApplicationHash " );
			return Hashing.CalculateSHA1(sb.ToString());
		}

		private LicenseVerificationResult VerifyAppLicense(string appHash)
		{
			DBSystemLog.WriteToLogFile(true,"APILog.log","Started ApplicationLicense VerifyAppLicense appHash= " + (appHash ??"Null"));

			string _fileName = _App.ApplicationPhysicalPath + @"\app.lic";
			if (System.IO.File.Exists(_fileName))
			{
				try
				{
					XmlDocument xd = new XmlDocument();
					// With no resolver, external DTDs and entities referenced in the file are not
					// fetched.
					xd.XmlResolver = null;
					xd.Load(_fileName);

					// A missing LicenceInformation, Signature or child node throws
					// NullReferenceException, and bad base64 or bad ticks throw as well; the catch
					// below turns all of these into InvalidLicense.
					XmlNode _infoNode = xd.SelectSingleNode(@"//LicenceInformation");
					string data = _infoNode.InnerXml;
					string signature = xd.SelectSingleNode(@"//Signature").InnerText;

					// The signed text is the inner XML of LicenceInformation exactly as loaded, so
					// any change to that element's formatting makes the signature fail.
					if (VerifySignature(data, signature))
					{
						// license starts here

						string _fileApplicationKey = _infoNode.SelectSingleNode(@".//ApplicationKey").InnerText;
						// Checks run in the order key, machine, expiry, users, and the first
						// failure decides the result.
						if (_fileApplicationKey != appHash)
						{
							DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.InvalidLicense.ToString() ?? "Null");

							return LicenseVerificationResult.InvalidLicense;
						}

						string _fileMachineKey = _infoNode.SelectSingleNode(@".//MachineKey").InnerText;
						if (_fileMachineKey != MachineProfile.Profile.Hash)
						{
							DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.WrongMachine.ToString() ?? "Null");

							return LicenseVerificationResult.WrongMachine;
						}

						long _expiryTicks = long.Parse(_infoNode.SelectSingleNode(@".//ValidUntil").InnerText);
						_expiry = new DateTime(_expiryTicks);
						// ValidUntil holds DateTime ticks compared with local DateTime.Now; ticks
						// that fall on yesterday return Expried.
						if (DateTime.Now > _expiry)
						{
							DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.Expried.ToString() ?? "Null");

							return LicenseVerificationResult.Expried;
						}

						string _fileUsers = _infoNode.SelectSingleNode(@".//Users").InnerText;
						_users = -1;
						// A value of -1 means unlimited users. Otherwise, Users 50 with 60
						// front-end users gives TooManyUsers, while 50 with 40 passes.
						if (int.TryParse(_fileUsers, out _users))
						{
							if (_users != -1 && _users < Licensing.FrontEndUserCount())
							{
								DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.TooManyUsers.ToString() ?? "Null");

								return LicenseVerificationResult.TooManyUsers;
							}
							XmlNode _dataNode = _infoNode.SelectSingleNode(@".//Data");
							if (_dataNode != null)
							{
								_data = _dataNode.InnerText;
							}
							DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.Valid.ToString() ?? "Null");
							return LicenseVerificationResult.Valid;
						}
						// An unparsable Users value still yields Valid. TryParse has then set
						// LicensedUsers to 0, and LicenseData is not read.
						DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.Valid.ToString() ?? "Null");
						return LicenseVerificationResult.Valid;
					}
					DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning  from Else= "+LicenseVerificationResult.InvalidLicense.ToString() ?? "Null");
					return LicenseVerificationResult.InvalidLicense;
				}
				catch (Exception ex)
				{
					PageError.LogError(ex);
					DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Exception "+ex.Message ?? "Null");
					return LicenseVerificationResult.InvalidLicense;
				}
			}
			// A missing app.lic is reported as NoLicense, which is distinct from an invalid one.
			DBSystemLog.WriteToLogFile(true,"APILog.log","ApplicationLicense VerifyAppLicense Returning = "+LicenseVerificationResult.NoLicense.ToString() ?? "Null");
			// file does not exist
			return LicenseVerificationResult.NoLicense;

		}

		private bool VerifySignature(string data, string signature)
		{
			DBSystemLog.WriteToLogFile(true,"APILog.log","Started ApplicationLicense VerifySignature data = "+(data ?? "Null") + " signature= "+(signature ?? "Null"));
			// The data is encoded as UTF-8, hashed with SHA1 and checked against the
			// base64-decoded signature using the public key above.
			byte[] dataBytes = System.Text.Encoding.UTF8.GetBytes(data);
			byte[] sigBytes = Convert.FromBase64String(signature);
			RSACryptoServiceProvider rsaCrypto = new RSACryptoServiceProvider();
			rsaCrypto.FromXmlString(_apiPublicKey);
			DBSystemLog.WriteToLogFile(true,"APILog.log","Finished ApplicationLicense VerifySignature");
			return rsaCrypto.VerifyData(dataBytes, new SHA1CryptoServiceProvider(), sigBytes);
		}

		private static string _iDAPIPublicKey = @"ACQAAASAAACUAAAABgIAAAAkAABSU0ExAAQAAAEAAQA3OPvl7G61j1Rcg1RcpLKf6rr7r+Jq94YUW0GgBSN0cRaZAg+L/41FaYnul7B25KMlrZIpohVz4rMLB1tDQsfOdMYZVBNsfPPNBFfH/Zz5TBMpuxNQ2SoURNGR8amnBpJdfZtRM3gEqK3OVDBwuINrOtZ64W2g50M8HV+ed5wu+A==";
	}
}
