/*
 * Describes an intranet user sent between plug-in and service. Besides plain profile fields, it
 * carries the state identifier and intranet context GUID with which ListGroups asks the service
 * for this user's groups. Both are marked required, so the service has to supply them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static MelteTro.API.APIInternalService;
using System.Web;

namespace MelteTro.API
{
    [DataContract(Name = "IntranetUser", Namespace = "IntranetUser")]
    public class IntranetUser
    {
        [DataMember(IsRequired = true)]
        public virtual Guid IntranetContextGuid {get;set;}

        [DataMember(IsRequired = true)]
        public virtual StateIdentifier Identifier { get; set; }
        
        [DataMember]
        public virtual int IntranetActorID { get; set; }

        [DataMember]
        public virtual int IntranetFrontEndUserID { get; set; }
        
        [DataMember]
        public virtual string GivenName { get; set; }
        
        [DataMember]
        public virtual string Surname { get; set; }
        
        [DataMember]
        public virtual string EmailAddress { get; set; }

        [DataMember]
        public virtual string PasswordHash { get; set; }

        [DataMember]
        public virtual string Username { get; set; }

        public virtual List<IntranetUserGroup> ListGroups()
        {
            // Both GUIDs come from this object, not the current HTTP request, so this works
            // wherever a filled-in user is at hand; a null Identifier throws.
            return WCFClient.Proxy.ListGroups(Identifier.StateGuid, IntranetContextGuid);
        }
    }
}
