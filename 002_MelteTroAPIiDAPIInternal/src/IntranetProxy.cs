/*
 * Exposes the platform to add-on applications through a serializable proxy whose constructor binds
 * it to one application, found from the folder above the given base directory, and tags it with a
 * fresh state identifier. Most load methods follow the same path: check arguments, write a line to
 * APILog.log, resolve the caller's IntranetUser to a platform actor by IntranetActorID, fetch the
 * object with that actor and wrap it in an Internal type. Serialized properties are read live from
 * the loaded application or from system values, and their setters discard input. UserSearch is the
 * only method that queries the database directly.
 */
using MelteTro.Core;
using MelteTro.FileSystem;
using System;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MelteTro.API;
using System.Data;
using System.Web.Mail;
using System.Text.RegularExpressions;
using System.IO;
using System.Web.SessionState;
using System.Security.Permissions;

namespace MelteTro.API.iDAPIInternal
{
	[DataContract(Name = "IntranetProxy", Namespace = "IntranetProxy")]
	public class IntranetProxy : MelteTro.API.IntranetProxy
	{
		/// <summary>
		/// Both paths are stored as passed to the constructor; only the base directory is used to
		/// locate the application.
		/// </summary>
		protected string _ApplicationPath;
		protected string _BaseDirectory;

		internal string ApplicationPath
		{
			get
			{
				return this._ApplicationPath;
			}
		}

		internal string BaseDirectory
		{
			get
			{
				return this._BaseDirectory;
			}
		}

		/// <summary>
		/// Stays null if the constructor's load fails; of the properties below, only
		/// SqlDatabaseConnectionString checks for that.
		/// </summary>
		protected InternalApplication _App; 
		/// <summary>
		/// Created on the first read of DataStore and reused for the life of this proxy.
		/// </summary>
		private InternalPersistedData _DataStore;

		#region Constructors 

		public IntranetProxy(string appPath, string baseDirectory)
		{
			// Every failure, including the null-argument checks, is caught and only logged, so the
			// constructor never throws and a failed load shows up later as unset fields.
			try
			{
				DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy Constructor appPath=" + appPath);
				if (appPath == null)
				{
					throw new ArgumentNullException("appPath");
				}

				if (baseDirectory == null)
				{
					throw new ArgumentNullException("baseDirectory");
				}

				_ApplicationPath = appPath;
				_BaseDirectory = baseDirectory;

				// The application is named by the base directory's parent folder: for
				// C:\Sites\Apps\Timesheet\bin the folder name is Timesheet.
				DirectoryInfo dirInfo = new DirectoryInfo(_BaseDirectory);
				string foldername = dirInfo.Parent.Name;
				_App = InternalApplication.Load(foldername, true);
				// A new Guid for each proxy instance, so two proxies for the same application
				// still carry distinct identifiers.
				this.Identifier = new StateIdentifier();
				this.Identifier.StateGuid = Guid.NewGuid();
				DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy Constructor");
			}
			catch (Exception exp)
			{
				DBSystemLog.WriteToLogFile(true, "APILog.log", "Exception caused in IntranetProxy Constructor= " + exp.ToString()); 
			}
		}
		#endregion

		#region Properties 

		/// <summary>
		/// This is the only required data member and the only one whose setter keeps its value, so
		/// it is the state that round-trips through serialization.
		/// </summary>
		[DataMember(IsRequired = true)]
		public override StateIdentifier Identifier
		{
			get;
			set;
		}

		[DataMember]
		public override MelteTro.API.ApplicationLicense License
		{
			get { return _App.License; }
			// This empty setter and the ones below discard any serialized value, so reads always
			// come from _App or DBSystem.Values.
			set { }
		}

		[DataMember]
		public override string ApplicationFolderName
		{
			get { return _App.FolderName; }
			set { }
		}

		[DataMember]
		public override string SqlDatabaseConnectionString
		{
			get
			{
				if (_App == null) return null;
				return _App.SqlDatabaseConnectionString;
			}
			set { ; }
		}

		[DataMember]
		public override string iDVersionNumber
		{
			get { return DBSystem.Values.Version; }
			set { }
		}

