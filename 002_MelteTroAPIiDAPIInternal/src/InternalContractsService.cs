/*
 * Serves IAPIInternalContracts inside the main site. GetIntranetProxy builds an IntranetProxy and
 * keeps it under its StateGuid; every other operation finds the proxy, or a user, group or entity
 * handed out earlier, by the identifier it is given and calls the 002 method meant for it. Users,
 * groups and entities it returns carry the request's context Guid and are kept under their own
 * StateGuid until EndRequest closes that request's scope. An unknown identifier is a fault, which
 * makes the client build a new proxy.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
	[ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple)]
	public class InternalContractsService : IAPIInternalContracts
	{
		private static readonly ConcurrentDictionary<Guid, IntranetProxy> _proxies = new ConcurrentDictionary<Guid, IntranetProxy>();

		/// <summary>
		/// StateGuid to the InternalUser, InternalUserGroup or InternalEntity handed out under it.
		/// </summary>
		private static readonly ConcurrentDictionary<Guid, object> _objects = new ConcurrentDictionary<Guid, object>();

		/// <summary>
		/// A request's context Guid to the StateGuids kept for it.
		/// </summary>
		private static readonly ConcurrentDictionary<Guid, ConcurrentBag<Guid>> _requests = new ConcurrentDictionary<Guid, ConcurrentBag<Guid>>();

		private static IntranetProxy Proxy(Guid identifier)
		{
			IntranetProxy proxy;
			if (_proxies.TryGetValue(identifier, out proxy))
			{
				return proxy;
			}
			throw new FaultException("Unknown intranet proxy " + identifier);
		}

		private static T Kept<T>(Guid identifier) where T : class
		{
			object item;
			if (_objects.TryGetValue(identifier, out item) && item is T)
			{
				return (T)item;
			}
			throw new FaultException("Unknown " + typeof(T).Name + " " + identifier);
		}

		private static void Keep(StateIdentifier identifier, object item, Guid intranetContextGuid)
		{
			_objects[identifier.StateGuid] = item;
			_requests.GetOrAdd(intranetContextGuid, g => new ConcurrentBag<Guid>()).Add(identifier.StateGuid);
		}

		private static IntranetUser Keep(IntranetUser user, Guid intranetContextGuid)
		{
			if (user != null)
			{
				user.IntranetContextGuid = intranetContextGuid;
				Keep(user.Identifier, user, intranetContextGuid);
			}
			return user;
		}

		private static IntranetUserGroup Keep(IntranetUserGroup group, Guid intranetContextGuid)
		{
			group.IntranetContextGuid = intranetContextGuid;
			Keep(group.Identifier, group, intranetContextGuid);
			return group;
		}

		/// <summary>
		/// Also keeps the creator and modifier, which the entity loads when they are first read.
		/// </summary>
		private static IntranetEntity Keep(IntranetEntity entity, Guid intranetContextGuid)
		{
			if (entity != null)
			{
				entity.IntranetContextGuid = intranetContextGuid;
				Keep(entity.Identifier, entity, intranetContextGuid);
				Keep(entity.CreatedBy, intranetContextGuid);
				Keep(entity.ModifiedBy, intranetContextGuid);
			}
			return entity;
		}

		private static List<T> KeepAll<T>(List<T> items, Func<T, Guid, T> keep, Guid intranetContextGuid)
		{
			items.ForEach(item => keep(item, intranetContextGuid));
			return items;
		}

		public MelteTro.API.IntranetProxy GetIntranetProxy(string appPath, string baseDirectory)
		{
			var proxy = new IntranetProxy(appPath, baseDirectory);
			// The constructor only logs its failures and then leaves Identifier unset.
			if (proxy.Identifier == null)
			{
				throw new FaultException("Unable to load the application of " + baseDirectory);
			}
			_proxies[proxy.Identifier.StateGuid] = proxy;
			return proxy;
		}

		public bool EmptyIntranetProxy()
		{
			_proxies.Clear();
			return true;
		}

		/// <summary>
		/// Answers as IntranetProxy.TestStillAlive does; it takes no identifier, so no proxy is looked up.
		/// </summary>
		public string TestStillAlive(string arg)
		{
			return "Yup";
		}

		public iDCMSData GetCmsData(Guid key, Guid identifier)
		{
			return Proxy(identifier).GetCmsData(key);
		}

		public void SetCmsData(Guid key, iDCMSData value, Guid identifier)
		{
			Proxy(identifier).SetCmsData(key, value);
		}

		public SystemPageReference LoadSystemPages(Guid identifier)
		{
			return Proxy(identifier).LoadSystemPages();
		}

		public IntranetEntity LoadSubsite(int subsiteEntityLocationId, IntranetUser user, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadSubsite(subsiteEntityLocationId, user), IntranetContextGuid);
		}

		public IntranetEntity LoadSubsite(string url, IntranetUser user, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadSubsite(url, user), IntranetContextGuid);
		}

		public IntranetEntity FindSubsite(string url, IntranetUser user, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).FindSubsite(url, user), IntranetContextGuid);
		}

		public IntranetUser LoadUser(int actorID, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadUser(actorID), IntranetContextGuid);
		}

		public IntranetUser LoadUser(ref ProxiedContext context, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadUser(ref context), IntranetContextGuid);
		}

		public IntranetUser LoadUser(string username, string passwordHash, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadUser(username, passwordHash), IntranetContextGuid);
		}

		public List<IntranetUser> UserSearch(string searchString, IntranetUserSearchOptions searchOptions, Guid identifier, Guid IntranetContextGuid)
		{
			return KeepAll(Proxy(identifier).UserSearch(searchString, searchOptions), Keep, IntranetContextGuid);
		}

		public List<IntranetUserGroup> ListUserGroups(Guid identifier, Guid IntranetContextGuid)
		{
			return KeepAll(Proxy(identifier).ListUserGroups(), Keep, IntranetContextGuid);
		}

		public string GetThemePath(int subsiteEntityLocationId, IntranetUser user, Guid identifier)
		{
			return Proxy(identifier).GetThemePath(subsiteEntityLocationId, user);
		}

		public IntranetEntity LoadEntity(int id, IntranetUser user, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadEntity(id, user), IntranetContextGuid);
		}

		public IntranetEntity LoadEntity(string url, IntranetUser user, Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Proxy(identifier).LoadEntity(url, user), IntranetContextGuid);
		}

		public bool SendEmail(IntranetUser from, string subject, string body, IntranetUser to, Guid identifier)
		{
			return Proxy(identifier).SendEmail(from, subject, body, to);
		}

		public List<IntranetSecurityLevel> ListSecurityLevels(Guid identifier)
		{
			return Proxy(identifier).ListSecurityLevels();
		}

		public List<IntranetEntity> ListSubsites(IntranetUser user, Guid identifier, Guid IntranetContextGuid)
		{
			return KeepAll(Proxy(identifier).ListSubsites(user), Keep, IntranetContextGuid);
		}

		public bool ContainsKey(string key, Guid identifier)
		{
			return Proxy(identifier).DataStore.ContainsKey(key);
		}

		public void Delete(string key, Guid identifier)
		{
			Proxy(identifier).DataStore.Delete(key);
		}

		public void Retrieve(string key, out byte[] value, Guid identifier)
		{
			Proxy(identifier).DataStore.Retrieve(key, out value);
		}

		public void Retrieve(string key, out string value, Guid identifier)
		{
			Proxy(identifier).DataStore.Retrieve(key, out value);
		}

		public void Store(string key, byte[] value, Guid identifier)
		{
			Proxy(identifier).DataStore.Store(key, value);
		}

		public List<string> KeyCollection(Guid identifier)
		{
			return Proxy(identifier).DataStore.KeyCollection();
		}

		public IntranetEntity GetParent(Guid identifier, Guid IntranetContextGuid)
		{
			return Keep(Kept<IntranetEntity>(identifier).GetParent(), IntranetContextGuid);
		}

		public List<IntranetEntity> GetChildren(List<EntityTypes> entityTypes, Guid identifier, Guid IntranetContextGuid)
		{
			return KeepAll(Kept<IntranetEntity>(identifier).GetChildren(entityTypes), Keep, IntranetContextGuid);
		}

		/// <summary>
		/// No 002 method serves this operation and 003 never calls it.
		/// </summary>
		public MemoryStream GetIdFiles(Guid identifier, Guid IntranetContextGuid)
		{
			throw new FaultException("GetIdFiles is not served");
		}

		public Dictionary<string, IntranetFile> GetFiles(Guid identifier, Guid IntranetContextGuid)
		{
			return Kept<IntranetEntity>(identifier).GetFiles();
		}

		public bool IsAllowed(IntranetSecurityLevel.IntranetPermission permission, Guid identifier, Guid IntranetContextGuid)
		{
			return Kept<IntranetEntity>(identifier).IsAllowed(permission);
		}

		public List<IntranetUserGroup> ListGroups(Guid identifier, Guid IntranetContextGuid)
		{
			return KeepAll(Kept<IntranetUser>(identifier).ListGroups(), Keep, IntranetContextGuid);
		}

		public List<IntranetUser> ListMembers(Guid identifier, Guid IntranetContextGuid)
		{
			return KeepAll(Kept<IntranetUserGroup>(identifier).ListMembers(), Keep, IntranetContextGuid);
		}

		public void BeginRequest(Guid IntranetContextGuid)
		{
			_requests.TryAdd(IntranetContextGuid, new ConcurrentBag<Guid>());
		}

		/// <summary>
		/// Drops everything kept for the request.
		/// </summary>
		public void EndRequest(Guid IntranetContextGuid)
		{
			ConcurrentBag<Guid> kept;
			if (_requests.TryRemove(IntranetContextGuid, out kept))
			{
				object item;
				foreach (Guid stateGuid in kept)
				{
					_objects.TryRemove(stateGuid, out item);
				}
			}
		}

		/// <summary>
		/// Opens the request's scope and returns the theme path of the subsite in its URL for the
		/// user its cookie names, or null when there is no such user or subsite, or no proxy yet;
		/// the client then asks for the path itself. IntranetProxy.GetThemePath reads no state of
		/// its proxy, so any kept proxy serves.
		/// </summary>
		public string BeginRequestAndGetThemePath(Guid IntranetContextGuid, ProxiedContext context)
		{
			BeginRequest(IntranetContextGuid);
			IntranetProxy proxy = _proxies.Values.FirstOrDefault();
			IntranetUser user = InternalUser.Load(ref context);
			if (proxy == null || user == null)
			{
				return null;
			}
			IntranetEntity subsite = InternalEntity.FindSubsiteInUrl(context.Request.RawUrl, user);
			if (subsite == null)
			{
				return null;
			}
			return proxy.GetThemePath(subsite.ID, user);
		}
	}
}
