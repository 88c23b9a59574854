/*
 * Gives a plug-in its access to the intranet service: a thin wrapper in which every method
 * forwards to WCFClient.Proxy with this instance's Identifier.StateGuid. Calls that involve users,
 * groups, subsites or entities also pass intranetContextGuid, which is read from the current
 * ASP.NET request's Items on every call. Those calls therefore work only inside a request whose
 * Items hold that key, and all calls need Identifier set first. The remaining members are data the
 * service fills in: the state store, folder name, connection string, license and a version string.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using static MelteTro.API.APIInternalService;
using System.Web;

namespace MelteTro.API
{
	/// <summary>
	/// Represents a Proxy for the public interface
	/// </summary>
    [DataContract(Name = "IntranetProxy", Namespace = "IntranetProxy")]
	public class IntranetProxy
	{
		internal Guid intranetContextGuid
		{
			get
			{
				// Throws NullReferenceException outside an HTTP request or when the item is
				// absent, and InvalidCastException when the item is not a Guid. The key is spelled
				// as shown and has to match whatever code stores it.
				return ((Guid)HttpContext.Current.Items["IntranedContextGuid"]);
			}
		}

		/// <summary>
		/// Gets or sets the identifier for the state
		/// </summary>
		[DataMember(IsRequired = true)]
		public virtual StateIdentifier Identifier { get; set; }

		[DataMember]
		public virtual PersistentData DataStore { get; set; }
		
		[DataMember]
		public virtual string ApplicationFolderName { get; set; }
		
		[DataMember]
		public virtual string SqlDatabaseConnectionString { get; set; }
		
		[DataMember]
		public virtual ApplicationLicense License { get; set; }
		
		[DataMember]
		public virtual string iDVersionNumber { get; set; }

		public virtual string TestStillAlive(string arg)
		{
			// Goes straight to the service without a state or context GUID, so it works before
			// Identifier is set.
			return WCFClient.Proxy.TestStillAlive(arg);
		}

		public virtual iDCMSData GetCmsData(Guid key)
		{
			// The returned iDCMSData is rebuilt by deserialization, not by its constructors, so
			// only its data members carry over.
			return WCFClient.Proxy.GetCmsData(key, this.Identifier.StateGuid);
		}

		public virtual void SetCmsData(Guid key, iDCMSData value)
		{
			WCFClient.Proxy.SetCmsData(key, value, this.Identifier.StateGuid);
		}

		public virtual SystemPageReference LoadSystemPages()
		{
			return WCFClient.Proxy.LoadSystemPages(this.Identifier.StateGuid);
		}

		public virtual IntranetEntity LoadSubsite(int subsiteEntityLocationId, IntranetUser user)
		{
			// Looks the subsite up by numeric location ID; the overload below takes a URL instead
			// and passes the same GUIDs.
			return WCFClient.Proxy.LoadSubsite(subsiteEntityLocationId, user, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual IntranetEntity LoadSubsite(string url, IntranetUser user)
		{
			return WCFClient.Proxy.LoadSubsite(url, user, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual IntranetEntity FindSubsite(string url, IntranetUser user)
		{
			return WCFClient.Proxy.FindSubsite(url, user, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual IntranetUser LoadUser(int actorID)
		{
			return WCFClient.Proxy.LoadUser(actorID, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual IntranetUser LoadUser(ref ProxiedContext context)
		{
			// Sends the serialized request snapshot, with cookies, query and form values, so the
			// service can work out the user from it; the context comes back with its response.
			return WCFClient.Proxy.LoadUser(ref context, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual IntranetUser LoadUser(string username, string passwordHash)
		{
			// The hash is forwarded as given; no hashing is done here.
			return WCFClient.Proxy.LoadUser(username, passwordHash, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual List<IntranetUser> UserSearch(string searchString, IntranetUserSearchOptions searchOptions)
		{
			return WCFClient.Proxy.UserSearch(searchString, searchOptions, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual List<IntranetUserGroup> ListUserGroups()
		{
			return WCFClient.Proxy.ListUserGroups(this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual string GetThemePath(int subsiteEntityLocationId, IntranetUser user)
		{
			// Unlike LoadSubsite, this call does not read intranetContextGuid, so it does not need
			// an HTTP context.
			return WCFClient.Proxy.GetThemePath(subsiteEntityLocationId, user, this.Identifier.StateGuid);
		}

		public virtual IntranetEntity LoadEntity(int id, IntranetUser user)
		{
			return WCFClient.Proxy.LoadEntity(id, user, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual IntranetEntity LoadEntity(string url, IntranetUser user)
		{
			return WCFClient.Proxy.LoadEntity(url, user, this.Identifier.StateGuid, this.intranetContextGuid);
		}

		public virtual bool SendEmail(IntranetUser from, string subject, string body, IntranetUser to)
		{
			// Sends only the state GUID, so like GetThemePath it runs without the request-bound
			// context GUID.
			return WCFClient.Proxy.SendEmail(from, subject, body, to, this.Identifier.StateGuid);
		}

		public virtual List<IntranetSecurityLevel> ListSecurityLevels()
		{
			return WCFClient.Proxy.ListSecurityLevels(this.Identifier.StateGuid);
		}

		public virtual List<IntranetEntity> ListSubsites(IntranetUser user)
		{
			// Needs both Identifier and a current request that holds the context GUID.
			return WCFClient.Proxy.ListSubsites(user, this.Identifier.StateGuid, this.intranetContextGuid);
		}
	}
}
