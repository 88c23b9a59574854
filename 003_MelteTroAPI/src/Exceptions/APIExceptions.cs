/*
 * Defines three serializable exceptions based on APIException for null arguments, invalid licenses
 * and missing users. Each has a constructor that builds a fixed message and a SerializationInfo
 * constructor that GetObjectData pairs with. Only the license exception carries extra fields. They
 * are written and read back by the same string names, so those names must stay identical in both
 * places.
 */
using System;

namespace MelteTro.API.Exceptions
{
    [Serializable]
    public class APIArgumentNullException : APIException
    {
        /// <summary>
        /// The parameter names the argument, not a full message: "serializedValue" yields Argument
        /// Null: "serializedValue".  The argument may not be null.
        /// </summary>
        public APIArgumentNullException(string message)
        : base("Argument Null: \"" + message + "\".  The argument may not be null.")
		{
		}

		public APIArgumentNullException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		: base(info, context) { }

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context); // save most Exception data
        }
    }

    [Serializable]
	public class APIInvalidLicenseException : APIException
    {
		private string _appPublicKey;
		private string _appFolder;
		private string _machineKey;
		private string _explanation;

		public string AppPublicKey { get { return _appPublicKey; } }
		public string AppFolder { get { return _appFolder; } }
		public string MachineKey { get { return _machineKey; } }
		public string Explanation { get { return _explanation; } }

		/// <summary>
		/// Parameter order is public key, machine key, folder, explanation; two adjacent strings
		/// are easy to swap at a call site.
		/// </summary>
		public APIInvalidLicenseException(string appPublicKey, string machineKey, string appFolder, string explanation)
			: base("The license for this application is invalid.")
		{
			_appPublicKey = appPublicKey;
			_appFolder = appFolder;
			_machineKey = machineKey;
			_explanation = explanation;
		}

		public APIInvalidLicenseException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
			: base(info, context)
		{
			// Reads back the entries that GetObjectData wrote under these exact names; renaming
			// one side alone makes GetString throw.
			_appPublicKey = info.GetString("_appPublicKey");
			_appFolder = info.GetString("_appFolder");
			_machineKey = info.GetString("_machineKey");
			_explanation = info.GetString("_explanation");
		}

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
					System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context); // save most Exception data

			// Must match the names read in the deserialization constructor above.
			info.AddValue("_appPublicKey", _appPublicKey);
			info.AddValue("_appFolder", _appFolder);
			info.AddValue("_machineKey", _machineKey);
			info.AddValue("_explanation", _explanation);
		}
	}

    /// <summary>
    /// The exception that is thrown when a <see cref="IntranetUser"/> is required, but was not provided.
    /// </summary>
    [Serializable]
    public class IntranetUserRequiredException : APIException
    {
		/// <summary>
		/// Takes no arguments, so every instance carries the same message.
		/// </summary>
		public IntranetUserRequiredException()
            : base("An Intranet User is required to access this resource, while null (Nothing in Visual Basic) was provided.")
		{
		}

		public IntranetUserRequiredException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
		: base(info, context) { }

		public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info,
					System.Runtime.Serialization.StreamingContext context)
		{
			base.GetObjectData(info, context); // save all Exception data
        }
    }
}