		[DataMember]
		public override PersistentData DataStore
		{
			get
			{
				if (_DataStore == null)
				{
					_DataStore = new InternalPersistedData(this);
				}
				return _DataStore;
			}
			set { }
		}
		#endregion

		#region Methods

		/// <summary>
		/// Returns a fixed string regardless of arg, so a caller can use the round trip to check
		/// that the endpoint answers.
		/// </summary>
		public override string TestStillAlive(string arg)
		{
			return "Yup";
		}

		/// <summary>
		/// Delegates straight to CMSDataLookup by key; SetCmsData refuses a null value, while
		/// GetCmsData passes on whatever the lookup returns for an unknown key.
		/// </summary>
		public override iDCMSData GetCmsData(Guid key)
		{
			return CMSDataLookup.Get(key);
		}

		public override void SetCmsData(Guid key, iDCMSData value)
		{
			if (value == null)
			{
				throw new ArgumentNullException("value");
			}

			CMSDataLookup.Set(key, value);
		}

		/// <summary>
		/// A new InternalSystemPages on each call; nothing is cached on the proxy.
		/// </summary>
		public override SystemPageReference LoadSystemPages()
		{
			return new InternalSystemPages();
		}

		public override IntranetEntity LoadSubsite(string url, IntranetUser user)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadSubsite url=" + url);
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			if (url == null)
			{
				throw new ArgumentNullException("url");
			}

			// Unlike LoadEntity, the actor lookup is left to InternalEntity.Load, which receives
			// the user itself.
			return InternalEntity.Load(url, user);
		}

		public override IntranetEntity LoadSubsite(int subsiteEntityLocationId, IntranetUser user)
		{
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadSubsite subsiteEntityLocationId=" + subsiteEntityLocationId);
			
			return InternalEntity.Load(subsiteEntityLocationId, user);
		}

