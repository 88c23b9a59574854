/*
 * Stores byte arrays under string keys per application folder in the database, through stored
 * procedures for listing, storing, retrieving and deleting. Every call scopes its query by the
 * proxy's ApplicationFolderName. An in-memory key list mirrors the keys that exist. The
 * constructor fills that list, Store adds to it on success and Delete removes from it on success.
 * ContainsKey answers from the list alone, so it reflects only changes made through this instance
 * since the list was loaded. The string form of Retrieve decodes the stored bytes as UTF-8 on top
 * of the byte form.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;
using System.Transactions;

using MelteTro.Core;
using DeployLX.Licensing.v5;
using System.Data.SqlClient;
using System.Text;

namespace MelteTro.API.iDAPIInternal
{
    [DataContract(Name = "PersistentData", Namespace = "PersistentData")]
    public class InternalPersistedData : PersistentData
    {
        /// <summary>
        /// The state GUID is copied from the proxy in the constructor, so this object shares the
        /// proxy's identity and does not get its own.
        /// </summary>
        [DataMember(IsRequired = true)]
        public override StateIdentifier Identifier
        {
            get;
            set;
        }

        /// <summary>
        /// Supplies the folder name that scopes every query in this class.
        /// </summary>
        IntranetProxy _Proxy;
        /// <summary>
        /// Cache of the lookup keys for the folder. KeyCollection hands out this same list
        /// instance, not a copy.
        /// </summary>
        List<string> _keyList = new List<string>();

        internal InternalPersistedData(IntranetProxy proxy)
        {

            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalPersistedData Constructor Proxy=" + proxy.ApplicationFolderName ?? "Null");

            this._Proxy = proxy;
            this.Identifier = new StateIdentifier();
            this.Identifier.StateGuid = proxy.Identifier.StateGuid;

            // The field initializer has just created an empty list, so construction always loads
            // the keys from the database here.
            if (_keyList.Count == 0)
            {
                PopulateKeyList();
            }
        }

        /// <summary>
        /// Appends each LookupKey row that the keys procedure returns for the folder. It does not
        /// clear the list first, so it is only called while the list is empty.
        /// </summary>
        private void PopulateKeyList()
        {
            
            string folder = _Proxy.ApplicationFolderName;
            using (SqlConnection connection = new SqlConnection(Database.DatabaseConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("[API].[iD_API_PersistentData_Keys]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Folder", folder);

                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            _keyList.Add(reader["LookupKey"].ToString());
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When the list is empty it queries the database again. A folder with no keys therefore
        /// costs one database round trip on every call. The same happens after Delete removes the
        /// last cached key, and in that case the list is refilled from the database.
        /// </summary>
        public override List<string> KeyCollection()
        {
            if (_keyList.Count == 0)
            {
                PopulateKeyList();
            }
            return _keyList;
        }        

        public override void Store(string key, byte[] value)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalPersistedData Store(string,byte[]) lookupKey=" + (key ?? "Null") + " data=" + value?.ToString() ?? "Null");

            // The value is checked before the key, so a call where both are null reports the data
            // argument.
            if (value == null)
            {
                throw new ArgumentNullException("data", "You must provide a non-null value for data.");
            }

            if (key == null)
            {
                throw new ArgumentNullException("lookupKey", "You must provide a non-null value for lookupKey.");
            }
            
            string folder = _Proxy.ApplicationFolderName;
            using (SqlConnection connection = new SqlConnection(Database.DatabaseConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand("[API].[iD_API_PersistentData_Store]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Folder", folder);
                    command.Parameters.AddWithValue("@LookupKey", key);
                    command.Parameters.AddWithValue("@Data", value);
                    // The procedure is expected to return one row, with an integer status in
                    // column 0 and a message in column 1. A negative status means failure.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int responseCode = reader.GetInt32(0);
                            string responseMessage = reader.GetString(1);

                            // A negative status is logged to the API log and to the page error
                            // log, and is then thrown. The key cache is left unchanged, because
                            // the key is only added on success.
                            if (responseCode < 0)
                            {
                                DBSystemLog.WriteToLogFile(true, "APILog.log", "InternalPersistedData Store(string,byte[]) Exception Unable to store data, the database returned an error: " + responseMessage);
                                PageError.LogError(new InvalidOperationException("Unable to store data, the database returned an error: " + responseMessage));
                                throw new InvalidOperationException("Unable to store data, the database returned an error: " + responseMessage);
                            }
                            else
                            {
                                // The Contains check keeps the cache free of duplicates when an
                                // existing key is overwritten.
                                if (!_keyList.Contains(key))
                                    _keyList.Add(key);
                            }
                        }
                        else
                        {
                            // Getting no status row at all is treated as a failure, with the same
                            // logging and exception as a negative status.
                            DBSystemLog.WriteToLogFile(true, "APILog.log", "InternalPersistedData Store(string,byte[]) Exception Unable to store data, no response was received from the database");
                            PageError.LogError(new InvalidOperationException("Unable to store data, no response was received from the database"));

                            throw new InvalidOperationException("Unable to store data, no response was received from the database");
                        }
                    }
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalPersistedData Store(string,byte[]) lookupKey=" + (key ?? "Null") + " data=" + value.ToString() ?? "Null");
        }

        /// <summary>
        /// Delegates to the byte overload. A missing key yields an empty string rather than null,
        /// so a missing key cannot be told apart from a stored empty value.
        /// </summary>
        public override void Retrieve(string key, out string value)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalPersistedData Retrieve(string, ref string) lookupKey=" + key ?? "Null");
            byte[] data = null;
            this.Retrieve(key, out data);
            if (data == null)
            {
                value = "";
            }
            else
            {
                // The bytes are decoded as UTF-8, so string data must have been stored as UTF-8
                // bytes to round-trip.
                System.Text.UTF8Encoding encoding = new System.Text.UTF8Encoding();
                value = encoding.GetString(data);
            }

            DBSystemLog.WriteToLogFile(true, "APILog.log", "Ended InternalPersistedData Retrieve(string, ref string) lookupKey=" + key ?? "Null");
        }
        public override void Retrieve(string key, out byte[] value)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalPersistedData Retrieve(string, ref byte[]) lookupKey=" + key ?? "Null");
            // Stays null when the procedure returns no row, which tells the caller the key is
            // missing.
            value = null;

            using (SqlConnection connection = new SqlConnection(Database.DatabaseConnectionString))
            {
                connection.Open();


                string folder = _Proxy.ApplicationFolderName;
                using (SqlCommand command = new SqlCommand("[API].[iD_API_PersistentData_Retrieve]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Folder", folder);
                    command.Parameters.AddWithValue("@LookupKey", key);
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Only the first row is read. The "data" column is cast straight to a
                            // byte array.
                            value = (byte[])reader["data"];
                        }
                    }
                }
            }
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Ended InternalPersistedData Retrieve(string, ref byte[]) lookupKey=" + key ?? "Null");
        }

        public override void Delete(string lookupKey)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalPersistedData Delete lookupKey=" + lookupKey ?? "Null");
            string responseMessage = null;
            using (SqlConnection connection = new SqlConnection(Database.DatabaseConnectionString))
            {
                connection.Open();


                string folder = _Proxy.ApplicationFolderName;
                using (SqlCommand command = new SqlCommand("[API].[iD_API_PersistentData_Delete]", connection))
                {
                    command.CommandType = CommandType.StoredProcedure;
                    command.Parameters.AddWithValue("@Folder", folder);
                    command.Parameters.AddWithValue("@LookupKey", lookupKey);
                    // The delete procedure uses the same status and message layout as Store, and a
                    // negative status is logged and thrown in the same way.
                    using (SqlDataReader reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            int responseCode = reader.GetInt32(0);
                            responseMessage = reader.GetString(1);

                            if (responseCode < 0)
                            {
                                DBSystemLog.WriteToLogFile(true, "APILog.log", "InternalPersistedData Store Exception Unable to store data, the database returned an error: " + responseMessage);
                                PageError.LogError(new InvalidOperationException("Unable to store data, the database returned an error: " + responseMessage));
                                throw new InvalidOperationException("Unable to store data, the database returned an error: " + responseMessage);
                            }
                            else
                            {
                                  // The key leaves the cache only on a non-negative status. If no
                                  // row comes back, nothing is removed and no error is raised.
                                  _keyList.Remove(lookupKey);
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Checks only the cached list and never queries the database, so it reflects keys loaded
        /// at construction plus those stored or deleted through this instance.
        /// </summary>
        public override bool ContainsKey(string lookupKey)
        {
            if (_keyList.Contains(lookupKey))
            {
                return true;
            }
            return false;
        }

    }
}
