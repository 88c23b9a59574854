/*
 * Describes a group by ID and name. ListMembers asks the service for members using the identifier
 * and context GUID carried on the group itself.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static MelteTro.API.APIInternalService;
using System.Web;

namespace MelteTro.API
{
    [DataContract(Name = "IntranetUserGroup", Namespace = "IntranetUserGroup")]
    public class IntranetUserGroup
    {
        [DataMember(IsRequired = true)]
        public virtual Guid IntranetContextGuid { get; set; }

        [DataMember(IsRequired = true)]
        public virtual StateIdentifier Identifier { get; set; }
        
        [DataMember]
        public virtual int GroupID { get; set; }

        [DataMember]
        public virtual string Name { get; set; }

        public virtual List<IntranetUser> ListMembers()
        {
            // A null Identifier throws NullReferenceException before the service is reached.
            return WCFClient.Proxy.ListMembers(Identifier.StateGuid, IntranetContextGuid);
        }
    }
}
