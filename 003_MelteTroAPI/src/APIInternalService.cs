/*
 * Client-side forwarder for the internal contract: every public method wraps one call on a shared
 * WCF channel in ExecuteMethod, which tries up to MAX_ATTEMPT times. The channel and its
 * ChannelFactory live in static fields, so all instances share one connection. The Channel
 * property rebuilds that connection lazily whenever the factory is faulted, closing or closed.
 * WCFClient.Host, set through APIInternalHostName, becomes part of the endpoint address, so it has
 * to be set before the first call. When the endpoint is missing, ExecuteMethod uses the current
 * ASP.NET request to fetch the main site's ping page over HTTP, then retries with a fresh channel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Web;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Net;

namespace MelteTro.API
{
    /// <summary>
    /// Implements the same contract it calls, so it can be handed out wherever
    /// IAPIInternalContracts is expected while every call actually runs on the remote service.
    /// </summary>
    class APIInternalService : IAPIInternalContracts
    {
        /// <summary>
        /// Total tries per call, counting the first one; the failure on the third try is rethrown
        /// to the caller.
        /// </summary>
        private const int MAX_ATTEMPT = 3;

        /// <summary>
        /// Proxy created by APIChannelFactory; null means the next Channel read must build a new
        /// factory and channel.
        /// </summary>
        static IAPIInternalContracts _channel = null;

        static ChannelFactory<IAPIInternalContracts> APIChannelFactory { get; set; }

        /// <summary>
        /// Checks the factory before every use: a faulted, closing or closed factory is torn down,
        /// and a missing channel or factory triggers ActivateChannel. If activation fails this
        /// returns null, and the call made through it then throws, which ExecuteMethod counts as a
        /// failed attempt.
        /// </summary>
        static IAPIInternalContracts Channel
        {
            get
            {
                if (_channel != null && APIChannelFactory != null)
                {
                    if (APIChannelFactory.State == CommunicationState.Faulted || APIChannelFactory.State == CommunicationState.Closed || APIChannelFactory.State == CommunicationState.Closing)
                    {
                        DeactivateChannel();
                    }
                }

                if (_channel == null || APIChannelFactory == null)
                {
                    ActivateChannel();
                }

                return _channel;
            }
        }

		/// <summary>
		/// Nulls the channel first, so the next Channel read goes into ActivateChannel even when
		/// closing the factory throws and the factory field stays set; closing a ChannelFactory
		/// also closes the channels it created.
		/// </summary>
		public static void ResetChannel()
		{
            _channel = null;
			DeactivateChannel();
		}

        /// <summary>
        /// Holds the host segment of the endpoint address and a lazily created, shared
        /// APIInternalService instance.
        /// </summary>
        internal class WCFClient
        {
            public static string Host { get; set; }

            static IAPIInternalContracts _proxy = null;

            /// <summary>
            /// Created on first read and reused afterwards, so every caller gets the same object.
            /// </summary>
            public static IAPIInternalContracts Proxy
            {
                get
                {
                    if (_proxy == null)
                    {
                        _proxy = new APIInternalService();
                    }
                    return _proxy;
                }
            }
        }

        private static void ActivateChannel()
        {
            try
            {
                // Cleared first so that a failure below never leaves a channel from an older
                // factory in place.
                _channel = null;
                string endpoint = APITransport.BaseAddress(APITransport.Service) + "/API/" + WCFClient.Host + "/APIInternalService";
                Logger.LogToAPILogFile("APIInternalService ActivateChannel new endpoint : " + endpoint);

                Logger.LogToAPILogFile("APIInternalService appool identity : " + System.Security.Principal.WindowsIdentity.GetCurrent().Name);

                APIChannelFactory = new ChannelFactory<IAPIInternalContracts>(
                    APITransport.InternalServiceBinding(),
                    new EndpointAddress(endpoint));

				_channel = APIChannelFactory.CreateChannel();
			}
            catch (Exception ex)
            {
                Logger.LogToAPILogFile("Exception in WCFClient ActivateChannel " + ex.ToString());
            }
        }

        /// <summary>
        /// Closes the factory gracefully unless it is already faulted, where Close would fail. If
        /// Close throws, the factory is aborted instead and the field keeps it; the next Channel
        /// read then replaces it.
        /// </summary>
        static void DeactivateChannel()
        {
            if (APIChannelFactory == null)
            {
                return;
            }

            try
            {
                if (APIChannelFactory.State != CommunicationState.Faulted)
                {
                    APIChannelFactory.Close();
                }
                APIChannelFactory = null;
            }
            catch (Exception)
            {
                APIChannelFactory.Abort();
            }
        }

        /// <summary>
        /// Runs one remote call with retries. Trace with the endpoint missing every time: attempt 1
        /// fails, the ping page is requested, and there is no wait. Attempt 2 resets the channel,
        /// fails, pings, then sleeps 1000 ms. Attempt 3 resets, fails, pings and rethrows. Any
        /// other exception skips both the ping and the wait and is retried at once until the third
        /// failure.
        /// </summary>
        private object ExecuteMethod(Func<object> method)
        {
            for (int i = 1; ; i++)
            {
                try
                {
                    // The first attempt reuses the shared channel; later attempts discard it,
                    // since a failed call can leave it faulted.
                    if (i > 1)
                    {
                        //Create new Channel if fail
                        Logger.LogToAPILogFile("Resetting channel to retry connection.");
                        ResetChannel();
                    }

                    return method.Invoke();
                }
                catch (Exception ex)
                {
                    //Request the MelteTro Ping.aspx page to start the MelteTro IIS process
                    //In order for 1st call of API from External call to be successful 
                    //Hence preventing 404 error
                    if (ex is EndpointNotFoundException)
                    {
                        Logger.LogToAPILogFile("ENDPOINT NOT FOUND EXCEPTION : " + ex.Message, true);

                        try
                        {
                            Logger.LogToAPILogFile("Requesting ping.aspx to start main app pool");

                            // Needs HttpContext.Current. Outside an ASP.NET request this lookup
                            // throws, and the general catch below handles it the same way as a
                            // failed ping.
                            string server = HttpContext.Current.Request.ServerVariables["SERVER_ADDR"];
                            if (String.IsNullOrEmpty(server))
                            {
                                //If SERVER_ADDR is empty use LOCAL_ADDR instead
                                server = HttpContext.Current.Request.ServerVariables["LOCAL_ADDR"];
                            }

                            // The ping goes to the server's own address with the same scheme as
                            // the incoming request, so a call that arrived over https also pings
                            // over https.
                            string protocol = HttpContext.Current.Request.IsSecureConnection ? "https" : "http";

                            string targetURIString = protocol + "://" + server + "/cfr/system/ping.aspx";
                            HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(targetURIString);
                            request.Method = "GET";
                            // Connects by address but sends the incoming host name as the Host
                            // header, so the request reaches the site bound to that name.
                            request.Host = HttpContext.Current.Request.Url.Host;
                            // GetResponse throws WebException for error status codes; the catch
                            // below logs it and ignores it before the last attempt.
                            HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                            if (response != null)
                            {
                                response.Close(); //Just close response. This is to start the main IIS process
                            }
                        }
                        catch (WebException webEx)
                        {
                            //Log exception and hope pipe channel have been created
                            Logger.LogToAPILogFile("Encountered a HTTP error while requesting the ping page, however channel could still be created.");
                            Logger.LogToAPILogFile(webEx.ToString(), false, 1);

                            // On the last attempt this bare throw rethrows the ping failure, not
                            // the original endpoint exception.
                            if (i >= MAX_ATTEMPT)
                            {
                                throw;
                            }
                        }
                        catch (Exception e)
                        {
                            //Log exception and hope pipe channel have been created
                            Logger.LogToAPILogFile("Encountered a error while requesting the ping page, however channel could still be created.");
                            Logger.LogToAPILogFile(e.ToString(), false, 1);

                            if (i >= MAX_ATTEMPT)
                            {
                                throw;
                            }
                        }

                        // Reached when the ping succeeded, or when it failed before the last
                        // attempt; on the third attempt the original EndpointNotFoundException
                        // goes to the caller.
                        if (i >= MAX_ATTEMPT)
                        {
                            throw;
                        }

                        // No pause follows the first failure, only the second, so a freshly woken
                        // application gets one immediate retry and then one delayed retry.
                        if (i > 1)
                        {
                            //Wait at least 1 second before attempting to re-try connection
                            System.Threading.Thread.Sleep(1000);
                        }
                    }
                    else if (i >= MAX_ATTEMPT)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Adapts void calls to the object-returning overload by returning null, so they share the
        /// same retry path.
        /// </summary>
        private void ExecuteMethod(Action method)
        {
            ExecuteMethod(() => { method.Invoke(); return null; });
        }

		/// <summary>
		/// Each forwarding method captures its arguments in a lambda, so every retry resends the
		/// same values through whatever channel Channel returns at that moment; the object result
		/// is then cast back to the contract's return type.
		/// </summary>
		public IntranetProxy GetIntranetProxy(string appPath, string baseDirectory)
		{
            return (IntranetProxy)ExecuteMethod(() => { return Channel.GetIntranetProxy(appPath, baseDirectory); });
		}

		public bool EmptyIntranetProxy()
		{
            return (bool)ExecuteMethod(() => { return Channel.EmptyIntranetProxy		(			); } );
		}

		public string TestStillAlive(string arg)
		{
            return (string)ExecuteMethod(() => { return Channel.TestStillAlive(arg); } );
		}

		public iDCMSData GetCmsData(Guid key, Guid identifier)
		{
            return (iDCMSData)ExecuteMethod(() => { return Channel.GetCmsData(key, identifier); } );
		}

		/// <summary>
		/// SetCmsData is one-way in the contract, so a retry covers only failures to send; nothing
		/// from the service's own processing comes back here.
		/// </summary>
		public void SetCmsData(Guid key, iDCMSData value, Guid identifier)
		{
            ExecuteMethod(() => { Channel.SetCmsData(key, value, identifier); } );
		}

		public SystemPageReference LoadSystemPages(Guid identifier)
		{
            return (SystemPageReference)ExecuteMethod(() => { return Channel.LoadSystemPages(identifier); } );
		}

		public IntranetEntity LoadSubsite(int subsiteEntityLocationId, IntranetUser user, Guid identifier, Guid intranetContextGuid)
		{
            return (IntranetEntity)ExecuteMethod(() => { return Channel.LoadSubsite(subsiteEntityLocationId, user, identifier, intranetContextGuid); } );
		}

		public IntranetEntity LoadSubsite(string url, IntranetUser user, Guid identifier, Guid intranetContextGuid)
		{
            return (IntranetEntity)ExecuteMethod(() => { return Channel.LoadSubsite(url, user, identifier, intranetContextGuid); } );
		}

		public IntranetEntity FindSubsite(string url, IntranetUser user, Guid identifier, Guid intranetContextGuid)
		{
            return (IntranetEntity)ExecuteMethod(() => { return Channel.FindSubsite(url, user, identifier, intranetContextGuid); } );
		}

		public IntranetUser LoadUser(int actorID, Guid identifier, Guid intranetContextGuid)
		{
            return (IntranetUser)ExecuteMethod(() => { return Channel.LoadUser(actorID, identifier, intranetContextGuid); } );
		}

		/// <summary>
		/// A lambda cannot capture a ref parameter, so the context travels through a local and the
		/// one the service sends back, with its cookies and redirect, is handed to the caller.
		/// </summary>
		public IntranetUser LoadUser(ref ProxiedContext context, Guid identifier, Guid intranetContextGuid)
		{
            ProxiedContext proxied = context;
            var retVal = (IntranetUser)ExecuteMethod(() => { return Channel.LoadUser(ref proxied, identifier, intranetContextGuid); } );
            context = proxied;
            return retVal;
		}

		public IntranetUser LoadUser(string username, string passwordHash, Guid identifier, Guid intranetContextGuid)
		{
            return (IntranetUser)ExecuteMethod(() => { return Channel.LoadUser(username, passwordHash, identifier, intranetContextGuid); } );
		}

		public List<IntranetUser> UserSearch(string searchString, IntranetUserSearchOptions searchOptions, Guid identifier, Guid intranetContextGuid)
		{
            return (List<IntranetUser> )ExecuteMethod(() => { return Channel.UserSearch(searchString, searchOptions, identifier, intranetContextGuid); } );
		}

		public List<IntranetUserGroup> ListUserGroups(Guid identifier, Guid intranetContextGuid)
		{
            return (List<IntranetUserGroup> )ExecuteMethod(() => { return Channel.ListUserGroups(identifier, intranetContextGuid); } );
		}

        public string GetThemePath(int subsiteEntityLocationId, IntranetUser user, Guid identifier)
        {
            return (string)ExecuteMethod(() => { return Channel.GetThemePath(subsiteEntityLocationId, user, identifier); });
        }

        /// <summary>
        /// Changing this affects only channels built afterwards; an existing channel keeps its old
        /// address until it is reset.
        /// </summary>
        public static string APIInternalHostName
        {
            get
            {
                return WCFClient.Host;
            }
            set
            {
                WCFClient.Host = value;
            }
        }

        public IntranetEntity LoadEntity(int id, IntranetUser user, Guid identifier, Guid intranetContextGuid)
        {
            return (IntranetEntity)ExecuteMethod(() => { return Channel.LoadEntity(id, user, identifier, intranetContextGuid); });
        }

        public IntranetEntity LoadEntity(string url, IntranetUser user, Guid identifier, Guid intranetContextGuid)
        {
            return (IntranetEntity)ExecuteMethod(() => { return Channel.LoadEntity(url, user, identifier, intranetContextGuid); });
        }

        public bool SendEmail(IntranetUser from, string subject, string body, IntranetUser to, Guid identifier)
        {
            return (bool)ExecuteMethod(() => { return Channel.SendEmail(from, subject, body, to, identifier); });
        }

        public List<IntranetSecurityLevel> ListSecurityLevels(Guid identifier)
        {
            return (List<IntranetSecurityLevel>)ExecuteMethod(() => { return Channel.ListSecurityLevels(identifier); });
        }

        public List<IntranetEntity> ListSubsites(IntranetUser user, Guid identifier, Guid intranetContextGuid)
        {
            return (List<IntranetEntity>)ExecuteMethod(() => { return Channel.ListSubsites(user, identifier, intranetContextGuid); });
        }

        public bool ContainsKey(string key, Guid identifier)
        {
            return (bool)ExecuteMethod(() => { return Channel.ContainsKey(key, identifier); });
        }

        public void Delete(string key, Guid identifier)
        {
            ExecuteMethod(() => { Channel.Delete(key, identifier); });
        }

        /// <summary>
        /// A lambda cannot capture an out parameter, so the call fills a local inside the lambda
        /// and returns it, and the value is assigned once ExecuteMethod returns.
        /// </summary>
        public void Retrieve(string key, out byte[] value, Guid identifier)
        {
            value = (byte[])ExecuteMethod(() => { byte[] result; Channel.Retrieve(key, out result, identifier); return result; });
        }

        public void Retrieve(string key, out string value, Guid identifier)
        {
            value = (string)ExecuteMethod(() => { string result; Channel.Retrieve(key, out result, identifier); return result; });
        }

        public void Store(string key, byte[] value, Guid identifier)
        {
            ExecuteMethod(() => { Channel.Store(key, value, identifier); });
        }

        public List<string> KeyCollection(Guid identifier)
        {
            return (List<string>)ExecuteMethod(() => { return Channel.KeyCollection(identifier); });
        }

        public IntranetEntity GetParent(Guid identifier, Guid intranetContextGuid)
        {
            return (IntranetEntity)ExecuteMethod(() => { return Channel.GetParent(identifier, intranetContextGuid); });
        }

        public List<IntranetEntity> GetChildren(List<EntityTypes> entityTypes, Guid identifier, Guid intranetContextGuid)
        {
            return (List<IntranetEntity>)ExecuteMethod(() => { return Channel.GetChildren(entityTypes, identifier, intranetContextGuid); });
        }

        public MemoryStream GetIdFiles(Guid identifier, Guid intranetContextGuid)
        {
            return (MemoryStream)ExecuteMethod(() => { return Channel.GetIdFiles(identifier, intranetContextGuid); });
        }

        public Dictionary<string, IntranetFile> GetFiles(Guid identifier, Guid IntranetContextGuid)
        {
            return (Dictionary<string, IntranetFile>)ExecuteMethod(() => { return Channel.GetFiles(identifier, IntranetContextGuid); });
        }

        public bool IsAllowed(IntranetSecurityLevel.IntranetPermission permission, Guid identifier, Guid IntranetContextGuid)
        {
            return (bool)ExecuteMethod(() => { return Channel.IsAllowed(permission, identifier, IntranetContextGuid); });
        }

        public List<IntranetUserGroup> ListGroups(Guid identifier, Guid intranetContextGuid)
        {
            return (List<IntranetUserGroup>)ExecuteMethod(() => { return Channel.ListGroups(identifier, intranetContextGuid); });
        }

        public List<IntranetUser> ListMembers(Guid identifier, Guid intranetContextGuid)
        {
            return (List<IntranetUser>)ExecuteMethod(() => { return Channel.ListMembers(identifier, intranetContextGuid); });
        }

        /// <summary>
        /// BeginRequest and EndRequest are one-way and complete once the message is sent, while
        /// BeginRequestAndGetThemePath waits for its reply.
        /// </summary>
        public void BeginRequest(Guid intranetContextGuid)
        {
            ExecuteMethod(() => { Channel.BeginRequest(intranetContextGuid); });
        }

        public void EndRequest(Guid intranetContextGuid)
        {
            ExecuteMethod(() => { Channel.EndRequest(intranetContextGuid); });
        }

        public string BeginRequestAndGetThemePath(Guid intranetContextGuid, ProxiedContext context)
        {
            return (string)ExecuteMethod(() => { return Channel.BeginRequestAndGetThemePath(intranetContextGuid, context); });
        }
    }
}
