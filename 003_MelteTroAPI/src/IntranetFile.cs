/*
 * Describes one revision of an intranet file for transfer across the service boundary. It holds
 * display data, a URL, revision and file IDs, the linked IntranetEntity, the raw bytes and the
 * size; nothing here checks that FileData and FileSize agree.
 */
using System.Runtime.Serialization;

namespace MelteTro.API
{
    [DataContract(Name = "IntranetFile", Namespace = "IntranetFile")]
    public class IntranetFile
    {
        [DataMember]
        public virtual string Icon { get; set; }

        [DataMember]
        public virtual string Filename { get; set; }

        [DataMember]
        public virtual string Title { get; set; }

        [DataMember]
        public virtual string Extension { get; set; }

        [DataMember]
        public virtual string FileURL { get; set; }

        [DataMember]
        public virtual string Tag { get; set; }

        [DataMember]
        public virtual int RevisionNumber { get; set; }

        [DataMember]
        public virtual int FileRevisionID { get; set; }

        [DataMember]
        public virtual int FileID { get; set; }

        [DataMember]
        public virtual IntranetEntity Document { get; set; }

        [DataMember]
        public virtual byte[] FileData { get; set; }

        [DataMember]
        public virtual long FileSize { get; set; }
    }
}