		public override IntranetUser LoadUser(int actorId)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadUser actorId=" + actorId);
			return InternalUser.Load(actorId);
		}

		public override IntranetUser LoadUser(ref ProxiedContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadUser context=" + context.Request.RawUrl);
			// The context is passed by ref, so the redirect below uses whatever context
			// InternalUser.Load leaves in the variable.
			IntranetUser user = InternalUser.Load(ref context);
			if (user == null)
			{
				// With no signed-in user, the response is redirected to the login page for the
				// configured security type with the current path appended URL-encoded:
				// /apps/report.aspx?id=4 gives the login page followed by
				// ?ReturnURL=%2fapps%2freport.aspx%3fid%3d4.
				var loginURL = FrontEndSecurity.LoginPageForType(FrontEndSecurity.SecurityType);
				loginURL = loginURL + "?ReturnURL=" + System.Web.HttpUtility.UrlEncode(context.Request.PathAndQuery);

				DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadUser redirecting to loginURL from ID if user is not logged in " + loginURL);
				context.Response.Redirect(loginURL);

			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy LoadUser");
			// Whatever InternalUser.Load returned, null included, reaches the caller even after a
			// redirect.
			return user;
		}

		public override IntranetUser LoadUser(string username, string passwordHash)
		{
			if (username == null)
			{
				throw new ArgumentNullException("username");
			}

			if (passwordHash == null)
			{
				throw new ArgumentNullException("passwordHash");
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadUser username=" + username);
			// The credentials are passed on as given; this method does no hashing of its own.
			return InternalUser.Load(username, passwordHash);
		}

		public override bool SendEmail(IntranetUser from, string subject, string body, IntranetUser to)
		{
			if (from == null)
			{
				throw new ArgumentNullException("from");
			}

			if (to == null)
			{
				throw new ArgumentNullException("to");
			}

			if (subject == null)
			{
				throw new ArgumentNullException("subject");
			}

			if (body == null)
			{
				throw new ArgumentNullException("body");
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy SendEmail from=" + from.EmailAddress);
			// Builds a System.Web.Mail message from the two users' addresses and returns
			// Email.SendMail's Succeeded flag; all four arguments must be non-null, but empty
			// strings pass.
			return Email.SendMail(new MailMessage
				{
					From = from.EmailAddress,
					To = to.EmailAddress,
					Subject = subject,
					Body = body
				}).Succeeded;
		}

		public override string GetThemePath(int subsiteEntityLocationId, IntranetUser user)
		{
			// Callers see ArgumentNullException, with the name User, Actor or Site, both for a
			// null user and for an actor or subsite that cannot be loaded.
			if (user == null)
			{
				throw new ArgumentNullException("User");
			}

			global::IGenericActor actor = UtilityFunctions.GetGenericActorByID(user.IntranetActorID);
			if (actor == null)
			{
				throw new ArgumentNullException("Actor");
			}

			// The lookup runs with the user's actor, and any result that is not a Subsite ends in
			// the Site exception.
			Subsite subsite = ApplicationIDFS.GetGroupFromId(subsiteEntityLocationId, typeof(Subsite), false, actor).GetDataForReadOrEdit() as Subsite;
			if (subsite == null)
			{
				throw new ArgumentNullException("Site");
			}

			MelteTro.Core.ThemeManager.Theme theme = ThemeManager.GetThemeForSubsite(subsite.SubsiteID);

			// For subsite 12 the result is the theme's PathWithModifiedDate followed by
			// /style.aspx?aid=-1&sid=12.
			return (theme.PathWithModifiedDate + "/style.aspx?aid=-1&sid=" + subsite.SubsiteID.ToString());
		}

		public override IntranetEntity LoadEntity(int id, IntranetUser user)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadEntity id=" + id);

			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			global::IGenericActor actor = UtilityFunctions.GetGenericActorByID(user.IntranetActorID);
			// Unlike GetThemePath, a missing actor here raises InvalidOperationException carrying
			// the actor id.
			if (actor == null)
			{
				throw new InvalidOperationException("Unable to load Actor from ActorId: " + user.IntranetActorID);
			}

			Entity entity = ApplicationIDFS.GetEntityFromId(id , actor);

			// When EntityAvailable reports false the caller gets null rather than an exception,
			// and the finish line is not logged.
			if (InternalEntity.EntityAvailable(entity) == false) return null;
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy LoadEntity");
			return new InternalEntity(entity, actor.ActorID);
		}

		/// <summary>
		/// Same steps as LoadEntity by id, with the entity resolved from its URL; url is passed on
		/// without a null check.
		/// </summary>
		public override IntranetEntity LoadEntity(string url, IntranetUser user)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy LoadEntity url=" + url);
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			global::IGenericActor actor = UtilityFunctions.GetGenericActorByID(user.IntranetActorID);
			if (actor == null)
			{
				throw new InvalidOperationException("Unable to load Actor from ActorId: " + user.IntranetActorID);
			}

			Entity entity = ApplicationIDFS.GetEntityFromUrl(url, actor);

			if (InternalEntity.EntityAvailable(entity) == false) return null;
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy LoadEntity");
			return new InternalEntity(entity, actor.ActorID);
		}

		public override List<IntranetSecurityLevel> ListSecurityLevels()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy ListSecurityLevels" );
			DataView roles = MelteTro.Core.FrontEndSecurity.GetAvailableRoles();
			List<IntranetSecurityLevel> internalRoles = new List<IntranetSecurityLevel>();

			// Walks the view's underlying table, so rows come in table order and any filter or
			// sort set on the DataView is not applied; each row becomes an InternalSecurityRole.
			foreach (DataRow row in roles.Table.Rows)
			{
				DBSystemLog.WriteToLogFile(true, "APILog.log", "IntranetProxy ListSecurityLevels Roles roleid= " + row["RoleID"]);
				internalRoles.Add(new InternalSecurityRole(row));
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy ListSecurityLevels");
			return internalRoles;
		}

		public override IntranetEntity FindSubsite(string url, IntranetUser user)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy FindSubsite url=" + url);
			if (user == null)
			{
				throw new ArgumentNullException("user");
			}

			if (url == null)
			{
				throw new ArgumentNullException("url");
			}

			// Same checks as LoadSubsite by URL, but the resolution is left to
			// InternalEntity.FindSubsiteInUrl.
			return InternalEntity.FindSubsiteInUrl(url, user);
		}

		public override List<IntranetUser> UserSearch(string searchString, IntranetUserSearchOptions searchOptions)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy UserSearch searchString=" + searchString);

			if (searchString == null) 
			{
				throw new ArgumentNullException("searchString");
			}

			//Clean up the string before searching
			searchString = Regex.Replace(searchString.Trim(), @"(\s){2,}", " "); //Get rid of excessive whitespace
			// Order matters: a literal % is bracketed first so it matches itself, then * becomes
			// the % wildcard, then quotes are doubled. Example: "  50%  off*" trims and collapses
			// to "50% off*" and becomes "50[%] off%". A single tab between words stays, since only
			// runs of two or more whitespace characters are replaced.
			string sanitizedSearchString = searchString.Replace("%", "[%]").Replace("*", "%").Replace("'", "''"); //Escape the inital string since we are going to change it
							
			List<int> userIDs = new List<int>();
			// Uses the system connection string from Database, not the application's
			// SqlDatabaseConnectionString.
			using (System.Data.SqlClient.SqlConnection conn = new System.Data.SqlClient.SqlConnection(Database.DatabaseConnectionString))
			{
				conn.Open();
				using (System.Data.SqlClient.SqlCommand cmd = new System.Data.SqlClient.SqlCommand("spDB_AD_SearchUserByCriteria", conn))
				{
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.AddWithValue("@searchStr", sanitizedSearchString);
					// The options enum is sent as its integer value.
					cmd.Parameters.AddWithValue("@searchOptions", (int)searchOptions);

					using (System.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
					{
						while (reader.Read())
						{
							// Only actor ids are collected while the reader is open; profiles are
							// loaded after the connection closes, one lookup per hit, in the order
							// the procedure returned them.
							userIDs.Add((int)reader["FrontEndActorID"]);
						}
					}
				}
			}

			List<IntranetUser> retList = new List<IntranetUser>();
			foreach(int userID in userIDs)
			{
				// The method takes no user, and each profile comes from the unsecured lookup by
				// actor id.
				MelteTro.Core.Profile profileToPass = MelteTro.Core.Profile.GetProfileForActorIDUnsecured(userID);
				retList.Add(new InternalUser(profileToPass));
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy UserSearch");
			return retList;
		}

		public override List<IntranetUserGroup> ListUserGroups()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy ListUserGroups" );
			DataView allUserGroups = MelteTro.Core.FrontEndUserGroup.GetUserGroups();

			List<IntranetUserGroup> userGroups = new List<IntranetUserGroup>();
			// Same pattern as ListSecurityLevels: every row of the underlying table becomes an
			// InternalUserGroup; no finish line is logged.
			foreach (DataRow userGroup in allUserGroups.Table.Rows)
			{
				userGroups.Add(new InternalUserGroup(userGroup));
			}

			return userGroups;
		}

		public override List<IntranetEntity> ListSubsites(IntranetUser user)
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started IntranetProxy ListSubsites");
			// A null user is reported here as InvalidOperationException, not
			// ArgumentNullException.
			if (user == null)
			{
				throw new InvalidOperationException("The user in null (Nothing in Visual Basic)");
			}

			global::IGenericActor actor = UtilityFunctions.GetGenericActorByID(user.IntranetActorID);
			if (actor == null)
			{
				throw new InvalidOperationException("Unable to load Actor from ActorId: " + user.IntranetActorID);
			}

			// Collects every Subsite object in the hierarchy, fetched with the user's actor.
			GenericCollection col = ApplicationIDFS.GetAllObjectsInHierarchy(typeof(Subsite), actor);

			List<IntranetEntity> subsites = new List<IntranetEntity>();
			foreach (Subsite subsite in col)
			{
				// Skips the subsite whose URL is idnonsubsite and any project space; the
				// non-short-circuit & evaluates both tests, which only read properties.
				if (subsite.URL != "idnonsubsite" & subsite.IsProjectSpace == false)
				{
					subsites.Add(new InternalEntity(subsite, actor.ActorID));
				}
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished IntranetProxy ListSubsites");
			return subsites;
		}
		#endregion
	}
}
