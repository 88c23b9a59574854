/*
 * Exercises the example API app end to end over HTTP. Each test requests an app page with a job
 * query and compares the reply's newline-separated, pipe-delimited lines with the seeded users,
 * groups, subsites, entities and stored data. Send keeps redirects visible and collects cookies in
 * a container. Body resolves a page against App, requires status 200 and returns the text, and
 * Lines splits that text into lines. Tests that write data tag it with a fresh Guid so each can
 * find its own entry.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using Xunit;

namespace MelteTro.Tests
{
    /// <summary>
    /// The example API app (003_MelteTroAPI/example) over HTTP, as scripts/start.sh serves it with
    /// the main site stand-in, 002's services and the seeded database (stubs/database). Alice is
    /// signed in through the main site's sign-in page unless a test says otherwise.
    /// </summary>
    public class ExampleAppTests
    {
        const string Site = "http://127.0.0.1";
        const string App = Site + "/apps/api/ExampleApp/";
        /// <summary>
        /// Expected reply lines for the two seeded users; their ids 2 and 3 are the actor ids used
        /// in the queries below.
        /// </summary>
        const string Alice = "user|2|alice|Alice|Archer|alice@intranet.test";
        const string Bob = "user|3|bob|Bob|Baker|bob@intranet.test";
        /// <summary>
        /// Filled by signing in once, when the class is first initialised, and shared by every
        /// request that passes no cookie container.
        /// </summary>
        static readonly CookieContainer AliceCookies = SignIn("alice");

        static CookieContainer SignIn(string username)
        {
            var cookies = new CookieContainer();
            // Only the cookies the sign-in response sets into the container are kept; the response
            // is closed unread.
            Send(Site + "/login.aspx?u=" + username, cookies).Close();
            return cookies;
        }

        static HttpWebResponse Send(string url, CookieContainer cookies)
        {
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.CookieContainer = cookies;
            // Redirects are not followed, so AnonymousVisitorIsSentToTheLoginPage sees the 302 and
            // its Location header instead of the login page.
            request.AllowAutoRedirect = false;
            request.Timeout = 120000;
            return Web.Response(request);
        }

        static string Body(string page, CookieContainer cookies = null)
        {
            // The page is resolved against App, so "Users.aspx?job=current" lands under
            // /apps/api/ExampleApp/, while a page starting with "/", such as "/api/sites/hr/...",
            // replaces the whole path under Site.
            using (HttpWebResponse response = Send(new Uri(new Uri(App), page).AbsoluteUri, cookies ?? AliceCookies))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                string body = reader.ReadToEnd();
                // The body is the assertion message, so a failing status shows the server's page.
                Assert.True(response.StatusCode == HttpStatusCode.OK, body);
                return body;
            }
        }

        static string[] Lines(string page, CookieContainer cookies = null)
        {
            // RemoveEmptyEntries drops the empty piece after a trailing newline, so a one-line
            // reply equals a one-element array.
            return Body(page, cookies).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void CurrentUserIsTheSignedInUser()
        {
            Assert.Equal(new[] { Alice }, Lines("Users.aspx?job=current"));
        }

        [Fact]
        public void AnonymousVisitorIsSentToTheLoginPage()
        {
            using (HttpWebResponse response = Send(App + "Users.aspx?job=current", new CookieContainer()))
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                Assert.Equal(HttpStatusCode.Found, response.StatusCode);
                // The return address carries the requested path and query URL-encoded in
                // lower-case hex, for example %2f for each slash.
                Assert.Equal("/login.aspx?ReturnURL=%2fapps%2fapi%2fExampleApp%2fUsers.aspx%3fjob%3dcurrent", response.Headers["Location"]);
                Assert.DoesNotContain(" at MelteTro.API.", reader.ReadToEnd());
            }
        }

        [Fact]
        public void LoadsUserByIdAndByUsernameAndSha1Hash()
        {
            Assert.Equal(new[] { Bob }, Lines("Users.aspx?job=actor&actor=3"));
            Assert.Equal(new[] { Bob }, Lines("Users.aspx?job=login&username=bob&password=bob-pass"));
        }

        [Fact]
        public void UnknownUserAndWrongHashLoadNoUser()
        {
            // An unknown id, a known user with another user's password and an unknown name with a
            // valid password each give the single line "no user", not an error status.
            Assert.Equal(new[] { "no user" }, Lines("Users.aspx?job=actor&actor=99"));
            Assert.Equal(new[] { "no user" }, Lines("Users.aspx?job=login&username=bob&password=alice-pass"));
            Assert.Equal(new[] { "no user" }, Lines("Users.aspx?job=login&username=nobody&password=bob-pass"));
        }

        [Fact]
        public void SearchMatchesTheChosenNameFieldsWithWildcards()
        {
            // "b*" is tried against given name and surname only, which Bob Baker matches and Alice
            // Archer does not.
            Assert.Equal(new[] { Bob }, Lines("Users.aspx?job=search&text=b*&options=GivenName,Surname"));
        }

        [Fact]
        public void ListsGroupsAUsersGroupsAndAGroupsMembers()
        {
            // Group order isn't fixed, so lines are sorted first; actor 2 is Alice, in Staff only,
            // and group 2, Managers, has Bob as its only member.
            Assert.Equal(new[] { "group|1|Staff", "group|2|Managers" }, Lines("Users.aspx?job=groups").OrderBy(l => l));
            Assert.Equal(new[] { "group|1|Staff" }, Lines("Users.aspx?job=usergroups&actor=2"));
            Assert.Equal(new[] { Bob }, Lines("Users.aspx?job=members&group=2"));
        }

        [Fact]
        public void LoadsSubsiteByIdAndByUrl()
        {
            Assert.Equal(new[] { "subsite|2|Human Resources|/sites/hr/|1" }, Lines("Sites.aspx?job=subsite&subsite=2"));
            Assert.Equal(Lines("Sites.aspx?job=subsite&subsite=2"), Lines("Sites.aspx?job=subsite&url=/sites/hr/"));
        }

        [Fact]
        public void CurrentSubsiteAndSubsiteList()
        {
            Assert.Equal("subsite|1|Home|/|0", Lines("Sites.aspx?job=current")[0]);
            // Split('|')[2] takes the title field, so "subsite|1|Home|/|0" yields "Home"; titles
            // are sorted because list order isn't fixed.
            Assert.Equal(new[] { "Home", "Human Resources" }, Lines("Sites.aspx?job=subsites").Select(l => l.Split('|')[2]).OrderBy(t => t));
        }

        [Fact]
        public void LayoutFramesTheAppPageForTheSubsiteInTheUrlAndTheLicencePageShowsTheReason()
        {
            // Bob gets his own cookie container, so signing him in leaves the shared Alice session
            // untouched.
            CookieContainer bob = SignIn("bob");
            // The layout for /sites/hr/ frames the app page with id=2, the HR subsite's id; inside
            // the HTML attribute each & appears as &amp;.
            Assert.Contains("<iframe src=\"/apps/API/exampleapp/sites.aspx?job=current&amp;id=2&amp;iframe=1\"", Body("/api/sites/hr/ExampleApp/Sites.aspx?job=current", bob));
            // Fetched directly, the framed URL returns the HR subsite line plus a base path
            // joining the subsite URL and the app name.
            Assert.Equal(new[] { "subsite|2|Human Resources|/sites/hr/|1", "basepath|/sites/hr/ExampleApp" }, Lines("sites.aspx?job=current&id=2&iframe=1", bob));
            // The reason is percent-encoded into the query and must come back HTML-encoded, with
            // &, quotes and > escaped.
            Assert.Contains("<p>Expired &amp; &quot;gone&quot; &gt; 1 day</p>", Body("/admin/apps/API/LicenseInvalid.aspx?e=" + Uri.EscapeDataString("Expired & \"gone\" > 1 day")));
        }

        [Fact]
        public void LoadsEntityWithParentChildrenFilesAndPermission()
        {
            string[] handbook = Lines("Sites.aspx?job=entity&entity=5");
            // Lookup by id and by URL must give identical lines, ordered entity, then parent, with
            // the permission line last.
            Assert.Equal(handbook, Lines("Sites.aspx?job=entity&url=/sites/hr/handbook/"));
            Assert.Equal("entity|5|Handbook|/sites/hr/handbook/|2", handbook[0]);
            Assert.Equal("parent|2|Human Resources|/sites/hr/|1", handbook[1]);
            Assert.Contains("file|Handbook text|handbook.txt|24|24", handbook);
            Assert.Contains("file|Holidays|holidays.csv|30|30", handbook);
            Assert.Equal("allowed|Read|True", handbook.Last());

            // Filtering children by type and asking for Approve lists the handbook as a child and
            // reports that Alice lacks Approve.
            string[] hr = Lines("Sites.aspx?job=entity&entity=2&types=DocumentManagerDocument&permission=Approve");
            Assert.Contains("child|5|Handbook|/sites/hr/handbook/|2", hr);
            Assert.Equal("allowed|Approve|False", hr.Last());
        }

        [Fact]
        public void SendsMailFromTheSignedInUser()
        {
            string subject = "Hello " + Guid.NewGuid();
            Assert.Equal(new[] { "sent|True" }, Lines("Info.aspx?job=mail&to=3&subject=" + Uri.EscapeDataString(subject) + "&body=Hi"));
            // Single fails if no mail file, or more than one, contains this run's subject.
            string mail = Directory.GetFiles(Web.RepositoryFile(".run/site/Intranet/www/.run/mail")).Select(File.ReadAllText).Single(m => m.Contains(subject));
            Assert.Contains("From: alice@intranet.test", mail);
            Assert.Contains("To: bob@intranet.test", mail);
        }

        [Fact]
        public void DataStoreStoresRetrievesListsAndDeletes()
        {
            // Format "N" gives 32 hex digits without hyphens, a fresh key for each run.
            string key = "k" + Guid.NewGuid().ToString("N");
            // The value is "hé" percent-encoded as UTF-8; read back as bytes it gives 68-C3-A9,
            // the h byte followed by the two bytes of é.
            Assert.Equal(new[] { "stored|" + key }, Lines("Store.aspx?job=store&key=" + key + "&value=h%C3%A9"));
            Assert.Equal(new[] { "text|" + key + "|hé" }, Lines("Store.aspx?job=text&key=" + key));
            Assert.Equal(new[] { "bytes|" + key + "|68-C3-A9" }, Lines("Store.aspx?job=bytes&key=" + key));
            Assert.Contains("key|" + key, Lines("Store.aspx?job=keys"));
            Assert.Equal(new[] { "has|" + key + "|True" }, Lines("Store.aspx?job=has&key=" + key));
            Assert.Equal(new[] { "deleted|" + key }, Lines("Store.aspx?job=delete&key=" + key));
            Assert.Equal(new[] { "has|" + key + "|False" }, Lines("Store.aspx?job=has&key=" + key));
        }

        [Fact]
        public void MissingKeyRetrievesEmptyTextAndNoBytes()
        {
            // A missing key reads as empty text but as null bytes, so the two retrievals differ on
            // absence.
            Assert.Equal(new[] { "text|missing|" }, Lines("Store.aspx?job=text&key=missing"));
            Assert.Equal(new[] { "bytes|missing|null" }, Lines("Store.aspx?job=bytes&key=missing"));
        }

        [Fact]
        public void CmsDataAndTheComponentShowTheStoredFields()
        {
            const string key = "5b0e3c1a-8f2d-4c6e-9a7b-1d2e3f405162";
            // The stored data is one string split by *split* with form-encoded values, + for a
            // space and %2c for a comma, which the component decodes into the heading and
            // paragraph asserted below.
            Assert.Equal(new[] { "cms|1|c12|*split*Heading=Leave+rules*split*Text=25+days+a+year%2c+see+%2fsites%2fhr%2f" }, Lines("Info.aspx?job=cms&key=" + key));
            string display = Body("Note.aspx?k=" + key + "&mode=Display&componentHeight=100&componentWidth=300");
            Assert.Contains("<h3>Leave rules</h3>", display);
            Assert.Contains("<p>25 days a year, see /sites/hr/</p>", display);
            Assert.Contains("componentResizer('Display_c12', document)", display);
            string edit = Body("Note.aspx?k=" + key + "&mode=Edit&componentHeight=100&componentWidth=300");
            // Edit mode renders named inputs such as c12_Heading instead of the displayed heading.
            Assert.Contains("APIElementName=\"c12_Heading\"", edit);
            Assert.DoesNotContain("<h3>", edit);
        }

        [Fact]
        public void ComponentWithoutAKeyRefusesDirectAccess()
        {
            Assert.Contains("not able to access this URL directly", Body("Note.aspx?mode=Display"));
        }

        [Fact]
        public void SystemPagesThemeLicenceAndAppDetails()
        {
            Assert.Equal(new[] { "pages|/login.aspx|/cfr/system/error401.aspx|/cfr/system/error404.aspx|/cfr/system/error500.aspx" }, Lines("Info.aspx?job=pages"));
            Assert.Equal(new[] { "theme|/themes/default/20260115083000/style.aspx?aid=-1&sid=0" }, Lines("Info.aspx?job=theme"));
            Assert.Equal(new[] { "license|0||0001-01-01", "app|ExampleApp|ExampleApp|5.0.0", "section|MelteTro.API.APISettings" }, Lines("Info.aspx?job=app"));
        }

        [Fact]
        public void LogWritesToTheAppsApiLogFile()
        {
            string text = "example " + Guid.NewGuid();
            string[] lines = Lines("Info.aspx?job=log&text=" + Uri.EscapeDataString(text));
            Assert.Single(lines);
            // The log reply is one line whose text follows a prefix ending in ") - "; the prefix
            // itself is not checked.
            Assert.EndsWith(") - " + text, lines[0]);
        }

        [Fact]
        public void WorkflowActionFiresThroughTheCallback()
        {
            Body("Ping.aspx");
            string workflow = "Review " + Guid.NewGuid().ToString("N");
            // The expected line repeats the callback's query values in order: entity 5, state 1,
            // actor 2, workflow name, state name Done and event 3.
            string expected = "workflow|5|1|2|" + workflow + "|Done|3";
            using (HttpWebResponse fired = Send(Site + "/cfr/system/workflow.aspx?f=ExampleApp&action=Example+action&entity=5&state=1&actor=2&workflow=" + workflow + "&stateName=Done&event=3", AliceCookies))
            {
                Assert.Equal(HttpStatusCode.OK, fired.StatusCode);
            }
            // The action may be recorded after the callback returns, so the list is polled up to
            // 50 times, 200 ms apart (about 10 seconds), before the final assertion.
            for (int i = 0; i < 50 && !Lines("Info.aspx?job=workflow").Contains(expected); i++)
            {
                System.Threading.Thread.Sleep(200);
            }
            Assert.Contains(expected, Lines("Info.aspx?job=workflow"));
        }
    }
}
