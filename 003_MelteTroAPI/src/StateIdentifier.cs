/*
 * Wraps a single GUID as a serializable data contract.
 */
using System.Runtime.Serialization;

namespace MelteTro.API
{
    [DataContract(Namespace = "StateIdentifier")]
    public class StateIdentifier
    {
        [DataMember]
        public System.Guid StateGuid { get; set; }
    }
}
