/*
 * A data contract for one item sent over the service connection, with helpers for its parent,
 * children, files and permission checks. Every helper passes this item's Identifier.StateGuid and
 * IntranetContextGuid to APIInternalService.WCFClient.Proxy and returns the result unchanged. Both
 * values must be set before any helper is called, and a null Identifier throws
 * NullReferenceException.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Dynamic;
using static MelteTro.API.IntranetSecurityLevel;

namespace MelteTro.API {
    [DataContract(Name = "IntranetEntity", Namespace = "IntranetEntity")]
    public class IntranetEntity {
       
        /// <summary>
        /// IsRequired makes DataContractSerializer reject a message that lacks this member, so a
        /// deserialized entity always carries a context Guid.
        /// </summary>
        [DataMember(IsRequired = true)]
        public virtual Guid IntranetContextGuid { get; set; }

        /// <summary>
        /// Also required on deserialization, and every helper below dereferences it for the state
        /// Guid.
        /// </summary>
        [DataMember(IsRequired = true)]
        public virtual StateIdentifier Identifier { get; set; }

        [DataMember()]
        public virtual string Title { get; set; }

        [DataMember()]
        public virtual string Description { get; set; }

        [DataMember()]
        public virtual string URL { get; set; }

        [DataMember()]
        public virtual string URLPart { get; set; }

        [DataMember()]
        public virtual int ID { get; set; }

        [DataMember()]
        public virtual int ParentID { get; set; }

        /// <summary>
        /// EditorBrowsable hides this from IntelliSense, but it is still serialized; IsAllowed is
        /// the helper these members offer for permission checks.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DataMember()]
        public virtual long Permission { get; set; }

        [DataMember()]
        public virtual int SubsiteIntranetEntityID { get; set; }

        [DataMember()]
        public virtual string TypeAlias { get; set; }

        [DataMember()]
        public virtual string TypeName { get; set; }

        [DataMember()]
        public virtual string Icon { get; set; }

        [DataMember()]
        public virtual IntranetUser CreatedBy { get; set; }

        [DataMember()]
        public virtual IntranetUser ModifiedBy { get; set; }

        [DataMember()]
        public virtual DateTime DateCreated { get; set; }

        [DataMember()]
        public virtual DateTime DateModified { get; set; }        
                
        public virtual IntranetEntity GetParent() {
            return APIInternalService.WCFClient.Proxy.GetParent(Identifier.StateGuid, IntranetContextGuid);
        }

        /// <summary>
        /// The type filter goes to the service unchanged, together with this item's two
        /// identifiers.
        /// </summary>
        public virtual List<IntranetEntity> GetChildren(List<EntityTypes> entityTypes) {            
            return APIInternalService.WCFClient.Proxy.GetChildren(entityTypes, Identifier.StateGuid, IntranetContextGuid);            
        }

        public virtual Dictionary<string, IntranetFile> GetFiles() {
            return APIInternalService.WCFClient.Proxy.GetFiles(Identifier.StateGuid, IntranetContextGuid);
        }

        /// <summary>
        /// The answer comes from the service for this item and context, not from the Permission
        /// value held here.
        /// </summary>
        public virtual bool IsAllowed(IntranetPermission permission) {
            return APIInternalService.WCFClient.Proxy.IsAllowed(permission, Identifier.StateGuid, IntranetContextGuid);            
        }        
    }
}
