/*
 * Builds name-keyed maps of add-on apps from two sources: the subfolders of the API install path
 * on disk, and the folder names the database returns for this server. Each folder goes through
 * InternalApplication.Load. Folders it cannot load are dropped from the disk list but kept as
 * placeholders from the database. ListApplications merges both maps and keeps the database entry
 * when a folder name appears in both.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Web;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
	public class ApplicationList
	{
		/// <summary>
		/// List all applications that can be loaded from the API install folder on the file system
		/// </summary>
		public static Dictionary<string, InternalApplication> ListApplicationsFileSystem()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started APIInstaller ListApplicationsFileSystem");

			var alist = new Dictionary<string, InternalApplication>(StringComparer.OrdinalIgnoreCase);

			// List all Applications on the file system
			string _subdir = InternalApplication.PhysicalApiInstallPath;
			// Throws if the install path is missing. Each subfolder name is tried as an app, and
			// folders that Load returns null for are skipped, as are later duplicates under the
			// case-insensitive key.
			var subdirectoryEntries = Directory.GetDirectories(_subdir);
			foreach (string subdirectory in subdirectoryEntries)
			{
				DirectoryInfo _dirInfo = new DirectoryInfo(subdirectory);

				if (Directory.Exists(subdirectory))
				{
					var app = InternalApplication.Load(_dirInfo.Name, false);
					if (app != null && !alist.ContainsKey(app.FolderName))
						alist.Add(app.FolderName, app);
				}
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished APIInstaller ListApplicationsFileSystem");
			return alist;
		}

		/// <summary>
		/// List all Applications for the current environment that are linked to in the database
		/// </summary>
		public static Dictionary<string, InternalApplication> ListApplicationsDatabase()
		{
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Started APIInstaller ListApplicationsDatabase");

			var alist = new Dictionary<string, InternalApplication>(StringComparer.OrdinalIgnoreCase);
			using (SqlConnection _connection = new SqlConnection(Database.DatabaseConnectionString ))
			{
				_connection.Open();

				using (SqlCommand _cmd = new SqlCommand("[API].[iD_API_Application_List]", _connection))
				{
					_cmd.Parameters.AddWithValue("@ServerName", Environment.MachineName);
					_cmd.CommandType = System.Data.CommandType.StoredProcedure;

					using (var _dataReader = _cmd.ExecuteReader())
					{
						while (_dataReader.Read())
						{
							// A NULL Folder column makes this cast throw, and empty names are
							// skipped.
							string _folder = (string) _dataReader["Folder"];
							if (_folder != string.Empty)
							{
								var app = InternalApplication.Load(_folder, false);
								
								if (app != null && !alist.ContainsKey(_folder))
									alist.Add(app.FolderName, app);
							
								else if (app == null && !alist.ContainsKey(_folder) && _folder != string.Empty)
								{
									// A folder linked in the database but not loadable from disk
									// gets a placeholder whose text fields read Does Not Exist, so
									// it still shows in the list.
									app = new InternalApplication("Does Not Exist", "Does Not Exist", "Does Not Exist", _folder,
										"Does Not Exist");
									alist.Add(_folder, app);
								}
							}
						}
					}
				}
			}
			DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished APIInstaller ListApplicationsDatabase");
			return alist;
		}

		public static Dictionary<string, InternalApplication> ListApplications()
		{
			var listDatabase = ListApplicationsDatabase();
			var listFileSystem = ListApplicationsFileSystem();
			// Database entries come first in the Concat, so First() keeps them on a key clash; a
			// folder CRM in both lists, in any letter case, yields the database's instance. GroupBy
			// ignores case like the two source maps; the returned dictionary uses the default
			// case-sensitive comparer.
			return listDatabase.Concat( listFileSystem).GroupBy(d => d.Key, StringComparer.OrdinalIgnoreCase).ToDictionary(d => d.Key, d => d.First().Value);
		}
	}
}
