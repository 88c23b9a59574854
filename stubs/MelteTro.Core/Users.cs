/*
 * Stand-in for the main intranet site's core (MelteTro.Core): front-end users and their sign-in.
 * Profiles, groups and roles are read from the database through the core's procedures. The
 * sign-in cookie is plain: its value is the signed-in user's actor id. Passwords are stored
 * encrypted (AES, base64 of IV and cipher text) and Cryptography.Decrypt gives them back.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Xml;

/// <summary>
/// A security principal of the core: a user that entities are checked against.
/// </summary>
public interface IGenericActor
{
    int ActorID { get; }
    string FullName { get; }
}

namespace MelteTro.Core
{
    public class Profile : IGenericActor
    {
        /// <summary>
        /// The actor id of the anonymous (not signed-in) user.
        /// </summary>
        internal const int AnonymousActorID = 0;

        public int ActorID { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// The user's password in plain text, decrypted from the stored value.
        /// </summary>
        public string Password { get; set; }
        public string GivenName { get; set; }
        public string Surname { get; set; }
        public string Email { get; set; }
        public bool IsAdmin { get; set; }

        public string FullName
        {
            get { return (GivenName + " " + Surname).Trim(); }
        }

        public static Profile GetProfileForActorIDUnsecured(int actorId)
        {
            DataTable table;
            using (Database db = new Database())
            {
                db.AddParameter("@ActorID", actorId);
                table = db.ExecuteTable("[dbo].[spDB_FE_ProfileSelectByActorID]", "FrontEndActorID", typeof(int), "Username", typeof(string),
                    "Password", typeof(string), "GivenName", typeof(string), "Surname", typeof(string), "Email", typeof(string), "IsAdmin", typeof(bool));
            }
            if (table.Rows.Count == 0)
            {
                return null;
            }
            DataRow row = table.Rows[0];
            string password = row["Password"] as string;
            return new Profile
            {
                ActorID = (int)row["FrontEndActorID"],
                Username = row["Username"] as string,
                Password = string.IsNullOrEmpty(password) ? password : Cryptography.Decrypt(password),
                GivenName = row["GivenName"] as string,
                Surname = row["Surname"] as string,
                Email = row["Email"] as string,
                IsAdmin = (bool)row["IsAdmin"]
            };
        }

        public static Profile AnonymousUser()
        {
            return GetProfileForActorIDUnsecured(AnonymousActorID);
        }

        /// <summary>
        /// Users whose fields equal every non-empty argument (case-insensitive); rows hold the
        /// encrypted Password, ObjectGUIDStr and FrontEndActorID.
        /// </summary>
        public static DataTable UserDBSearch(string givenName, string surname, string username, string email, string phone, string department)
        {
            using (Database db = new Database())
            {
                db.AddParameter("@GivenName", givenName);
                db.AddParameter("@Surname", surname);
                db.AddParameter("@Username", username);
                db.AddParameter("@Email", email);
                db.AddParameter("@Phone", phone);
                db.AddParameter("@Department", department);
                return db.ExecuteTable("[dbo].[spDB_FE_UserDBSearch]", "FrontEndActorID", typeof(int), "Username", typeof(string),
                    "Password", typeof(string), "ObjectGUIDStr", typeof(string));
            }
        }

        /// <summary>
        /// The groups the user belongs to (ID, Name); all groups when no user is given.
        /// </summary>
        public static DataView GetUserGroups(int? frontEndUserId)
        {
            using (Database db = new Database())
            {
                db.AddParameter("@FrontEndUserID", frontEndUserId);
                return db.ExecuteTable("[dbo].[spDB_FE_UserGroupsSelectByUser]", "ID", typeof(int), "Name", typeof(string)).DefaultView;
            }
        }
    }

    public class FrontEndUserGroup
    {
        public int UserGroupID { get; set; }
        public string Name { get; set; }

        public static DataView GetUserGroups()
        {
            return Profile.GetUserGroups(null);
        }

        /// <summary>
        /// The members of a group (FrontEndActorID).
        /// </summary>
        public static DataView GetUserList(int groupId)
        {
            using (Database db = new Database())
            {
                db.AddParameter("@UserGroupID", groupId);
                return db.ExecuteTable("[dbo].[spDB_FE_UserGroupMembers]", "FrontEndActorID", typeof(int)).DefaultView;
            }
        }
    }

    public enum SecurityTypes { Forms, Windows }

    public static class FrontEndSecurity
    {
        public static string FEUserCookieName
        {
            get { return "MelteTroFEUser"; }
        }

        /// <summary>
        /// From appSetting MelteTro.SecurityType (Forms when unset).
        /// </summary>
        public static SecurityTypes SecurityType
        {
            get
            {
                string setting = ConfigurationManager.AppSettings["MelteTro.SecurityType"];
                return string.IsNullOrEmpty(setting) ? SecurityTypes.Forms : (SecurityTypes)Enum.Parse(typeof(SecurityTypes), setting, true);
            }
        }

        public static string LoginPageForType(SecurityTypes type)
        {
            return type == SecurityTypes.Windows ? "/winlogin.aspx" : "/login.aspx";
        }

        /// <summary>
        /// Reads the actor id from the sign-in cookie. A known user's cookie is renewed for 20
        /// minutes; any other cookie is expired and the anonymous user's id is returned.
        /// </summary>
        public static int GetLoggedInUserID(ref HttpCookie cookie)
        {
            int actorId;
            if (int.TryParse(cookie.Value, out actorId) && actorId != Profile.AnonymousActorID && Profile.GetProfileForActorIDUnsecured(actorId) != null)
            {
                cookie.Expires = DateTime.Now.AddMinutes(20);
                return actorId;
            }
            cookie.Value = string.Empty;
            cookie.Expires = DateTime.Now.AddDays(-1);
            return Profile.AnonymousActorID;
        }

        /// <summary>
        /// Security roles: Label, RoleID and the Permission bit set.
        /// </summary>
        public static DataView GetAvailableRoles()
        {
            using (Database db = new Database())
            {
                return db.ExecuteTable("[dbo].[spDB_FE_RolesSelectAll]", "Label", typeof(string), "RoleID", typeof(int), "Permission", typeof(long)).DefaultView;
            }
        }
    }

    public static class Cryptography
    {
        private static byte[] Key
        {
            get { return SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes("MelteTro.Core stand-in")); }
        }

        public static string Decrypt(string s)
        {
            byte[] data = Convert.FromBase64String(s);
            using (Aes aes = Aes.Create())
            {
                aes.Key = Key;
                byte[] iv = new byte[16];
                Array.Copy(data, iv, 16);
                aes.IV = iv;
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                {
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(data, 16, data.Length - 16));
                }
            }
        }
    }

    public static class Licensing
    {
        /// <summary>
        /// Number of active front-end users, the anonymous user and admins not counted.
        /// </summary>
        public static int FrontEndUserCount()
        {
            using (Database db = new Database())
            {
                return Convert.ToInt32(db.ExecuteScalar("[dbo].[spDB_FE_UserCount]"));
            }
        }
    }

    public static class UtilityFunctions
    {
        public static IGenericActor GetGenericActorByID(int actorId)
        {
            return Profile.GetProfileForActorIDUnsecured(actorId);
        }

        /// <summary>
        /// The data contract XML of the object, without an XML declaration.
        /// </summary>
        public static string XMLSerializeData(object o)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                new DataContractSerializer(o.GetType()).WriteObject(writer, o);
            }
            return sb.ToString();
        }
    }

    public class CustomFrontPage : System.Web.UI.Page
    {
    }

    public class CustomFrontPageControl : System.Web.UI.UserControl
    {
        /// <summary>
        /// The user signed in by the request's cookie, or the anonymous user.
        /// </summary>
        protected Profile zCurrentUser
        {
            get
            {
                HttpCookie cookie = Request.Cookies[FrontEndSecurity.FEUserCookieName];
                if (cookie == null)
                {
                    return Profile.AnonymousUser();
                }
                int actorId = FrontEndSecurity.GetLoggedInUserID(ref cookie);
                Response.Cookies.Add(cookie);
                return Profile.GetProfileForActorIDUnsecured(actorId);
            }
        }
    }
}
