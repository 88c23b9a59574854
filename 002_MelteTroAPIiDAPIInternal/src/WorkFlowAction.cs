using System;
using System.Linq;
using System.Runtime.Serialization;

namespace MelteTro.API.iDAPIInternal
{
    /// <summary>
    /// The work flow action does all the work needed to do a work flow tasks. for exampleL a publish, or a document.save. 
    /// These do everything from setting the security permissions, to actual data store (or removal if its a delete) tasks
    /// </summary>
    [DataContract(Namespace = "", Name = "WorkFlowAction")]
    public class WorkFlowAction : IEquatable<WorkFlowAction>
    {
        /// <summary>
        /// The Unique key that identifies a work flow action.
        /// </summary>
        [DataMember(Name = "UniqueKey")]
        public string UniqueKey { get; set; }

        /// <summary>
        /// The action name.
        /// </summary>
        [DataMember(Name = "Name")]
        public string Name { get; set; }

        /// <summary>
        /// The action description.
        /// </summary>
        [DataMember(Name = "Description", EmitDefaultValue = true)]
        public string Description { get; set; }

        /// <summary>
        /// The class responsible for running the action.
        /// </summary>
        [DataMember(Name = "ClassName")]
        public string ClassName { get; set; }
         
        /// <summary>
        /// The assembly containing the class.
        /// </summary>
        [DataMember(Name = "AssemblyName")]
        public string AssemblyName { get; set; }

        /// <summary>
        /// HashCode for work flow, based on the unique key
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return UniqueKey.GetHashCode();
        }

        /// <summary>
        /// determines whether two work flows are equal, based only on the unique key
        /// </summary>
        /// <param name="other"></param>
        /// <returns></returns>
        public bool Equals(WorkFlowAction other)
        {
            return other != null && string.Equals(other.UniqueKey, UniqueKey);
        }
    }
}
