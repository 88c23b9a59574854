/*
 * Builds serializable user objects from front-end profiles. A user can be found by actor ID, by
 * username and password hash, or by the security cookie on a plain or proxied HTTP request. Each
 * route ends in a profile lookup that is wrapped by the internal constructor, which copies the
 * profile's fields and gives the user a new state GUID. ListGroups turns the user's group rows
 * into group objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Web;

using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    [DataContract(Name = "IntranetUser", Namespace = "IntranetUser")]
    public class InternalUser : IntranetUser
    {
        [DataMember(IsRequired = true)]
        public override Guid IntranetContextGuid
        {
            get;
            set;
        }
        [DataMember(IsRequired = true)]
        public override StateIdentifier Identifier
        {
            get;
            set;
        }
        [DataMember]
        public override int IntranetActorID
        {
            get;
            set;
        }
        [DataMember]
        public override int IntranetFrontEndUserID
        {
            get;
            set;
        }
        [DataMember]
        public override string GivenName
        {
            get;
            set;
        }
        [DataMember]
        public override string Surname
        {
            get;
            set;
        }
        [DataMember]
        public override string EmailAddress
        {
            get;
            set;
        }
        [DataMember]
        public override string PasswordHash
        {
            get;
            set;
        }
        [DataMember]
        public override string Username
        {
            get;
            set;
        }
        /// <summary>
        /// Name of the front-end user cookie that both cookie-based Load overloads look up in the
        /// request.
        /// </summary>
        private static string SecurityCookieName
        {
            get
            {
                return FrontEndSecurity.FEUserCookieName;
            }
        }
        internal InternalUser(Profile frontEndUser)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser Constructor frontEndUser=" + frontEndUser?.ActorID.ToString() ?? "Null");

            if (frontEndUser == null)
            {
                throw new ArgumentNullException("frontEndUser");
            }
            // The anonymous user gets no password hash, so PasswordHash stays null for that
            // profile. For every other user it is the SHA-1 of the profile's password.
            if (frontEndUser.ActorID != Profile.AnonymousUser().ActorID)
                this.PasswordHash = Hashing.CalculateSHA1(frontEndUser.Password);
            this.Identifier = new StateIdentifier();
            // A fresh GUID is generated on every construction, so two objects built for the same
            // user have different identifiers.
            this.Identifier.StateGuid = Guid.NewGuid();
            this.IntranetFrontEndUserID = frontEndUser.ActorID;
            this.IntranetActorID = frontEndUser.ActorID;
            this.GivenName = frontEndUser.GivenName;
            this.Surname = frontEndUser.Surname;
            this.EmailAddress = frontEndUser.Email;
            this.Username = frontEndUser.Username;
        }

        /// <summary>
        /// Returns null for an unknown actor, and also for an administrator profile, so admins
        /// cannot be loaded through this route. Otherwise the profile is loaded again by its own
        /// ActorID and wrapped.
        /// </summary>
        public static InternalUser Load(int actorId)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser Load actorId=" + actorId.ToString() ?? "Null");

            Profile profileFromActorId = Profile.GetProfileForActorIDUnsecured(actorId);

            if (profileFromActorId == null || profileFromActorId.IsAdmin)
            {
                DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser Load. Did not find internal user based on actor id");
                return null;
            }
            Profile profileForActorIDUnsecured = Profile.GetProfileForActorIDUnsecured(profileFromActorId.ActorID);
            if (profileForActorIDUnsecured != null)
            {
                DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser Load Found internal user based on actor id");
                return new InternalUser(profileForActorIDUnsecured);
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser Load. Did not find internal user based on actor id");
            return null;
        }

        public static InternalUser Load(string username, string passwordHash)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser Load username=" + (username ?? "Null"));

            int userIdByCredentials = GetUserIdByCredentials(username, passwordHash);
            // int.MinValue is the sentinel for no matching credentials.
            if (userIdByCredentials == int.MinValue)
            {
                return null;
            }
            return InternalUser.LoadFromFrontEndUser(userIdByCredentials);
        }
        private static InternalUser LoadFromFrontEndUser(int frontEndUserId)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser LoadFromFrontEndUser frontEndUserId=" + frontEndUserId.ToString() ?? "Null");

            Profile profileForActorIDUnsecured = Profile.GetProfileForActorIDUnsecured(frontEndUserId);
            if (profileForActorIDUnsecured != null)
            {
                InternalUser iuser = new InternalUser(profileForActorIDUnsecured);
                DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser LoadFromFrontEndUser found Internal User=" + (iuser.GivenName ?? "Null"));
                return iuser;
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser LoadFromFrontEndUser. Did not find Internal User");
            return null;
        }
        public static InternalUser Load(HttpContext context)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser Load context=" + context?.Application.ToString() ?? "Null");

            if (context == null)
            {
                throw new ArgumentNullException("context");
            }
            // Without the cookie the request counts as not logged in and null is returned.
            HttpCookie httpCookie = context.Request.Cookies[InternalUser.SecurityCookieName];
            if (httpCookie != null)
            {
                // The cookie is passed by reference and then added to the response. Whatever the
                // security call leaves in the variable is sent back to the client.
                int loggedInUserID = FrontEndSecurity.GetLoggedInUserID(ref httpCookie);
                context.Response.Cookies.Add(httpCookie);
                return InternalUser.LoadFromFrontEndUser(loggedInUserID);
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser Constructor user is null");
            return null;
        }
        /// <summary>
        /// Does the same as the HttpContext overload, but on a proxied context. The possibly
        /// updated cookie is written back into the proxied response's cookie map under its own
        /// name.
        /// </summary>
        public static InternalUser Load(ref ProxiedContext context)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser Load ProxiedContext=" + context.Request.RawUrl.ToString() ?? "Null");

            ProxiedCookie proxiedCookie = null;
            if (context.Request.Cookies.TryGetValue(InternalUser.SecurityCookieName, out proxiedCookie))
            {
                HttpCookie cookie = proxiedCookie.Cookie;
                int loggedInUserID = FrontEndSecurity.GetLoggedInUserID(ref cookie);
                context.Response.Cookies[cookie.Name] = new ProxiedCookie(cookie);
                return InternalUser.LoadFromFrontEndUser(loggedInUserID);
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser Load Internaluser is null");
            return null;
        }
        public static int GetUserIdByCredentials(string username, string passwordHash)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser GetUserIdByCredentials username=" + (username ?? "Null"));

            // An empty or null username or hash throws before any search, instead of returning the
            // sentinel.
            if (string.IsNullOrEmpty(username) || string.IsNullOrEmpty(passwordHash))
            {
                throw new ArgumentException("Neither username, nor password may be null or empty");
            }
            DataTable dataTable = Profile.UserDBSearch(string.Empty, string.Empty, username, string.Empty, string.Empty, string.Empty);
            int userId = int.MinValue;
            // Every row the username search returns is checked, and a later match overwrites an
            // earlier one, so the last matching row decides the ID. A row matches when the hash
            // equals either the SHA-1 of its decrypted password or the SHA-1 of its ObjectGUIDStr
            // text.
            foreach (DataRow dataRow in dataTable.Rows)
            {
                string password = Cryptography.Decrypt(dataRow["Password"].ToString());
                string hash = Hashing.CalculateSHA1(password);
                if (hash == passwordHash)
                {
                    userId = (int)dataRow["FrontEndActorID"];
                }
                hash = Hashing.CalculateSHA1(dataRow["ObjectGUIDStr"].ToString());
                if (hash == passwordHash)
                {
                    userId = (int)dataRow["FrontEndActorID"];
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUser GetUserIdByCredentials userid=" + userId.ToString() ?? "Null");
            return userId;
        }
        public override List<IntranetUserGroup> ListGroups()
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUser ListGroups");

            // The groups come from the front-end user ID and are read from the table behind the
            // returned view, one group object per row.
            DataView userGroups = Profile.GetUserGroups(this.IntranetFrontEndUserID);
            List<IntranetUserGroup> list = new List<IntranetUserGroup>();
            foreach (DataRow dataRow in userGroups.Table.Rows)
            {
                list.Add(new InternalUserGroup(dataRow));
            }
            return list;
        }
    }
}
