/*
 * Exposes one stored file revision as a serializable data contract. The constructor copies the
 * file's metadata and its owning entity onto plain properties. FileData goes back to the document
 * store on every read and fetches the bytes of that same file and revision, using the actor ID
 * captured at construction.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.Web;

using MelteTro.Core;
using MelteTro.FileSystem;
using File = MelteTro.FileSystem.File;

namespace MelteTro.API.iDAPIInternal
{
    [DataContract(Name = "IntranetFile", Namespace = "IntranetFile")]
    public class InternalFile : IntranetFile
    {
        /// <summary>
        /// Not a data member, so it is not serialized with the other properties. FileData uses it
        /// to look up the actor that is passed to the document lookup.
        /// </summary>
        private int RequestedActorId { get; set; }
        [DataMember]
        public override string Icon
        {
            get;
            set;
        }
        [DataMember]
        public override string Filename
        {
            get;
            set;
        }
        [DataMember]
        public override string Extension
        {
            get;
            set;
        }
        [DataMember]
        public override string FileURL
        {
            get;
            set;
        }
        [DataMember]
        public override string Tag
        {
            get;
            set;
        }
        [DataMember]
        public override string Title
        {
            get;
            set;
        }
        [DataMember]
        public override int RevisionNumber
        {
            get;
            set;
        }
        [DataMember]
        public override int FileRevisionID
        {
            get;
            set;
        }
        [DataMember]
        public override int FileID
        {
            get;
            set;
        }
        [DataMember]
        public override long FileSize
        {
            get;
            set;
        }
        [DataMember]
        public override IntranetEntity Document
        {
            get;
            set;
        }
        [DataMember]
        public override byte[] FileData
        {
            // Rebuilds the content on each read: it resolves the actor, reloads the owning
            // document by its ID and type name, opens FileID at RevisionNumber and copies the
            // whole stream into memory. It returns null when the document is not available or the
            // file cannot be opened.
            get
            {
                IGenericActor actorById = UtilityFunctions.GetGenericActorByID(this.RequestedActorId);
                // Document.TypeName must be a type name that Type.GetType can resolve from this
                // assembly's context, because the resulting type selects how the document is
                // loaded.
                Type type = Type.GetType(this.Document.TypeName);
                Document docfromId = ApplicationIDFS.GetDocumentFromId(this.Document.ID, type, false,actorById);

                byte[] array = null;
                if (InternalEntity.EntityAvailable(docfromId))
                {
                    File file = docfromId.OpenFile(this.FileID, this.RevisionNumber);
                    if (file != null)
                    {
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            file.Retrieve(memoryStream);
                            array = memoryStream.ToArray();
                        }
                    }
                }
                return array;
            }
            // Assignments are discarded, so the content always comes from the store and never from
            // a value that was set.
            set
            {
            }
        }
        public InternalFile(IntranetEntity entity, File file, int requestedByActorId)
        {

            // The log line is written before the null check, so a null file or entity is logged as
            // "Null" before the exception is thrown.
            DBSystemLog.WriteToLogFile(true, "APILog.log", "Started InternalFile Constructor entity=" + (entity?.ID.ToString() ?? "Null") + " file=" + (file?.FileName ?? "Null") + " requestedByActorId=" + requestedByActorId.ToString() ?? "Null");
            if (file == null)
            {
                throw new ArgumentNullException("file");
            }
            this.Filename = file.FileName;
            this.RevisionNumber = file.RevisionNumber;
            this.FileRevisionID = file.FileRevisionID;
            // The URL is a plain concatenation with no separator added. For example, an entity URL
            // of "/docs/a/" and a file name of "b.pdf" give "/docs/a/b.pdf". The entity must be
            // non-null, because its URL is read here.
            this.FileURL = entity.URL + file.FileName;
            this.Title = file.Title;
            this.Tag = file.Tag;
            // The versioned file ID is stored as FileID, and FileData later passes it back to
            // OpenFile together with RevisionNumber.
            this.FileID = file.VersionedFileId;
            this.FileSize = file.FileBytes;
            this.RequestedActorId = requestedByActorId;
            this.Extension = file.Extension;

            this.Icon = file.Icon;
            this.Document = entity;

        }
    }
}
