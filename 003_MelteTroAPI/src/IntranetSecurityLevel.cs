/*
 * Wraps the IntranetPermission enum, listing read, create, edit, delete, approve and
 * set-permission rights. The outer class itself has no data members.
 */
using System.Runtime.Serialization;

namespace MelteTro.API
{
    [DataContract(Name = "IntranetSecurityLevel", Namespace = "IntranetSecurityLevel")]
    public class IntranetSecurityLevel
    {
        public enum IntranetPermission
        {
            Read, Create, CreateGroup, Edit, EditOwn, EditGroup, Delete, DeleteOwn, DeleteGroup, Approve, SetPermissions
        }
    }
}
