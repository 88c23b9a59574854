/*
 * Carries license details from the service: a licensed user count, an opaque data string and an
 * expiry time.
 */
using System;
using System.Runtime.Serialization;

namespace MelteTro.API
{
    [DataContract(Name = "ApplicationLicense", Namespace = "ApplicationLicense")]
    public class ApplicationLicense
    {
        [DataMember]
        public virtual int LicensedUsers { get; set; }

        [DataMember]
        public virtual string LicenseData { get; set; }

        [DataMember]
        public virtual DateTime Expires { get; set; }
    }
}
