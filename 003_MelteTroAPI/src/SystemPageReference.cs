/*
 * Holds four string values that the service fills in and sends to plug-ins, one for each of three
 * HTTP error pages and one for login.
 */
using System.Runtime.Serialization;
using static MelteTro.API.APIInternalService;

namespace MelteTro.API
{
    [DataContract(Name = "SystemPageReference", Namespace = "SystemPageReference")]
    public class SystemPageReference
    {

        [DataMember]
        public virtual string Error_401_Unauthorized { get; set; }

        [DataMember]
        public virtual string Error_404_FileNotFound { get; set; }

        [DataMember]
        public virtual string Error_500_ServerError { get; set; }

        [DataMember]
        public virtual string Login { get; set; }
    }
}
