/*
 * Declares the WCF service contract that APIInternalService calls. Most
 * operations take an identifier GUID, and many also take an intranet context GUID; the client
 * passes both through unchanged. Overloads carry explicit Name values because WCF needs a distinct
 * name for each operation in a contract, so those names, not the C# names, are what both ends must
 * agree on. Operations marked IsOneWay return no reply message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Configuration;
using System.Web;

namespace MelteTro.API
{
    /// <summary>
    /// APIInternalService implements this contract by forwarding each method as one operation, so
    /// any signature change here has to be made there too.
    /// </summary>
    [ServiceContract]
    public interface IAPIInternalContracts
    {
        [OperationContract]
        IntranetProxy GetIntranetProxy(string appPath, string baseDirectory);

        [OperationContract]
        bool EmptyIntranetProxy();

        [OperationContract]
        string TestStillAlive(string arg);

        [OperationContract]
        iDCMSData GetCmsData(Guid key, Guid identifier);

        /// <summary>
        /// One-way: the caller does not wait for the service, so no fault raised while storing the
        /// data reaches it.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void SetCmsData(Guid key, iDCMSData value, Guid identifier);

        [OperationContract]
        SystemPageReference LoadSystemPages(Guid identifier);

        /// <summary>
        /// The two LoadSubsite overloads differ only in their first parameter type, so these Name
        /// values keep the operations apart on the wire.
        /// </summary>
        [OperationContract(Name = "LoadSubsiteFromsubsiteEntityLocationId")]
        IntranetEntity LoadSubsite(int subsiteEntityLocationId, IntranetUser user, Guid identifier, Guid IntranetContextGuid);

        [OperationContract(Name = "LoadSubsiteFromurl")]
        IntranetEntity LoadSubsite(string url, IntranetUser user, Guid identifier, Guid IntranetContextGuid); 
        
        [OperationContract]
        IntranetEntity FindSubsite(string url, IntranetUser user, Guid identifier, Guid IntranetContextGuid);

        [OperationContract(Name = "LoadUserFromActorID")]
        IntranetUser LoadUser(int actorID, Guid identifier, Guid IntranetContextGuid);
        
        /// <summary>
        /// By ref, so the cookies and redirect the service writes into the context come back.
        /// </summary>
        [OperationContract(Name = "LoadUserFromContext")]
        IntranetUser LoadUser(ref ProxiedContext context, Guid identifier, Guid IntranetContextGuid);
        
        [OperationContract(Name = "LoadUserFromUsername")]
        IntranetUser LoadUser(string username, string passwordHash, Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        List<IntranetUser> UserSearch(string searchString, IntranetUserSearchOptions searchOptions, Guid identifier, Guid IntranetContextGuid);
        
        [OperationContract]
        List<IntranetUserGroup> ListUserGroups(Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        string GetThemePath(int subsiteEntityLocationId, IntranetUser user, Guid identifier);

        [OperationContract(Name = "LoadEntityFromIDandUser")]
        IntranetEntity LoadEntity(int id, IntranetUser user, Guid identifier, Guid IntranetContextGuid);

        [OperationContract(Name = "LoadEntityFromUrlandUser")]
        IntranetEntity LoadEntity(string url, IntranetUser user, Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        bool SendEmail(IntranetUser from, string subject, string body, IntranetUser to, Guid identifier);

        [OperationContract]
        List<IntranetSecurityLevel> ListSecurityLevels(Guid identifier);

        [OperationContract]
        List<IntranetEntity> ListSubsites(IntranetUser user, Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        bool ContainsKey(string key, Guid identifier);

        [OperationContract]
        void Delete(string key, Guid identifier);

        /// <summary>
        /// The out value travels back in the reply message; the two Retrieve overloads are named
        /// after their value type.
        /// </summary>
        [OperationContract(Name = "RetrieveByte")]
        void Retrieve(string key, out byte[] value, Guid identifier);

        [OperationContract(Name = "RetrieveString")]
        void Retrieve(string key, out string value, Guid identifier);

        [OperationContract]
        void Store(string key, byte[] value, Guid identifier);

        [OperationContract]
        List<string> KeyCollection(Guid identifier);

        [OperationContract]
        IntranetEntity GetParent(Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        List<IntranetEntity> GetChildren(List<EntityTypes> entityTypes, Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        MemoryStream GetIdFiles(Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        Dictionary<string, IntranetFile> GetFiles(Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        bool IsAllowed(IntranetSecurityLevel.IntranetPermission permission, Guid identifier, Guid IntranetContextGuid);

        [OperationContract]
        List<IntranetUserGroup> ListGroups(Guid identifier, Guid IntranetContextGuid);
 
        [OperationContract]
        List<IntranetUser> ListMembers(Guid identifier, Guid IntranetContextGuid);

        /// <summary>
        /// BeginRequest and EndRequest are one-way, so bracketing a request with them never blocks
        /// while waiting for a reply.
        /// </summary>
        [OperationContract(IsOneWay = true)]
        void BeginRequest(Guid IntranetContextGuid);

        [OperationContract(IsOneWay = true)]
        void EndRequest(Guid IntranetContextGuid);

        /// <summary>
        /// Two-way, unlike BeginRequest, because the caller needs the theme path back.
        /// </summary>
        [OperationContract]
        string BeginRequestAndGetThemePath(Guid IntranetContextGuid, ProxiedContext context);
    }
}
