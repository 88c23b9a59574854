/*
 * Maps an entity type name to its alias through a dictionary that is filled once, on first use,
 * from the iD_FileSystem_EntityTypes stored procedure. Every later caller in the process shares
 * that dictionary. GetAlias rejects null or empty names, then returns the alias, or null when the
 * name is unknown.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using MelteTro.Core;
using MelteTro.API.Exceptions;

namespace MelteTro.API.iDAPIInternal
{
    internal static class TypeAliasLookup
    {
        /// <summary>
        /// Used only as the lock object that guards the one-time load.
        /// </summary>
        private static string _locker = "";

        private static Dictionary<string, string> _lookup;

        public static string GetAlias(string typeName)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started TypeAliasLookup GetAlias typeName= " + typeName ?? "Null");
            if (typeName == null)
            {
                throw new APIArgumentNullException("typeName");
            }

            if (typeName == string.Empty)
            {
                throw new APIArgumentNullException("typeName");
            }

            // Checked once without the lock and again inside it, so only the first thread to take
            // the lock runs the query.
            if (_lookup == null)
            {
                lock (_locker)
                {
                    if (_lookup == null)
                    {
                        Dictionary<string, string> lookup = new Dictionary<string, string>();
                        using (SqlConnection conn = new SqlConnection(Database.DatabaseConnectionString))
                        {
                            conn.Open();
                            using (SqlCommand getAll = new SqlCommand("iD_FileSystem_EntityTypes",
                                                                      conn))
                            {
                                getAll.CommandType = System.Data.CommandType.StoredProcedure;
                                using (SqlDataReader classNameReader = getAll.ExecuteReader())
                                {
                                    while (classNameReader.Read())
                                    {
                                        // ObjectType keys must be unique: a repeated one makes Add
                                        // throw, _lookup stays null, and the next call retries the
                                        // load.
                                        lookup.Add(classNameReader["ObjectType"].ToString(),
                                                   classNameReader["Alias"].ToString());

                                    }
                                }
                            }
                        }
                        // The dictionary is published only once it is complete, so readers outside
                        // the lock never see it half filled.
                        _lookup = lookup;
                    }
                }
            }
            string alias = null;

            // Uses the default case-sensitive string comparison; a name that is not found leaves
            // alias null.
            _lookup.TryGetValue(typeName, out alias);
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished TypeAliasLookup GetAlias alias= " + alias ?? "Null"); 
            return alias;
        }

    }
}
