/*
 * Info.aspx: the rest of the library's jobs.
 *   job=mail&to=N&subject=S&body=B   mail from the signed-in user to user N
 *   job=cms&key=GUID                 CMS data stored on the main site under that key
 *   job=pages | theme | app          system pages, the current subsite's theme, licence and app details
 *   job=log&text=T                   writes T to the API log file and shows the lines holding T
 *   job=workflow                     what LogWorkflowAction has written so far
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Configuration;
using MelteTro.API;

namespace ExampleApp
{
    public class InfoPage : TextPage
    {
        protected override void Answer(string job)
        {
            switch (job)
            {
                case "mail":
                    IntranetUser to = Intranet.LoadUser(IntInput("to"));
                    Line("sent", Intranet.SendEmail(Intranet.CurrentIntranetUser, Input("subject"), Input("body"), to));
                    break;
                case "cms":
                    iDCMSData data = Intranet.GetiDCMSData(new Guid(Input("key")));
                    Line("cms", data.SubsiteID, data.FormPrefix, data.SerializedData);
                    break;
                case "pages":
                    SystemPageReference pages = Intranet.SystemPages;
                    Line("pages", pages.Login, pages.Error_401_Unauthorized, pages.Error_404_FileNotFound, pages.Error_500_ServerError);
                    break;
                case "theme":
                    Line("theme", Intranet.CurrentSubsiteThemePath);
                    break;
                case "app":
                    ApplicationLicense license = Intranet.CurrentAPIApplicationLicense;
                    Line("license", license.LicensedUsers, license.LicenseData, license.Expires.ToString("yyyy-MM-dd"));
                    Line("app", Intranet.ApplicationFolderName, Intranet.InstallFolder, Intranet.iDVersionNumber);
                    Line("section", WebConfigurationManager.GetSection("MelteTroAPI").GetType().FullName);
                    break;
                case "log":
                    Logger.LogToAPILogFile(Input("text"));
                    foreach (string line in ReadShared(Path.Combine(Request.PhysicalApplicationPath, "log", "APILog.log")).Where(l => l.Contains(Input("text"))))
                    {
                        Line("log", line);
                    }
                    break;
                case "workflow":
                    foreach (string line in ReadShared(LogWorkflowAction.FilePath))
                    {
                        Line("workflow", line);
                    }
                    break;
            }
        }

        private static string[] ReadShared(string path)
        {
            if (!File.Exists(path))
            {
                return new string[0];
            }
            using (var reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                return reader.ReadToEnd().Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }
    }
}
