/*
 * Wraps a front-end user group as a serializable object. The group can be built from a data row
 * with ID and Name columns or from a group object. Each construction gets a new state GUID.
 * ListMembers loads a profile for every member row and wraps each one as an internal user.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Runtime.Serialization;

using MelteTro.Core;

namespace MelteTro.API.iDAPIInternal
{
    [DataContract(Name = "IntranetUserGroup", Namespace = "IntranetUserGroup")]
    public class InternalUserGroup : IntranetUserGroup
    {
        [DataMember]
        public override int GroupID
        {
            get;
            set;
        }
        [DataMember]
        public override string Name
        {
            get;
            set;
        }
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
        public InternalUserGroup(DataRow data)
        {
            // The log line uses null-conditional access, so it runs before the null check and
            // records "null" instead of failing.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUserGroup Constructor dataID= " + (data?["ID"] ?? "null") + " DataName=" + (data?["Name"] ?? "Null"));
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // The ID column must hold an int and Name must hold a string. The direct casts throw
            // for any other type, including a database null.
            this.GroupID = (int)data["ID"];
            this.Name = (string)data["Name"];
            this.Identifier = new StateIdentifier();
            Identifier.StateGuid = Guid.NewGuid();
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUserGroup Constructor");
        }
        public InternalUserGroup(FrontEndUserGroup group)
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUserGroup Constructor group.UserGroupID= " + (group?.UserGroupID.ToString() ?? "null") + " group.Name=" + (group?.Name ?? "Null"));
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }
            this.GroupID = group.UserGroupID;
            this.Name = group.Name;
            this.Identifier = new StateIdentifier();
            Identifier.StateGuid = Guid.NewGuid();
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Finished InternalUserGroup Constructor");
        }
        public override List<IntranetUser> ListMembers()
        {
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalUserGroup ListMembers");

            DataView userList = FrontEndUserGroup.GetUserList(this.GroupID);
            List<IntranetUser> list = new List<IntranetUser>();
            foreach (DataRow dataRow in userList.Table.Rows)
            {
                // Each row needs a FrontEndActorID int column. If a profile lookup returns null,
                // the user constructor throws ArgumentNullException and the whole listing fails.
                int actorId = (int)dataRow["FrontEndActorID"];
                Profile profileForActorIDUnsecured = Profile.GetProfileForActorIDUnsecured(actorId);
                InternalUser internalUser = new InternalUser(profileForActorIDUnsecured);
                list.Add(internalUser);
            }
            return list;
        }
    }

}
