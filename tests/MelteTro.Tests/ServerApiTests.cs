/*
 * Runs the API services inside the test process and exercises them through several routes: the
 * internal client contract, duplex and admin channels over named pipes, and reflection into
 * private host state. ServerApiHost is the xUnit class fixture shared by every ServerApiTests
 * test. It writes an app with one RecordingAction workflow action, starts the services, and sets
 * the internal service's host name. It then takes the client proxy, and Dispose deletes the app's
 * database and folder. Each test instance asks for its own proxy and state guid in its constructor
 * and uses a fresh request guid. Asynchronous effects are awaited by polling with Until, and
 * logged effects by reading APILog.log from a recorded length.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using System.Web.Hosting;
using MelteTro.API;
using MelteTro.API.iDAPIInternal;
using MelteTro.Core;
using Xunit;

namespace MelteTro.Tests
{
    /// <summary>
    /// The main site's API services hosted in the test process by APIStart on the transport of
    /// app.config, an app laid out where the server looks for it, and 003's own client forwarder
    /// (APIInternalService). Needs the database side running.
    /// </summary>
    public class ServerApiHost : IDisposable
    {
        /// <summary>
        /// Folder names both the app, as passed to InternalApplication.Load and used as the key in
        /// AppSystem.Current.Applications, and its directory under the install path.
        /// </summary>
        public const string Folder = "ServerApiTestApp";
        public static readonly string Www = InternalApplication.PhysicalApiInstallPath.Replace('\\', '/') + "/" + Folder + "/www/";
        public readonly IAPIInternalContracts Client;

        public ServerApiHost()
        {
            // The app is written before APIStart.Start runs. Its single workflow action entry
            // names RecordingAction in this assembly, which the workflow test reads back with
            // Single().
            Api002Tests.WriteApp(Www, "<add Name=\"Record\" Description=\"\" ClassName=\"MelteTro.Tests.RecordingAction\" Assembly=\"MelteTro.Tests\" />");
            APIStart.Start();
            // The service type and its members are reached by name through reflection from the
            // assembly that holds IntranetProxy.
            Type service = typeof(MelteTro.API.IntranetProxy).Assembly.GetType("MelteTro.API.APIInternalService");
            // The static host name becomes the install path's grandparent directory name, e.g. "X"
            // for /srv/X/bin/api. The callback and admin tests build their endpoint addresses from
            // the same name.
            service.GetProperty("APIInternalHostName", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public)
                .SetValue(null, new DirectoryInfo(InternalApplication.PhysicalApiInstallPath).Parent.Parent.Name);
            // Client is the value of the static Proxy property of the nested non-public WCFClient
            // type, read after the host name has been set.
            Client = (IAPIInternalContracts)service.GetNestedType("WCFClient", BindingFlags.NonPublic).GetProperty("Proxy").GetValue(null);
        }

        public void Dispose()
        {
            // The app's database is removed before its files are deleted.
            InternalApplication.Load(Folder, false).DbDelete();
            Directory.Delete(Path.GetDirectoryName(Www.TrimEnd('/')), true);
        }

        /// <summary>
        /// The request snapshot that 003 sends, for a request of url signed in as actorId unless null.
        /// </summary>
        public static ProxiedContext Context(string url, int? actorId)
        {
            // GetUninitializedObject runs no constructor, so every member the server reads is set
            // by hand. Context("/sites/hr/page.aspx", 2) yields one user cookie with value "2",
            // that RawUrl, and PathAndQuery "/sites/hr/page.aspx?".
            var request = (ProxiedRequest)FormatterServices.GetUninitializedObject(typeof(ProxiedRequest));
            request.Cookies = new Dictionary<string, ProxiedCookie>();
            if (actorId != null)
            {
                // A null actorId leaves the cookie dictionary empty, which makes the request
                // anonymous.
                request.Cookies[FrontEndSecurity.FEUserCookieName] = new ProxiedCookie(new HttpCookie(FrontEndSecurity.FEUserCookieName, actorId.ToString()));
            }
            request.Query = new Dictionary<string, string>();
            request.Form = new Dictionary<string, string>();
            request.RawUrl = url;
            // The trailing "?" stands for an empty query; the redirect test overwrites
            // PathAndQuery with a real query.
            request.PathAndQuery = url + "?";
            var context = (ProxiedContext)FormatterServices.GetUninitializedObject(typeof(ProxiedContext));
            context.Request = request;
            // Only the response is built normally, giving the server an object on which to set
            // cookies and a redirect.
            context.Response = new ProxiedResponse();
            return context;
        }
    }

    /// <summary>
    /// Records its last call in the static Fired as comma-joined arguments, so (5, 1, 2, "Review",
    /// "Done", 3) gives "5,1,2,Review,Done,3". The field is static because the test never holds the
    /// instance that fires.
    /// </summary>
    public class RecordingAction : IWorkflowAction
    {
        public static string Fired;

        public void FireAction(int intranetEntityID, int currentStateID, int intranetActorID, string workflowName, string stateName, int eventTypeID)
        {
            Fired = intranetEntityID + "," + currentStateID + "," + intranetActorID + "," + workflowName + "," + stateName + "," + eventTypeID;
        }
    }

    public class ServerApiTests : IClassFixture<ServerApiHost>
    {
        private readonly IAPIInternalContracts _client;
        private readonly MelteTro.API.IntranetProxy _proxy;
        private readonly Guid _id;
        /// <summary>
        /// xUnit creates one instance per test, so each test gets its own request guid.
        /// </summary>
        private readonly Guid _request = Guid.NewGuid();

        public ServerApiTests(ServerApiHost host)
        {
            _client = host.Client;
            // The proxy is asked for with the app's virtual path and its www folder. Its state
            // guid, kept in _id, is passed with _request to most client calls.
            _proxy = _client.GetIntranetProxy("/apps/api/" + ServerApiHost.Folder, ServerApiHost.Www);
            _id = _proxy.Identifier.StateGuid;
        }

        /// <summary>
        /// Polls up to 50 times with 100 ms pauses, about 5 seconds. It then asserts one last
        /// check, so a timeout fails the test instead of passing.
        /// </summary>
        private static void Until(Func<bool> done)
        {
            for (int i = 0; i < 50 && !done(); i++) Thread.Sleep(100);
            Assert.True(done());
        }

        /// <summary>
        /// The service writes its log under .run/logs in the test's base directory.
        /// </summary>
        private static readonly string Log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".run", "logs", "APILog.log");

        /// <summary>
        /// The log from where it ended at logged, read sharing it with the service, which goes on writing.
        /// </summary>
        private static string LoggedSince(long logged)
        {
            // FileShare.ReadWrite lets the file open while the service still holds it for writing.
            // Seeking to logged skips every entry written before the test's action.
            using (var stream = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Seek(logged, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        [Fact]
        public void ProxyPagesAndThemeOpenARequestWhoseObjectsEndWithIt()
        {
            Assert.Equal(ServerApiHost.Folder, _proxy.ApplicationFolderName);
            Assert.Equal("5.0.0", _proxy.iDVersionNumber);
            Assert.Equal("Yup", _proxy.TestStillAlive("x"));
            Assert.Equal("/login.aspx", _proxy.LoadSystemPages().Login);

            // With actor 2 the hr page yields a theme path under /themes/hr/. With no user cookie
            // and a new guid the result is null.
            Assert.StartsWith("/themes/hr/", _client.BeginRequestAndGetThemePath(_request, ServerApiHost.Context("/sites/hr/page.aspx", 2)));
            Assert.Null(_client.BeginRequestAndGetThemePath(Guid.NewGuid(), ServerApiHost.Context("/sites/hr/page.aspx", null)));
            // The user loaded under _request carries that guid. Once EndRequest has taken effect,
            // ListGroups on it faults, which Until waits for.
            IntranetUser bob = _client.LoadUser(3, _id, _request);
            Assert.Equal(_request, bob.IntranetContextGuid);
            Assert.Equal(2, bob.ListGroups().Count);
            _client.EndRequest(_request);
            Until(() => { try { bob.ListGroups(); return false; } catch (FaultException) { return true; } });
        }

        [Fact]
        public void UserFromContextComesBackWithTheRefreshedCookieOrTheLoginRedirect()
        {
            ProxiedContext context = ServerApiHost.Context("/apps/api/x/page.aspx", 2);
            // Passing the context by ref lets the server write the refreshed user cookie back, and
            // its expiry must be more than 19 minutes ahead.
            Assert.Equal("alice", _client.LoadUser(ref context, _id, _request).Username);
            Assert.True(context.Response.Cookies[FrontEndSecurity.FEUserCookieName].Expires > DateTime.Now.AddMinutes(19));

            context = ServerApiHost.Context("/apps/api/x/page.aspx", null);
            context.Request.PathAndQuery = "/apps/api/x/page.aspx?a=1&b=2";
            // Without a cookie no user is returned. The redirect is read from the non-public
            // RedirectTo, and its ReturnURL keeps the whole path with its own query "a=1&b=2" once
            // the redirect's query string is decoded.
            Assert.Null(_client.LoadUser(ref context, _id, _request));
            string redirect = (string)typeof(ProxiedResponse).GetProperty("RedirectTo", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(context.Response);
            Assert.StartsWith("/login.aspx?", redirect);
            Assert.Equal("/apps/api/x/page.aspx?a=1&b=2", HttpUtility.ParseQueryString(redirect.Substring(redirect.IndexOf('?') + 1))["ReturnURL"]);
        }

        [Fact]
        public void UsersSearchGroupsAndMembers()
        {
            Assert.Equal("alice", _client.LoadUser(2, _id, _request).Username);
            // Users are found by id, or by name with the SHA1 hash of the password. The search
            // "b*" covers given names and surnames.
            Assert.Equal(3, _client.LoadUser("bob", Hashing.CalculateSHA1("bob-pass"), _id, _request).IntranetActorID);
            List<IntranetUser> found = _client.UserSearch("b*", IntranetUserSearchOptions.GivenName | IntranetUserSearchOptions.Surname, _id, _request);
            Assert.Contains(found, u => u.Username == "bob");
            // Single requires exactly one Managers group holding exactly one member.
            IntranetUserGroup managers = _client.ListUserGroups(_id, _request).Single(g => g.Name == "Managers");
            Assert.Equal("bob", managers.ListMembers().Single().Username);
        }

        [Fact]
        public void SubsitesEntitiesParentsChildrenFilesAndPermissions()
        {
            IntranetUser alice = _client.LoadUser(2, _id, _request);
            // The same subsite is reached by id, by its path, and by looking up a page URL inside
            // it.
            Assert.Equal("Human Resources", _client.LoadSubsite(2, alice, _id, _request).Title);
            IntranetEntity hr = _client.LoadSubsite("/sites/hr/", alice, _id, _request);
            Assert.Equal("Human Resources", _client.FindSubsite("/sites/hr/page.aspx", alice, _id, _request).Title);
            Assert.Contains(_client.ListSubsites(alice, _id, _request), s => s.Title == "Human Resources");
            IntranetEntity handbook = _client.LoadEntity(5, alice, _id, _request);
            Assert.Equal("Handbook", _client.LoadEntity("/sites/hr/handbook/", alice, _id, _request).Title);
            Assert.Equal("Bob", handbook.ModifiedBy.GivenName);
            Assert.Equal("Human Resources", handbook.GetParent().Title);
            // Children are filtered to document manager documents, and the handbook's files must
            // carry data.
            Assert.Contains(hr.GetChildren(new List<EntityTypes> { EntityTypes.DocumentManagerDocument }), e => e.Title == "Handbook");
            Assert.Contains(handbook.GetFiles().Values, f => f.Filename == "handbook.txt" && f.FileData.Length > 0);
            // The Edit permission is checked for alice, whose user was passed when loading hr.
            Assert.True(hr.IsAllowed(IntranetSecurityLevel.IntranetPermission.Edit));
        }

        [Fact]
        public void DataStoreCmsDataMailAndSecurityLevels()
        {
            // Round trip through the data store: store, read back through the out value, list
            // keys, delete.
            PersistentData store = _proxy.DataStore;
            store.Store("colour", "blue");
            string value;
            store.Retrieve("colour", out value);
            Assert.Equal("blue", value);
            Assert.True(store.ContainsKey("colour"));
            Assert.Contains("colour", store.KeyCollection());
            store.Delete("colour");
            Assert.False(store.ContainsKey("colour"));

            Guid key = Guid.NewGuid();
            // The CMS data shows up only later, so it is polled; "?." turns a missing entry into
            // null rather than an exception. An unknown guid gives null.
            _proxy.SetCmsData(key, new iDCMSData("*split*title=Hi", 7, "c"));
            Until(() => _proxy.GetCmsData(key)?["title"] == "Hi");
            Assert.Null(_proxy.GetCmsData(Guid.NewGuid()));

            // Mail between users 2 and 3 must report success, and three security levels are
            // expected.
            Assert.True(_proxy.SendEmail(_client.LoadUser(2, _id, _request), "Hello", "Body", _client.LoadUser(3, _id, _request)));
            Assert.Equal(3, _proxy.ListSecurityLevels().Count);
            Assert.StartsWith("/themes/hr/", _proxy.GetThemePath(2, _client.LoadUser(2, _id, _request)));
        }

        [Fact]
        public void EmptiedProxiesAreUnknownUntilANewOneIsMade()
        {
            // This proxy is taken before the emptying. After EmptyIntranetProxy it faults, while a
            // newly requested proxy works, so later test instances get working proxies from their
            // constructors.
            MelteTro.API.IntranetProxy proxy = _client.GetIntranetProxy("/apps/api/" + ServerApiHost.Folder, ServerApiHost.Www);
            Assert.True(_client.EmptyIntranetProxy());
            Assert.Throws<FaultException>(() => proxy.LoadSystemPages());
            Assert.NotNull(_client.GetIntranetProxy("/apps/api/" + ServerApiHost.Folder, ServerApiHost.Www).LoadSystemPages());
        }

        [Fact]
        public void WorkflowActionFiresThroughTheConnectedCallbackUntilDisconnect()
        {
            // The duplex address joins the callback base address, the install grandparent name and
            // CallbackService on a named-pipe binding passed through APITransport.Binding.
            var factory = new DuplexChannelFactory<IApiDuplexContract>(new InstanceContext(new MyCallback()), APITransport.Binding(new NetNamedPipeBinding()),
                new EndpointAddress(APITransport.BaseAddress(APITransport.Callback) + "/API/Callback/" + new DirectoryInfo(InternalApplication.PhysicalApiInstallPath).Parent.Parent.Name + "/CallbackService"));
            IApiDuplexContract duplex = factory.CreateChannel();
            // Connecting shows up as the private _callback field of the app's AppContext, polled
            // until it is set.
            duplex.Connect(ServerApiHost.Folder);
            var app = AppSystem.Current.Applications[ServerApiHost.Folder];
            Until(() => (IApiCallbackContract)typeof(MelteTro.API.iDAPIInternal.AppContext).GetField("_callback", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app) != null);
            WorkFlowAction action = InternalApplication.Load(ServerApiHost.Folder, false).WorkFlowActions.Single();
            // Fires the app's only workflow action. Fired then shows that all six arguments
            // arrived in order.
            app.CallbackContext.FireWorkFlowAction(action.ClassName, action.AssemblyName, 5, 1, 2, "Review", "Done", 3);
            Until(() => RecordingAction.Fired == "5,1,2,Review,Done,3");

            // Disconnect clears _callback again, and Abort then drops the factory without a
            // graceful close.
            duplex.Disconnect(ServerApiHost.Folder);
            Until(() => typeof(MelteTro.API.iDAPIInternal.AppContext).GetField("_callback", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(app) == null);
            factory.Abort();
        }

        [Fact]
        public void AdminServiceAddsAndRemovesAppsAndLogsItsFaults()
        {
            // The admin address is built like the callback one, ending in APIAdminService.
            var factory = new ChannelFactory<IAPIAdminContract>(APITransport.Binding(new NetNamedPipeBinding()),
                new EndpointAddress(APITransport.BaseAddress(APITransport.Admin) + "/API/" + new DirectoryInfo(InternalApplication.PhysicalApiInstallPath).Parent.Parent.Name + "/APIAdminService"));
            IAPIAdminContract admin = factory.CreateChannel();
            // true adds the named app to the running set and false removes it, checked through
            // AppSystem.Current.Applications.
            admin.UpdateAPIApplications("AdminAddedApp", true);
            Assert.True(AppSystem.Current.Applications.ContainsKey("AdminAddedApp"));
            admin.UpdateAPIApplications("AdminAddedApp", false);
            Assert.False(AppSystem.Current.Applications.ContainsKey("AdminAddedApp"));

            // The log length is taken before the failing call. The null app name must raise a
            // fault, and the error handler's entry is awaited in the text after that offset.
            long logged = new FileInfo(Log).Length;
            Assert.ThrowsAny<FaultException>(() => factory.CreateChannel().UpdateAPIApplications(null, true));
            Until(() => LoggedSince(logged).Contains("APIErrorHandler HandleError"));
            factory.Abort();
        }

        [Fact]
        public void FaultedHostIsReplacedAndServesAgain()
        {
            // The static ServiceHostInstance dictionary, keyed by the service type's ToString,
            // holds the current host, so it is read again after each replacement.
            var hosts = (System.Collections.IDictionary)typeof(HostHelper<InternalContractsService>)
                .GetField("ServiceHostInstance", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            var faulted = (ServiceHost)hosts[typeof(InternalContractsService).ToString()];
            long logged = new FileInfo(Log).Length;
            // Mono's ServiceHost cannot be put into the Faulted state, so its Faulted event is raised as the host would.
            typeof(HostHelper<InternalContractsService>).GetMethod("Host_StateFaulted", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { faulted, EventArgs.Empty });
            // After the faulted handler runs, the dictionary holds a different, opened host, and
            // the client still loads users through it.
            var replacement = (ServiceHost)hosts[typeof(InternalContractsService).ToString()];
            Assert.NotSame(faulted, replacement);
            Assert.Equal(CommunicationState.Opened, replacement.State);
            Assert.Equal("alice", _client.LoadUser(2, _id, _request).Username);

            // A restart on the stored host's addresses replaces it the same way.
            HostHelper<InternalContractsService>.ActivateService(replacement.BaseAddresses.ToArray());
            Assert.Equal(CommunicationState.Opened, ((ServiceHost)hosts[typeof(InternalContractsService).ToString()]).State);
            Assert.Equal("alice", _client.LoadUser(2, _id, _request).Username);
            // Each of the two replacements is opened once, and no second host is tried on its addresses.
            Assert.Equal(2, Regex.Matches(LoggedSince(logged), "service HOSTED for").Count);
        }

        [Fact]
        public void MexEndpointsFollowTheSchemeOfTheirBaseAddress()
        {
            // ExtendedServiceHost is closed over InternalContractsService and built with a single
            // https base address.
            Type hostType = typeof(HostHelper<>).Assembly.GetType("MelteTro.API.iDAPIInternal.ExtendedServiceHost`1").MakeGenericType(typeof(InternalContractsService));
            var host = (ServiceHost)Activator.CreateInstance(hostType, new object[] { new[] { new Uri("https://localhost:8821/API/Mex") } });
            // AddAllMexEndPoints must add exactly one endpoint at the base address plus "/mex",
            // keeping https.
            hostType.GetMethod("AddAllMexEndPoints").Invoke(host, null);
            Assert.Equal("https://localhost:8821/API/Mex/mex", host.Description.Endpoints.Single().Address.Uri.ToString());
        }

        /// <summary>
        /// The test's base folder stands for the main site's folder in a virtual directory, so the
        /// request maps the site root's paths elsewhere (root/): the signer keeps its keys in the
        /// base folder followed by cfr/api/ and verifies from there too.
        /// </summary>
        [Fact]
        public void SignerSignsAndVerifiesAndRefusesTamperedText()
        {
            string site = AppDomain.CurrentDomain.BaseDirectory;
            // The key folder is created before signing.
            Directory.CreateDirectory(site + "cfr/api");
            string signature = APISigner.CreateSignature("id=5&user=alice");
            // The app path and virtual path are set, and a request context is installed, only
            // after signing, so verification runs as it would on the site.
            AppDomain.CurrentDomain.SetData(".appPath", site);
            AppDomain.CurrentDomain.SetData(".appVPath", "/");
            HttpContext.Current = new HttpContext(new SiteRequest(site));
            try
            {
                Assert.True(APISigner.VerifySignature("id=5&user=alice", signature));
                // Changing id=5 to id=6 under the same signature must fail verification.
                Assert.False(APISigner.VerifySignature("id=6&user=alice", signature));
            }
            finally
            {
                // The context is cleared in finally so later tests run without it.
                HttpContext.Current = null;
            }
        }

        /// <summary>
        /// A worker request for "/" and default.aspx, with empty query and discarded output, whose
        /// MapPath sends every virtual path under the base folder's root/.
        /// </summary>
        private class SiteRequest : SimpleWorkerRequest
        {
            private readonly string _site;

            public SiteRequest(string site) : base("/", site, "default.aspx", "", TextWriter.Null)
            {
                _site = site;
            }

            public override string MapPath(string path)
            {
                // E.g. "/cfr/api" maps to site + "root/cfr/api".
                return _site + "root/" + path.TrimStart('/');
            }
        }

        [Fact]
        public void AppLicenceStatusReachesTheApp()
        {
            // The app as loaded from its folder reports nothing to license, no invalid licence,
            // and its explanation text, and the proxy exposes a licence object.
            InternalApplication app = InternalApplication.Load(ServerApiHost.Folder, false);
            Assert.Equal(LicenseVerificationResult.NothingToLicense, app.LicenseStatus);
            Assert.False(app.HasInvalidLicense);
            Assert.Equal("The licence is valid", app.LicenseExplanation);
            Assert.NotNull(_proxy.License);
        }
    }
}
