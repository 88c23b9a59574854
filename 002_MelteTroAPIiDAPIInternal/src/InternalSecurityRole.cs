using System.Linq;
using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    using System.Data;
    using System.Runtime.Serialization;
    using MelteTro.API.Exceptions;

    /// <summary>
    /// Internal type. Defines a security level.
    /// It is possible to have a security group without any data rows, or with more than one.
    /// </summary>
    [DataContract(Namespace = "IntranetSecurityLevel", Name = "IntranetSecurityLevel")]
    public class InternalSecurityRole: IntranetSecurityLevel
    {
        private string _role;
        private int _roleId;
        private long _permission = 0;
        /// <summary>
        /// Populates an IntranetSecurityLevel structure from the database
        /// </summary>
        /// <param name="row">The row to populate the structure from.</param>
        internal InternalSecurityRole(DataRow row)
        {
            if (row == null)
            {
                throw new APIArgumentNullException("row");
            }

            string logText = "Started InternalSecurityRole Constructor " +
                                "row[Label]= " + (row["Label"]
                                ?? "Null") +
                                "row[RoleID]= " + (row["RoleID"]
                                ?? "Null") +
                                "row[Permission]= " + row["Permission"]
                                ?? "Null"
                                ;

            DBSystemLog.WriteToLogFile(true, "APILog.log", logText); 
            _role = (string)row["Label"];
            _roleId = (int)row["RoleID"];
            _permission = (long)row["Permission"];
            
        }

        /// <summary>
        /// The role ID.
        /// </summary>
        public int RoleId
        {
            get
            {
                return _roleId;
            }
        }

    }
}
