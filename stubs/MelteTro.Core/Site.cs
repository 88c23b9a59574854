/*
 * Stand-in for the main intranet site's core (MelteTro.Core): subsites and their themes, system
 * values, the key/value cache, licence result codes and mail. Data comes from the database through
 * the core's procedures. Email.SendMail writes each message as a .eml file to the folder in
 * appSetting MelteTro.MailFolder, by default .run/mail under the application's base folder.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using MelteTro.FileSystem;

namespace MelteTro.Core
{
    /// <summary>
    /// A site in the hierarchy. ID and Id are both its entity id; SubsiteID is its number among
    /// the subsites (0 is the home site).
    /// </summary>
    public class Subsite : Group
    {
        public int ID
        {
            get { return Id; }
        }

        public int SubsiteID { get; set; }
        public bool IsProjectSpace { get; set; }
    }

    public class SubsiteCollection
    {
        /// <summary>
        /// The subsite whose URL is the longest leading path of url (Home when only "/" fits), the
        /// query, trailing slashes and case ignored; no actor applies.
        /// </summary>
        public Subsite GetSubsiteFromUrl(string url)
        {
            return (Subsite)Entity.SelectOne("[dbo].[spDB_AD_SubsiteSelectByUrl]", "@Url", url);
        }
    }

    public class DBSystem
    {
        private static readonly DBSystem _current = new DBSystem();
        private readonly SubsiteCollection _subsites = new SubsiteCollection();

        public static DBSystem Current
        {
            get { return _current; }
        }

        public static SystemValues Values
        {
            get { return new SystemValues(); }
        }

        public SubsiteCollection Subsites
        {
            get { return _subsites; }
        }

        public Subsite GetSubsiteByID(int id)
        {
            return (Subsite)Entity.SelectOne("[dbo].[spDB_AD_SubsiteSelectByID]", "@SubsiteID", id);
        }

        public Subsite GetSubsiteFromUrl(string url)
        {
            return _subsites.GetSubsiteFromUrl(url);
        }
    }

    public class SystemValues
    {
        public string Version
        {
            get
            {
                using (Database db = new Database())
                {
                    db.AddParameter("@Name", "Version");
                    return (string)db.ExecuteScalar("[dbo].[spDB_SystemValueSelect]");
                }
            }
        }
    }

    public class ThemeManager
    {
        public class Theme
        {
            public string Path { get; set; }
            public DateTime Modified { get; set; }

            /// <summary>
            /// The theme folder followed by its modification time, so a changed theme gets a new URL.
            /// </summary>
            public string PathWithModifiedDate
            {
                get { return Path + "/" + Modified.ToString("yyyyMMddHHmmss"); }
            }
        }

        public static Theme GetThemeForSubsite(int subsiteId)
        {
            using (Database db = new Database())
            {
                db.AddParameter("@SubsiteID", subsiteId);
                System.Data.DataTable table = db.ExecuteTable("[dbo].[spDB_AD_ThemeSelectBySubsite]", "Path", typeof(string), "Modified", typeof(DateTime));
                if (table.Rows.Count == 0)
                {
                    return null;
                }
                return new Theme { Path = (string)table.Rows[0]["Path"], Modified = (DateTime)table.Rows[0]["Modified"] };
            }
        }
    }

    public class CacheableKeyValuePair
    {
        public KeyValuePair<string, string> Pair { get; set; }

        public CacheableKeyValuePair(string key, string value)
        {
            Pair = new KeyValuePair<string, string>(key, value);
        }

        /// <summary>
        /// The stored pair, or null when the key has none.
        /// </summary>
        public static CacheableKeyValuePair GetPair(string key)
        {
            using (Database db = new Database())
            {
                db.AddParameter("@Key", key);
                System.Data.DataTable table = db.ExecuteTable("[dbo].[spDB_CacheablePairSelect]", "Value", typeof(string));
                return table.Rows.Count == 0 ? null : new CacheableKeyValuePair(key, table.Rows[0]["Value"] as string);
            }
        }

        public void Save()
        {
            using (Database db = new Database())
            {
                db.AddParameter("@Key", Pair.Key);
                db.AddParameter("@Value", Pair.Value);
                db.Execute("[dbo].[spDB_CacheablePairSave]");
            }
        }
    }

    public enum LicenseVerificationResult { Valid, NothingToLicense, InvalidBaseAssemblies, InvalidLicense, NoLicense, Expried, TooManyUsers, WrongMachine }

    public class SendResult
    {
        public bool Succeeded { get; set; }
    }

    public static class Email
    {
        /// <summary>
        /// Writes the message to the mail folder; fails when it has no recipient or cannot be
        /// written.
        /// </summary>
        public static SendResult SendMail(System.Web.Mail.MailMessage m)
        {
            if (string.IsNullOrEmpty(m.To))
            {
                return new SendResult { Succeeded = false };
            }
            try
            {
                string folder = ConfigurationManager.AppSettings["MelteTro.MailFolder"];
                if (string.IsNullOrEmpty(folder))
                {
                    folder = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ".run", "mail");
                }
                Directory.CreateDirectory(folder);
                StringBuilder sb = new StringBuilder();
                sb.Append("From: ").Append(m.From).Append("\r\n");
                sb.Append("To: ").Append(m.To).Append("\r\n");
                sb.Append("Date: ").Append(DateTime.Now.ToString("r")).Append("\r\n");
                sb.Append("Subject: ").Append(m.Subject).Append("\r\n\r\n");
                sb.Append(m.Body);
                System.IO.File.WriteAllText(System.IO.Path.Combine(folder, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + Guid.NewGuid().ToString("N") + ".eml"), sb.ToString());
                return new SendResult { Succeeded = true };
            }
            catch (Exception ex)
            {
                PageError.LogError(ex);
                return new SendResult { Succeeded = false };
            }
        }
    }
}

namespace MelteTro.Security
{
    /// <summary>
    /// The core's security namespace; 002 only imports it.
    /// </summary>
    internal static class SecurityNamespace
    {
    }
}

namespace iDAPIInternal
{
    /// <summary>
    /// A namespace the core provides; 002 only imports it.
    /// </summary>
    internal static class InternalNamespace
    {
    }
}
