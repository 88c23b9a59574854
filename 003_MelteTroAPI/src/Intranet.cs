/*
 * Keeps one Intranet object per web request, keyed by the Guid that IntranetModule stores in
 * HttpContext.Items, and sends every lookup of users, subsites, entities, system pages, CMS data
 * and e-mail through ExecuteMethod and Proxy on the base class. BeginRequest builds the object,
 * registers it in a static dictionary and asks the local service for the theme path. Get finds
 * that object again later in the same request and creates it if it is missing. EndRequest drops it
 * and tells the service the request is over. The current user, subsite and theme are loaded lazily
 * and cached on the instance, while system pages and the duplex callback channel are static and
 * shared across requests. MyCallback receives workflow callbacks from the service and runs the
 * named action class by reflection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.ServiceModel;
using System.ComponentModel;
using MelteTro.API;
using System.IO;
using System.Reflection;
using System.Threading;
using MelteTro.API.Exceptions;


namespace MelteTro.API
{
    /// <summary>
    /// Dordero Intranet API
    /// </summary>
    public class Intranet : IntranetBase
    {

        /// <summary>
        /// Entries are added or replaced in BeginRequest and removed in EndRequest under
        /// _intranetLock, so an entry normally lives only for the span of one request.
        /// </summary>
        private static Dictionary<Guid, Intranet> _Intranets = new Dictionary<Guid, Intranet>();

        /// <summary>
        /// Shared duplex channel to the local callback service. It is null until first use and is
        /// reset to null after a failed Connect or Disconnect, so the next read builds a new one.
        /// </summary>
        private static IApiDuplexContract _Callback;
        /// <summary>
        /// Creates the channel through SetCallback the first time it is read, and again after it
        /// has been reset to null.
        /// </summary>
        private static IApiDuplexContract Callback
        {
            get
            {
                if (_Callback == null)
                {
                    SetCallback();
                }
                return _Callback;
            }
        }


        /// <summary>
        /// Walks up from the app domain base directory to the nearest folder named api, ignoring
        /// case, and returns the name of that folder's parent. For example, a base of
        /// C:\sites\Portal\API\Apps\Blog stops at API and gives Portal. If no ancestor is named
        /// api, it returns an empty string.
        /// </summary>
        private static string GetAPIfolderName()
        {
            DirectoryInfo d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (d != null && !d.Name.ToLower().Equals("api"))
            {
                d = d.Parent;
            }

            if (d != null)
                return d.Parent.Name;

            return string.Empty;
        }

        /// <summary>
        /// Builds a duplex channel, on the named pipe or on the transport APITransport is set to,
        /// whose incoming calls are served by a new MyCallback.
        /// The endpoint address includes the name from GetAPIfolderName, so each install uses its
        /// own callback service path.
        /// </summary>
        private static void SetCallback()
        {
            Logger.LogToAPILogFile("Started API WCFClient ActivateProxy");
            InstanceContext instanceContext = new InstanceContext(new MyCallback());

            var factory = new DuplexChannelFactory<IApiDuplexContract>(instanceContext,
                APITransport.Binding(new NetNamedPipeBinding()),
                new EndpointAddress(APITransport.BaseAddress(APITransport.Callback) + "/API/Callback/" + GetAPIfolderName() + "/CallbackService"));
            _Callback = factory.CreateChannel();
        }
        /// <summary>
        /// Guards _Intranets. BeginRequest and EndRequest enter it with a ten-second timeout,
        /// GetIntranet's reads without one.
        /// </summary>
        private static object _intranetLock = new object();

        /// <summary>
        /// Runs once per app domain, on first use of the class, and needs HttpContext.Current. It
        /// takes the name of the folder four levels above the application's physical path and hands
        /// it to APIInternalService as the host name.
        /// </summary>
        static Intranet()
        {
            var apiHostName = new DirectoryInfo(HttpContext.Current.Request.PhysicalApplicationPath).Parent.Parent.Parent.Parent.Name;
            Logger.LogToAPILogFile("Intranet class Static Constructor Called HostName= " + (apiHostName ?? "Null"));
            APIInternalService.APIInternalHostName = apiHostName;
        }

        /// <summary>
        /// Each lock guards one lazily filled field below with a double-checked load.
        /// </summary>
        private object _subsiteLock = new object();
        private object _userLock = new object();
        private object _themeLock = new object();

        /// <summary>
        /// _subsite is filled by the private LoadSubsite(IntranetUser) and _currentUser by
        /// CurrentIntranetUser. Once set, both stay set for the life of the instance, which is one
        /// request.
        /// </summary>
        private IntranetEntity _subsite;
        private IntranetUser _currentUser;

        /// <summary>
        /// BeginRequest normally sets this from the service's answer. Otherwise
        /// CurrentSubsiteThemePath fetches it on first read.
        /// </summary>
        private string _currentTheme;


        /// <summary>
        /// Private, so instances come only from BeginRequest. The first instance in the app domain
        /// also loads the shared system pages, with a double-checked lock so that concurrent first
        /// requests make a single service call.
        /// </summary>
        private Intranet(HttpContext context)
        {
            Logger.LogToAPILogFile("Intranet class constructor started= " + (HttpContext.Current.Request.RawUrl ?? "Null"));
            this._Context = context;
            if (_Context == null)
            {
                throw new InvalidOperationException("Unable to load HttpContext, check that a valid HttpContext was passed into the constructor.");
            }

            if (_systemPages == null)
            {
                lock (_systemPagesLock)
                {
                    if (_systemPages == null)
                    {
                        _systemPages = (SystemPageReference)this.ExecuteMethod(() => Proxy.LoadSystemPages());
                    }
                }
            }
        }

        /// <summary>
        /// Creates the instance, stores it under the Guid the module placed in context.Items, then
        /// passes the request to the service and keeps the theme path it returns.
        /// </summary>
        internal static void BeginRequest(HttpContext context)
        {
            if (context == null)
            {
                throw new APIArgumentNullException("context");
            }

            Logger.LogToAPILogFile("Intranet class BeginRequest started= " + (HttpContext.Current.Request.RawUrl ?? "Null"));
            Logger.LogToAPILogFile("Intranet class BeginRequest started IntranedContextGuid= " + (context.Items["IntranedContextGuid"] ?? "Null"));


            var intranet = new Intranet(context);

            if (context.Items["IntranedContextGuid"] == null)
            {
                throw new Exception("Unable to process request, Please check that the \"MelteTro.API.IntranetModule\" is referenced in the Web.Config for this application");
            }

            // If the lock is not gained within ten seconds, the instance is not registered, but
            // the theme call below still runs. A later Get in the same request then finds no entry
            // and runs BeginRequest again.
            if (System.Threading.Monitor.TryEnter(_intranetLock, 10000))
            {
                try
                {
                    // A repeated BeginRequest for the same Guid, as GetIntranet can cause,
                    // replaces the earlier instance instead of throwing on a duplicate key.
                    if (_Intranets.ContainsKey((Guid)context.Items["IntranedContextGuid"]))
                    {
                        _Intranets[(Guid)context.Items["IntranedContextGuid"]] = intranet;
                    }
                    else
                    {
                        _Intranets.Add((Guid)context.Items["IntranedContextGuid"], intranet);
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogToAPILogFile("Intranet class BeginRequest exception= " + ex.ToString());
                }
                finally
                {
                    System.Threading.Monitor.Exit(_intranetLock);
                }
            }

            // The service receives a ProxiedContext built from the request rather than the
            // HttpContext itself. It answers with the theme path for this request's Guid.
            var proxiedContext = new ProxiedContext(context);
            intranet._currentTheme = APIInternalService.WCFClient.Proxy.BeginRequestAndGetThemePath((Guid)context.Items["IntranedContextGuid"], proxiedContext);
            
        }

        /// <summary>
        /// Called from IntranetModule.Dispose. It asks the callback service to disconnect this
        /// application's folder name, the parent of its base directory, which is the name the
        /// service gave the proxy and Connect sends. On failure it logs the error and resets the
        /// channel, so the next read of Callback builds a fresh one.
        /// </summary>
        internal static void RemoveCallbackInstance()
        {
            try
            {
                var folderName = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory).Parent.Name;
                Callback.Disconnect(folderName);
            }
            catch (Exception ex)
            {
                Logger.LogToAPILogFile("Intranet class RemoveCallbackInstance exception= " + ex.ToString());
                _Callback = null;
            }


            
        }

        /// <summary>
        /// Connects under the application folder name. On any failure, the channel is discarded and
        /// Connect is tried once more on a new channel; an error on that second try reaches the
        /// caller. Reading Get needs HttpContext.Current, so this works only inside a request.
        /// </summary>
        internal static void AddCallbackInstance()
        {
            try
            {
                Callback.Connect(Get.ApplicationFolderName);
            }
            catch (Exception)
            {
                _Callback = null;
                Callback.Connect(Get.ApplicationFolderName);
            }
        }

        /// <summary>
        /// Removes the request's instance and then tells the service that the request ended. The
        /// service call runs whether or not the lock was gained within ten seconds. If the Guid
        /// item is missing, the cast to Guid throws before anything is removed.
        /// </summary>
        internal static void EndRequest(HttpContext context)
        {
            if (context == null)
            {
                throw new APIArgumentNullException("context");
            }
            Logger.LogToAPILogFile("Intranet class EndRequest started= " + (context.Items["IntranedContextGuid"] ?? "Null"));

            Guid _key = (Guid)context.Items["IntranedContextGuid"];
            if (System.Threading.Monitor.TryEnter(_intranetLock, 10000))
            {
                try
                {
                    if (_Intranets.ContainsKey((Guid)context.Items["IntranedContextGuid"]))
                        _Intranets.Remove((Guid)context.Items["IntranedContextGuid"]);
                }
                catch (Exception)
                {
                    
                }
                finally
                {
                    System.Threading.Monitor.Exit(_intranetLock);
                }
            }
            APIInternalService.WCFClient.Proxy.EndRequest(_key);
        }

        /// <summary>
        /// Sends the value to the service under key through ExecuteMethod.
        /// </summary>
        internal void SetCMSData(Guid key, iDCMSData value)
        {
            Logger.LogToAPILogFile("Intranet class SetCMSData started= " + key.ToString() ?? "Null");

            ExecuteMethod(() => { Proxy.SetCmsData(key, value); });
        }

        private static object _systemPagesLock = new object();

        /// <summary>
        /// Shared by every instance in the app domain; this class loads it once and never refreshes
        /// it.
        /// </summary>
        private static SystemPageReference _systemPages;
        /// <summary>
        /// System Pages
        /// </summary>
        public SystemPageReference SystemPages
        {
            // Normally the constructor has already filled it. This fallback is not locked.
            get
            {
                if (_systemPages == null)
                {
                    _systemPages = (SystemPageReference)this.ExecuteMethod(() => Proxy.LoadSystemPages());
                }
                return _systemPages;
            }
        }
        
        /// <summary>
        /// Get the current Intranet API instance
        /// </summary>
        public static Intranet Get
        {
            // Resolves the instance for the current request through GetIntranet. It throws outside
            // a request because it depends on HttpContext.Current.
            get
            {
                if (HttpContext.Current == null)
                {
                    throw new InvalidOperationException("Unable to load Intranet.Current without HttpContext.Current");
                }

                Logger.LogToAPILogFile("Intranet class Get started");
                return GetIntranet(HttpContext.Current);
                
            }
        }

        /// <summary>
        /// Returns the registered instance when the request's Guid is present and known; otherwise
        /// it runs BeginRequest and returns what that call registered. If the module never put a
        /// Guid into Items, BeginRequest throws, so Get works only where the module is configured.
        /// </summary>
        private static Intranet GetIntranet(HttpContext context)
        {
            if (context == null)
            {
                throw new APIArgumentNullException("context");
            }
            Logger.LogToAPILogFile("Intranet class GetIntranet started context= " + context.Request.RawUrl ?? "Null");

            Guid _id;

            if (context.Items.Contains("IntranedContextGuid"))
            {
                Logger.LogToAPILogFile("Intranet class GetIntranet already exists in _Intranets list = " + context.Request.RawUrl ?? "Null");
                _id = (Guid)context.Items["IntranedContextGuid"];
                lock (_intranetLock)
                {
                    if (_Intranets.ContainsKey(_id))
                        return _Intranets[_id];
                }
            }

            Logger.LogToAPILogFile("Intranet class GetIntranet does not exists in _Intranets list, IntranedContextGuid which failed= " + context.Items["IntranedContextGuid"] ?? "Null");
            BeginRequest(context);
            _id = (Guid)context.Items["IntranedContextGuid"];
            // Throws KeyNotFoundException when BeginRequest could not take the lock and so did not
            // register the instance.
            lock (_intranetLock)
            {
                return _Intranets[_id];
            }


            
        }

        /// <summary>
        /// Gets a CMS data item
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public iDCMSData GetiDCMSData(Guid key)
        {
            Logger.LogToAPILogFile("Intranet class GetiDCMSData key = " + key.ToString() ?? "Null");
            return (iDCMSData)this.ExecuteMethod(() => Proxy.GetCmsData(key));
        }

        /// <summary>
        /// Loads an Intranet subsite with a given ID for the specified user
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="user"></param>
        /// <returns></returns>

        public IntranetEntity LoadSubsite(int ID, IntranetUser user)
        {
            if (user == null)
            {
                throw new IntranetUserRequiredException();
            }

            Logger.LogToAPILogFile("Intranet class LoadSubsite ID = " + (ID.ToString() ?? "Null") + "user = " + (user.GivenName ?? "Null"));
            return (IntranetEntity)this.ExecuteMethod(() => Proxy.LoadSubsite(ID, user));
        }

        /// <summary>
        /// Loads an Intranet subsite with a given URL for the Current User
        /// </summary>
        /// <param name="URL"></param>
        /// <returns></returns>
        public IntranetEntity LoadSubsite(string URL)
        {
            if (URL == null)
            {
                throw new APIArgumentNullException("URL");
            }

            Logger.LogToAPILogFile("Intranet class LoadSubsite URL = " + URL.ToString() ?? "Null" );
            return LoadSubsite(URL, CurrentIntranetUser);

        }
        /// <summary>
        /// Loads an Intranet subsite with a given URL for the specified user
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public IntranetEntity LoadSubsite(string URL, IntranetUser user)
        {
            if (user == null)
            {
                throw new IntranetUserRequiredException();
            }
            if (URL == null)
            {
                throw new APIArgumentNullException("URL");
            }

            Logger.LogToAPILogFile("Intranet class LoadSubsite URL = " + (URL.ToString() ?? "Null") + " user=" + user.GivenName ?? "Null");
            return (IntranetEntity)this.ExecuteMethod(() => Proxy.LoadSubsite(URL, user));

        }

        /// <summary>
        /// Loads an IntranetUser for the given intranetActorID
        /// </summary>
        /// <returns></returns>
        public IntranetUser LoadUser(int intranetActorID)
        {
            Logger.LogToAPILogFile("Intranet class LoadUser intranetActorID = " + intranetActorID.ToString() ?? "Null" );
            return (IntranetUser)this.ExecuteMethod(() => Proxy.LoadUser(intranetActorID));
        }

        /// <summary>
        /// The service sees the request only through a ProxiedContext. Apply is given the real
        /// response after the service call returns, so it runs only when that call succeeded.
        /// </summary>
        internal IntranetUser LoadUser(HttpContext context)
        {
            if (context == null)
            {
                throw new APIArgumentNullException("context");
            }

            Logger.LogToAPILogFile("Intranet class LoadUser context = " + (context.Request.RawUrl ?? "Null"));
            var proxiedContext = new ProxiedContext(context);

            var retVal = (IntranetUser)this.ExecuteMethod(() => Proxy.LoadUser(ref proxiedContext));
            proxiedContext.Response.Apply(context.Response);
            return retVal;
        }
        /// <summary>
        /// Load's an IntranetUser based on username and passwordHash
        /// </summary>
        /// <param name="username"></param>
        /// <param name="passwordHash"></param>
        /// <returns></returns>
        public IntranetUser LoadUser(string username, string passwordHash)
        {
            if (username == null)
            {
                throw new APIArgumentNullException("username");
            }
            if (passwordHash == null)
            {
                throw new APIArgumentNullException("passwordHash");
            }
            Logger.LogToAPILogFile("Intranet class LoadUser username = " + username ?? "Null");
            return (IntranetUser)this.ExecuteMethod(() => Proxy.LoadUser(username, passwordHash));
        }

        /// <summary>
        /// application data store.
        /// </summary>
        public PersistentData ApplicationDataStore
        {
            get
            {
                Logger.LogToAPILogFile("Intranet class ApplicationDataStore");
                return Proxy.DataStore;
            }
        }

        /// <summary>
        /// Loads an Enitity for a givenID
        /// </summary>
        /// <param name="ID"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public IntranetEntity LoadEntity(int ID, IntranetUser user)
        {
            if (user == null)
            {
                throw new IntranetUserRequiredException();
            }

            Logger.LogToAPILogFile("Intranet class LoadEntity ID" + ID.ToString() ?? "Null" + "user" + user.GivenName);
            return (IntranetEntity)this.ExecuteMethod(() => Proxy.LoadEntity(ID, user));

        }

        /// <summary>
        /// Loads an Enitity for a givenURL
        /// </summary>
        /// <param name="URL"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        public IntranetEntity LoadEntity(string URL, IntranetUser user)
        {
            if (URL == null)
            {
                throw new APIArgumentNullException("URL");
            }
            if (user == null)
            {
                throw new IntranetUserRequiredException();
            }

            Logger.LogToAPILogFile("Intranet class LoadEntity URL" + URL.ToString() ?? "Null" + "user" + user.GivenName);
            return (IntranetEntity)this.ExecuteMethod(() => Proxy.LoadEntity(URL, user));
        }


        /// <summary>
        /// Sends an email to the IntranetUser
        /// </summary>
        /// <param name="from"></param>
        /// <param name="subject"></param>
        /// <param name="body"></param>
        /// <param name="To"></param>
        /// <returns></returns>
        public bool SendEmail(IntranetUser from, string subject, string body, IntranetUser To)
        {
            Logger.LogToAPILogFile("Intranet class SendEmail from" + from.GivenName.ToString() ?? "Null" + "to" + To.GivenName + " subject=" + subject.ToString());
            return (bool)this.ExecuteMethod(() => Proxy.SendEmail(from, subject, body, To));
        }

        /// <summary>
        /// Lists all IntranetUserGroups available
        /// </summary>
        /// <returns></returns>
        public List<IntranetUserGroup> ListUserGroups()
        {
            Logger.LogToAPILogFile("Intranet class ListUserGroups");
            return (List<IntranetUserGroup>)this.ExecuteMethod(() => Proxy.ListUserGroups());
        }

        /// <summary>
        /// Search and list available Users on the system based on a search string
        /// </summary>
        /// <param name="searchString"></param>
        /// <param name="searchOptions"></param>
        /// <returns></returns>
        public List<IntranetUser> SearchUsers(string searchString, IntranetUserSearchOptions searchOptions)
        {
            Logger.LogToAPILogFile("Intranet class SearchUsers searchString=" + searchString);
            return (List<IntranetUser>)this.ExecuteMethod(() => Proxy.UserSearch(searchString, searchOptions));
        }

        /// <summary>
        /// Current Executing API ApplicationFolder's license key
        /// </summary>
        public ApplicationLicense CurrentAPIApplicationLicense
        {
            get
            {
                Logger.LogToAPILogFile("Intranet class CurrentAPIApplicationLicense");
                return Proxy.License;
            }
        }

        /// <summary>
        /// SQLDatabaseConnectionString
        /// </summary>
        public string SQLDatabaseConnectionString
        {
            get
            {
                Logger.LogToAPILogFile("Intranet class SQLDatabaseConnectionString");
                return Proxy.SqlDatabaseConnectionString;
            }
        }

        /// <summary>
        /// ApplicationFolderName
        /// </summary>
        public string ApplicationFolderName
        {
            get
            {
                Logger.LogToAPILogFile("Intranet class ApplicationFolderName");
                return Proxy.ApplicationFolderName;
            }
        }

        /// <summary>
        /// Get the Folder Path for the Subsite Theme being used.
        /// </summary>
        public string CurrentSubsiteThemePath
        {
            get
            {
                if (_currentTheme != null)
                {
                    return _currentTheme;
                }

                lock (_themeLock)
                {
                    if (_currentTheme == null)
                    {
                        _currentTheme = (string)this.ExecuteMethod(() => Proxy.GetThemePath(CurrentIntranetSubsite.ID, CurrentIntranetUser));
                    }
                    Logger.LogToAPILogFile("Intranet class CurrentSubsiteThemePath");
                    return _currentTheme;
                }
            }
        }

        /// <summary>
        /// Current IntranetUser for the application
        /// </summary>
        public IntranetUser CurrentIntranetUser
        {
            get
            {
                if (_currentUser != null)
                {
                    return _currentUser;
                }

                lock (_userLock)
                {
                    if (_currentUser == null)
                    {
                        _currentUser = LoadUserWithLoginRedirect();
                    }
                    Logger.LogToAPILogFile("Intranet class CurrentIntranetUser");
                    return _currentUser;
                }
            }
        }

        /// <summary>
        /// Cache for CurrentIntranetSubsite, filled from the private LoadSubsite. That method also
        /// caches in _subsite, so both fields hold the same object.
        /// </summary>
        private IntranetEntity _CurrentSubsite;
        /// <summary>
        /// CurrentIntranetSubsite
        /// </summary>
        public IntranetEntity CurrentIntranetSubsite
        {
            // Not locked here; the locking happens inside LoadSubsite(IntranetUser).
            get
            {
                if (_CurrentSubsite == null)
                {
                    _CurrentSubsite = LoadSubsite(CurrentIntranetUser);
                }
                Logger.LogToAPILogFile("Intranet class CurrentIntranetSubsite");
                return _CurrentSubsite;
            }
        }

        /// <summary>
        /// On any exception, the messages and stack traces of the whole InnerException chain go to
        /// the log, the visitor gets a plain message and the response is ended. In ASP.NET, ending the
        /// response aborts the thread, so the lines after the catch do not run in that case.
        /// </summary>
        private IntranetUser LoadUserWithLoginRedirect()
        {
            if (_Context == null)
            {
                throw new InvalidOperationException("Unable to load HttpContext, check that a valid HttpContext was passed into the constructor.");
            }
            Logger.LogToAPILogFile("Intranet class LoadUserWithLoginRedirect started");
            var response = _Context.Response;
            IntranetUser user = null;
            try
            {
                user = LoadUser(_Context);
            }
            catch (Exception ex)
            {
                response.Write("Unable to find the active user for this request, an Exception ocurred.</br>");
                while (ex != null)
                {
                    // The messages and stack traces of the whole chain go to the log, not to the visitor.
                    Logger.LogToAPILogFile("Intranet class LoadUserWithLoginRedirect exception= " + ex.Message + "\r\n" + ex.StackTrace);
                    ex = ex.InnerException;
                }
                _Context.Response.End();
            }

            ProxiedContext proxyContext = new ProxiedContext(_Context);
            proxyContext.Response.Apply(response);
            Logger.LogToAPILogFile("Intranet class LoadUserWithLoginRedirect Finished user" + user.GivenName);
            return user;
        }

        /// <summary>
        /// Finds the subsite from the raw request URL for this user and caches it for the rest of
        /// the request with a double-checked lock. A null result writes a message and ends the
        /// response.
        /// </summary>
        private IntranetEntity LoadSubsite(IntranetUser user)
        {
            if (_subsite != null)
            {
                return _subsite;
            }

            lock (_subsiteLock)
            {
                if (_subsite != null)
                {
                    return _subsite;
                }

                // The user check runs only when no subsite is cached yet.
                if (user == null)
                {
                    throw new IntranetUserRequiredException();
                }
                if (_Context == null)
                {
                    throw new InvalidOperationException("Unable to load HttpContext, check that a valid HttpContext was passed into the constructor.");
                }

                Logger.LogToAPILogFile("Intranet class LoadSubsite started user" + user.GivenName);
 
                _subsite = (IntranetEntity)this.ExecuteMethod(() => Proxy.FindSubsite(_Context.Request.RawUrl, user));
                
                if (_subsite == null)
                {
                    _Context.Response.Write("Unable to Load the Subsite for this request.</br>");
                    _Context.Response.End();
                }
                return _subsite;
            }
        }

        /// <summary>
        /// Get the Browser passed in URL
        /// </summary>
        public string BrowserURL
        {
            get
            {
                if (_Context == null)
                {
                    throw new InvalidOperationException("Unable to load HttpContext.");
                }
                if (_Context.Items["BrowserUrl"] != null)
                {
                    return _Context.Items["BrowserUrl"] as string;
                }
                return _Context.Request.RawUrl;
            }
        }

        /// <summary>
        /// Current Browser URL folder
        /// </summary>
        public string BrowserURLFolder
        {
            get
            {
                string url = BrowserURL;

                return url.Substring(0, url.LastIndexOf('/') + 1);
            }
        }

        /// <summary>
        /// Get the Install Folder of the calling application, if the appplication is in the root of the Virtual Folder "" will be return.
        /// </summary>
        public string InstallFolder
        {
            get
            {
                if (_Context == null)
                {
                    throw new InvalidOperationException("Unable to load HttpContext, check that a valid HttpContext was passed into the constructor.");
                }
                return _Context.Request.ApplicationPath.Substring(_Context.Request.ApplicationPath.LastIndexOf("/") + 1);
            }
        }

        /// <summary>
        /// Get the Virtual path for the Subsite the calling application is running on.
        /// </summary>
        public string IntranetVirtualBasePath
        {
            get
            {

                if (CurrentIntranetSubsite == null)
                {
                    throw new InvalidOperationException("Unable to load the IntranetVirtualBasePath, as _CurrentIntranetSubsite is null");
                }
                string _url = CurrentIntranetSubsite.URL.Replace(".", "/");
                return _url + InstallFolder;
            }
        }

        /// <summary>
        /// iDVersionNumber, the iD version number.
        /// </summary>
        public string iDVersionNumber
        {
            get
            {
                return Proxy.iDVersionNumber;
            }
        }

        /// <summary>
        /// Lists all available Intranet subsites
        /// </summary>
        /// <param name="user"></param>
        /// <returns></returns>
        public List<IntranetEntity> ListSubsites(IntranetUser user)
        {
            Logger.LogToAPILogFile("Intranet class ListSubsites started user" + user.GivenName);
            return (List<IntranetEntity>)this.ExecuteMethod(() => Proxy.ListSubsites(user));
        }


    }
    /// <summary>
    /// Serves calls that arrive from the local service over the duplex channel built in
    /// SetCallback. It is hidden from editor IntelliSense.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    [CallbackBehavior(UseSynchronizationContext = false)]
    public class MyCallback : IApiCallbackContract
    {
        /// <summary>
        /// Loads the named assembly, using the same string as both its name and its code base, and
        /// runs className only when it is a class implementing an interface named like
        /// IWorkflowAction, ignoring case. Failures from Assembly.Load reach the caller. Failures
        /// from finding the method onward are logged and swallowed.
        /// </summary>
        public void FireWorkFlowAction(string className, string assemblyName, int intranetEntityID, int currentStateID, int intranetActorID, string workflowName, string stateName, int eventTypeID)
        {

            AssemblyName aName = new AssemblyName(assemblyName);
            aName.CodeBase = assemblyName;
            Assembly assembly = Assembly.Load(aName);
            if (assembly != null)
            {
                Type workFlowActionClass = assembly.GetType(className);
                if (workFlowActionClass != null
                    && workFlowActionClass.IsClass
                    && workFlowActionClass.GetInterface(typeof(IWorkflowAction).Name, true) != null)
                {
                    try
                    {
                        // If FireAction is overloaded, GetMethod throws AmbiguousMatchException,
                        // which the catch below logs.
                        MethodInfo methodInfo = workFlowActionClass.GetMethod("FireAction");
                        if (methodInfo != null
                            && methodInfo.IsPublic)
                        {
                            // Needs a public parameterless constructor; without one, the action is
                            // only logged as missing and not run.
                            ConstructorInfo constructorInfo = workFlowActionClass.GetConstructor(new Type[] { });
                            if (constructorInfo != null)
                            {

                                object newInstance = constructorInfo.Invoke(new object[] { });
                                // The arguments go in this fixed order: entity ID, state ID, actor
                                // ID, workflow name, state name and event type. A FireAction whose
                                // parameters do not match throws, and the catch logs the error.
                                methodInfo.Invoke(newInstance, new object[] { intranetEntityID, currentStateID, intranetActorID, workflowName, stateName, eventTypeID });
                            }
                            else
                            {
                                Logger.LogToAPILogFile("Constructor is missing: " + className + ", " + assemblyName);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.LogToAPILogFile("FireAction failed: " + className + ", " + assemblyName + " Error: " + ex.ToString(), true);
                    }

                }

            }
        }

        /// <summary>
        /// Only logs the folder name it is given.
        /// </summary>
        public void TestConnection(string folderName)
        {
            Logger.LogToAPILogFile("Application initialized: " + folderName);
        }
    }

}
