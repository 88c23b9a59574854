/*
 * Tests the 002 add-on API against a running database: per-app data storage, app registration and
 * removal, users, groups, entities, subsites, components and workflow actions. Api002App is an
 * xUnit class fixture: it writes a minimal web.config under a fresh random folder beside the
 * install path and builds one IntranetProxy that every test in Api002Tests shares through the
 * constructor. The user, group and entity tests assert against rows already in the database (actor
 * 2 is Alice, entity 2 is Human Resources and so on), not rows they create. Tests that need
 * another app write their own folder and delete it in a finally block, so a failed assertion still
 * leaves no folder behind.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using MelteTro.API;
using MelteTro.API.iDAPIInternal;
using MelteTro.Core;
using Xunit;
using IntranetProxy = MelteTro.API.iDAPIInternal.IntranetProxy;

namespace MelteTro.Tests
{
    /// <summary>
    /// An add-on app laid out where 002 looks for apps (the Apps folder beside the test's base
    /// folder), loaded through an IntranetProxy; removed from disk and database afterwards.
    /// Needs the database side running (scripts/db.sh start).
    /// </summary>
    public class Api002App : IDisposable
    {
        /// <summary>
        /// Eight random hex digits behind a letter give each fixture its own app folder, so runs do
        /// not collide with each other or with the seeded apps; other tests use U, V, C and W the
        /// same way.
        /// </summary>
        public readonly string Folder = "T" + Guid.NewGuid().ToString("N").Substring(0, 8);
        public readonly string Www;
        public readonly IntranetProxy Proxy;

        public Api002App()
        {
            // Backslashes are turned into '/' so that the path can be joined with '/' on any
            // platform; WriteApp creates the www folder and its web.config.
            Www = Api002Tests.WriteApp(InternalApplication.PhysicalApiInstallPath.Replace('\\', '/') + "/" + Folder + "/www", "");
            Proxy = new IntranetProxy("/apps/api/" + Folder, Www + "/");
        }

        public void Dispose()
        {
            try
            {
                // The database record goes first, and the finally block still removes the folder
                // (the parent of www, so the whole app folder) when that deletion throws.
                InternalApplication.Load(Folder, false).DbDelete();
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(Www), true);
            }
        }
    }

    public class Api002Tests : IClassFixture<Api002App>
    {
        private readonly Api002App _app;

        public Api002Tests(Api002App app)
        {
            _app = app;
        }

        /// <summary>
        /// Writes an app's web.config into www and returns www.
        /// </summary>
        internal static string WriteApp(string www, string workflowActions)
        {
            Directory.CreateDirectory(www);
            File.WriteAllText(www + "/web.config", "<configuration><ApplicationDetails name=\"Test App\" vendor=\"Tests\" version=\"1.0\" />"
                + "<WorkflowActions>" + workflowActions + "</WorkflowActions></configuration>");
            return www;
        }

        private static List<string> RegisteredActions(string folder)
        {
            List<string> actions = new List<string>();
            using (SqlConnection conn = new SqlConnection(Database.DatabaseConnectionString))
            {
                conn.Open();
                SqlCommand cmd = new SqlCommand("[API].[iD_API_GenericComponent_CurrentlyRegisteredWorkFlowAction]", conn) { CommandType = CommandType.StoredProcedure };
                cmd.Parameters.AddWithValue("@applicationFolder", folder);
                using (SqlDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        actions.Add(reader["UniqueKey"] + "|" + reader["Name"] + "|" + reader["Description"]);
                    }
                }
            }
            return actions;
        }

        private IntranetUser User(int actorId)
        {
            return _app.Proxy.LoadUser(actorId);
        }

        [Fact]
        public void DataStoreKeepsValuesPerAppAsBytesAndText()
        {
            PersistentData store = _app.Proxy.DataStore;
            store.Store("greeting", System.Text.Encoding.UTF8.GetBytes("héllo"));
            store.Store("blob", new byte[] { 0, 1, 2, 255 });
            // Storing under an existing key replaces the old value, as the bytes read back below
            // show.
            store.Store("blob", new byte[] { 9 });

            byte[] bytes;
            string text;
            store.Retrieve("blob", out bytes);
            // The greeting was stored as UTF-8 bytes, so reading it as text gives the same string
            // back.
            store.Retrieve("greeting", out text);
            Assert.Equal(new byte[] { 9 }, bytes);
            Assert.Equal("héllo", text);
            // a new proxy reads the keys back from the database
            Assert.Equal(new[] { "blob", "greeting" }, new IntranetProxy("/x", _app.Www + "/").DataStore.KeyCollection().OrderBy(k => k));

            // After Delete, Retrieve gives null bytes and an empty string instead of throwing,
            // unlike Delete of an unknown key below.
            store.Delete("blob");
            Assert.False(store.ContainsKey("blob"));
            store.Retrieve("blob", out bytes);
            store.Retrieve("blob", out text);
            Assert.Null(bytes);
            Assert.Equal("", text);
        }

        [Fact]
        public void DataStoreRefusesMissingKeysAndUnregisteredApps()
        {
            PersistentData store = _app.Proxy.DataStore;
            // Deleting a key that was never stored throws InvalidOperationException.
            Assert.Throws<InvalidOperationException>(() => store.Delete("never-stored"));

            string folder = "U" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string www = WriteApp(InternalApplication.PhysicalApiInstallPath.Replace('\\', '/') + "/" + folder + "/www", "");
            try
            {
                // The store is taken while the app is still registered and its record is removed
                // afterwards, so the failure checked here comes from Store meeting an unregistered
                // folder.
                PersistentData other = new IntranetProxy("/x", www + "/").DataStore;
                InternalApplication.Load(folder, false).DbDelete();
                Exception e = Assert.Throws<InvalidOperationException>(() => other.Store("k", new byte[] { 1 }));
                Assert.Contains("No application is registered under the folder " + folder, e.Message);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(www), true);
            }
        }

        [Fact]
        public void ApplicationSaveListDeleteAndNameValidation()
        {
            string folder = "V" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string www = WriteApp(InternalApplication.PhysicalApiInstallPath.Replace('\\', '/') + "/" + folder + "/www", "");
            try
            {
                // A letter followed by hex digits passes, while a name starting with a digit and
                // holding a space fails.
                Assert.True(InternalApplication.ValidAppName(folder));
                Assert.False(InternalApplication.ValidAppName("9 lives"));

                // After Load with true the app shows up in the database list, with its own SQL
                // login API_ plus the folder name on the same server as the core's connection.
                InternalApplication app = InternalApplication.Load(folder, true);
                SqlConnectionStringBuilder login = new SqlConnectionStringBuilder(app.SqlDatabaseConnectionString);
                Assert.Equal("API_" + folder, login.UserID);
                Assert.Equal(new SqlConnectionStringBuilder(Database.DatabaseConnectionString).DataSource, login.DataSource);
                Assert.Equal("Test App", ApplicationList.ListApplicationsDatabase()[folder].Name);
                // Once the folder is registered its name no longer counts as valid.
                Assert.False(InternalApplication.ValidAppName(folder));

                // DbDelete removes only the database record; the app's files stay on disk, so the
                // file-system list still finds it.
                app.DbDelete();
                Assert.False(ApplicationList.ListApplicationsDatabase().ContainsKey(folder));
                Assert.True(ApplicationList.ListApplicationsFileSystem().ContainsKey(folder));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(www), true);
            }
        }

        [Fact]
        public void AnAppFoundOnDiskJoinsTheRegistryBesideTheOthers()
        {
            // A second context added first lets the test check that finding the fixture's app on
            // disk leaves the other entries in place.
            AppSystem.Current.AddApplicationContext("OtherApp");
            try
            {
                Assert.True(AppSystem.Current.TryCheckApplicationExists(_app.Folder));
                Assert.True(AppSystem.Current.Applications.ContainsKey("OtherApp"));
            }
            finally
            {
                // Both contexts are removed so the shared AppSystem.Current state does not carry
                // over into other tests.
                AppSystem.Current.RemoveApplicationContext("OtherApp");
                AppSystem.Current.RemoveApplicationContext(_app.Folder);
            }
        }

        [Fact]
        public void SubsiteLineageCheck()
        {
            Assert.True(InternalApplication.CheckIfSubsiteLineageExists("/0/1/"));
            Assert.False(InternalApplication.CheckIfSubsiteLineageExists("/0/9/"));
        }

        [Fact]
        public void UsersLoadByActorIdOrByNameAndHash()
        {
            IntranetUser alice = User(2);
            Assert.Equal("Alice", alice.GivenName);
            Assert.Equal("alice@intranet.test", alice.EmailAddress);
            // PasswordHash is the SHA-1 of the plain password.
            Assert.Equal(Hashing.CalculateSHA1("alice-pass"), alice.PasswordHash);
            Assert.Null(User(1));   // admins are not handed out
            // An actor id with no user gives null as well.
            Assert.Null(User(99));

            Assert.Equal(2, _app.Proxy.LoadUser("alice", alice.PasswordHash).IntranetActorID);
            // The user name matches regardless of case, and a SHA-1 of the value shown also finds
            // Alice.
            Assert.Equal(2, _app.Proxy.LoadUser("ALICE", Hashing.CalculateSHA1("9a1f0c62-6f5e-4a57-9d4b-5d0c8e0f0a02")).IntranetActorID);
            Assert.Null(_app.Proxy.LoadUser("alice", Hashing.CalculateSHA1("bob-pass")));
            // An empty hash throws ArgumentException rather than returning null.
            Assert.Throws<ArgumentException>(() => _app.Proxy.LoadUser("alice", ""));
        }

        [Fact]
        public void UserSearchWithWildcards()
        {
            // The query is trimmed and a lone '*' matches every user, admin included, although
            // LoadUser withholds admins.
            Assert.Equal(new[] { "admin", "alice", "bob", "carol" },
                _app.Proxy.UserSearch("  *  ", IntranetUserSearchOptions.GivenNameSurnameAndUsername).Select(u => u.Username).OrderBy(n => n));
            // '%' is not a wildcard here, so 'a%' finds nobody.
            Assert.Empty(_app.Proxy.UserSearch("a%", IntranetUserSearchOptions.GivenNameSurnameAndUsername));
        }

        [Fact]
        public void GroupsAndMembers()
        {
            List<IntranetUserGroup> groups = _app.Proxy.ListUserGroups();
            // Groups come back sorted by name, and Staff's members by user name.
            Assert.Equal(new[] { "Managers", "Staff" }, groups.Select(g => g.Name));
            Assert.Equal(new[] { "alice", "bob", "carol" }, groups.Single(g => g.Name == "Staff").ListMembers().Select(u => u.Username));
            Assert.Equal(new[] { "Managers", "Staff" }, User(3).ListGroups().Select(g => g.Name));
        }

        [Fact]
        public void EntityLoadsWithChildrenFilesAndTypeAliases()
        {
            IntranetUser alice = User(2);
            IntranetEntity hr = _app.Proxy.LoadEntity(2, alice);
            Assert.Equal("Human Resources", hr.Title);
            Assert.Equal("Subsite", hr.TypeAlias);
            Assert.True(hr.IsAllowed(IntranetSecurityLevel.IntranetPermission.Edit));
            // Permissions are checked for the actor passed in: Alice may edit Human Resources,
            // actor 4 may not.
            Assert.False(_app.Proxy.LoadEntity(2, User(4)).IsAllowed(IntranetSecurityLevel.IntranetPermission.Edit));

            // unapproved and inactive documents are left out; aliases come from the entity or its type
            List<IntranetEntity> children = hr.GetChildren(null);
            // The order is asserted as returned, without sorting.
            Assert.Equal(new[] { "Policies|Folder", "Expense Form|Form", "Handbook|Document" }, children.Select(c => c.Title + "|" + c.TypeAlias));

            IntranetEntity handbook = children.Single(c => c.Title == "Handbook");
            Assert.Equal(2, handbook.GetParent().ID);
            Assert.Equal("bob", handbook.ModifiedBy.Username);
            Dictionary<string, IntranetFile> files = handbook.GetFiles();
            Assert.Equal(new[] { "Handbook text", "Holidays" }, files.Keys.OrderBy(k => k));
            // Only the latest revision of a file is returned, here revision 2 with its text.
            Assert.Equal(2, files["Handbook text"].RevisionNumber);
            Assert.Equal("Handbook, second edition", System.Text.Encoding.UTF8.GetString(files["Handbook text"].FileData));
            // An entity with no files gives an empty dictionary, not null.
            Assert.Empty(hr.GetFiles());
        }

        [Fact]
        public void EntitiesFollowTheActorsPermissionsAndUrls()
        {
            // An entity the actor may not see comes back as null.
            Assert.Null(_app.Proxy.LoadEntity(9, User(2)));
            Assert.Equal("Board", _app.Proxy.LoadEntity("/sites/board/", User(3)).Title);
            IntranetUser ghost = User(4);
            // An actor id that has no user makes LoadEntity throw instead of returning null.
            ghost.IntranetActorID = 99;
            Assert.Throws<InvalidOperationException>(() => _app.Proxy.LoadEntity(2, ghost));

            // The subsite whose URL starts the path is chosen, also for deeper paths; a path
            // matching no subsite falls back to subsite 1.
            Assert.Equal(2, _app.Proxy.FindSubsite("/sites/hr/page.aspx", User(2)).ID);
            Assert.Equal(2, _app.Proxy.FindSubsite("/sites/hr/api/page.aspx", User(2)).ID);
            Assert.Equal(1, _app.Proxy.FindSubsite("/elsewhere/page.aspx", User(2)).ID);
            Assert.Equal(new[] { 1, 2 }, _app.Proxy.ListSubsites(User(2)).Select(s => s.ID));
            // The theme path is built from the subsite's theme record and checked here as the
            // exact string.
            Assert.Equal("/themes/hr/20260201120000/style.aspx?aid=-1&sid=1", _app.Proxy.GetThemePath(2, User(2)));
        }

        [Fact]
        public void ComponentsFollowTheAppsWebConfigPastItsComments()
        {
            string folder = "C" + Guid.NewGuid().ToString("N").Substring(0, 8);
            // The app lives under the temp folder, away from the install path, and Load is given
            // its www folder directly.
            string www = Path.Combine(Path.GetTempPath(), folder, "www");
            Directory.CreateDirectory(www);
            try
            {
                // The XML comment inside the component must be skipped when its properties are
                // read.
                File.WriteAllText(www + "/web.config", "<configuration><ApplicationDetails name=\"Test App\" vendor=\"Tests\" version=\"1.0\" /><CmsComponents>"
                    + "<component uniqueKey=\"news\" title=\"News\" description=\"\" virtualPath=\"/news.ascx\" iconPath=\"\"><!-- shown on the home page -->"
                    + "<property title=\"Items\" description=\"\" uniqueKey=\"items\" defaultValue=\"5\" controlType=\"text\" defaultLockedValue=\"false\" AdditionalSettings=\"\" />"
                    + "</component></CmsComponents></configuration>");
                Assert.Equal("Items", InternalApplication.Load(folder, www, false).Components.Single().ComponentProperties["items"].Title);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(www), true);
            }
        }

        [Fact]
        public void WorkflowActionsFollowTheAppsWebConfig()
        {
            string folder = "W" + Guid.NewGuid().ToString("N").Substring(0, 8);
            string www = Path.Combine(Path.GetTempPath(), folder, "www");
            // No CreateDirectory is needed here because WriteApp creates the folder.
            try
            {
                // The third action has an empty Name and is expected not to be registered.
                WriteApp(www, "<add Name=\"Publish\" Description=\"Publishes\" ClassName=\"App.Publish\" Assembly=\"App\" />"
                    + "<add Name=\"Archive\" Description=\"\" ClassName=\"App.Archive\" Assembly=\"App\" />"
                    + "<add Name=\"\" Description=\"no name\" ClassName=\"App.Skip\" Assembly=\"App\" />");
                InternalApplication app = InternalApplication.Load(folder, www, false);
                app.ManageWorkflowActions();
                // Each registered key is the folder, the class name and the assembly joined
                // without separators, and the list comes back sorted by that key, so Archive
                // precedes Publish.
                Assert.Equal(new[] { folder + "App.ArchiveApp|Archive|", folder + "App.PublishApp|Publish|Publishes" }, RegisteredActions(folder));

                // Rewriting web.config with Publish alone, under a new name and description, and
                // managing again must update Publish and drop Archive; &amp; reads back as '&'.
                WriteApp(www, "<add Name=\"Publish now\" Description=\"Publishes &amp; notifies\" ClassName=\"App.Publish\" Assembly=\"App\" />");
                app.ManageWorkflowActions();
                Assert.Equal(new[] { folder + "App.PublishApp|Publish now|Publishes & notifies" }, RegisteredActions(folder));
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(www), true);
            }
        }
    }
}
