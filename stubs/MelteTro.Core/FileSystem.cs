/*
 * Stand-in for the main intranet site's entity store (MelteTro.FileSystem): subsites, folders,
 * documents and their files, read from the database through the core's procedures. Every lookup
 * made for an actor carries that actor's permission bit set; an entity whose Read bit (1) the
 * actor lacks is not returned. The CLR type of an entity is named by its ObjectType column.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;

namespace MelteTro.FileSystem
{
    public struct ClientDateTime
    {
        public DateTime DateTimeClient { get; set; }
    }

    public class Entity
    {
        public enum ApprovedStatus { Approved }

        public int Id { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public string URL { get; set; }
        public string URLPart { get; set; }
        public int ParentEntityId { get; set; }
        public string ObjectTypeString { get; set; }
        public string ObjectTypeAlias { get; set; }
        public string Icon { get; set; }
        public int CreatedByActorId { get; set; }
        public int ModifiedByActorId { get; set; }
        public ClientDateTime DateCreated { get; set; }
        public ClientDateTime DateModified { get; set; }
        public long PermissionValue { get; set; }
        public bool Active { get; set; }

        /// <summary>
        /// The name an entity type is stored under: "Namespace.Type, Assembly".
        /// </summary>
        internal static string TypeName(Type t)
        {
            return t.FullName + ", " + t.Assembly.GetName().Name;
        }

        /// <summary>
        /// Runs an entity procedure and builds each row as the type its ObjectType names.
        /// </summary>
        internal static List<Entity> Select(string procedure, params object[] parameters)
        {
            DataTable table;
            using (MelteTro.Core.Database db = new MelteTro.Core.Database())
            {
                db.DateTimeConversion = MelteTro.Core.Database.DateTimeConversionOption.UserTime;
                for (int i = 0; i < parameters.Length; i += 2)
                {
                    db.AddParameter((string)parameters[i], parameters[i + 1]);
                }
                table = db.ExecuteTable(procedure, "ID", typeof(int), "ParentID", typeof(int), "ObjectType", typeof(string), "ObjectTypeAlias", typeof(string),
                    "Title", typeof(string), "Description", typeof(string), "URL", typeof(string), "URLPart", typeof(string), "Icon", typeof(string),
                    "CreatedBy", typeof(int), "ModifiedBy", typeof(int), "DateCreated", typeof(DateTime), "DateModified", typeof(DateTime),
                    "Active", typeof(bool), "Permission", typeof(long), "SubsiteID", typeof(int), "IsProjectSpace", typeof(bool));
            }
            List<Entity> entities = new List<Entity>();
            foreach (DataRow row in table.Rows)
            {
                Entity entity = (Entity)Activator.CreateInstance(Type.GetType((string)row["ObjectType"], true));
                entity.Id = (int)row["ID"];
                entity.ParentEntityId = row["ParentID"] as int? ?? 0;
                entity.ObjectTypeString = (string)row["ObjectType"];
                entity.ObjectTypeAlias = row["ObjectTypeAlias"] as string;
                entity.Title = row["Title"] as string;
                entity.Description = row["Description"] as string;
                entity.URL = row["URL"] as string;
                entity.URLPart = row["URLPart"] as string;
                entity.Icon = row["Icon"] as string;
                entity.CreatedByActorId = (int)row["CreatedBy"];
                entity.ModifiedByActorId = (int)row["ModifiedBy"];
                entity.DateCreated = new ClientDateTime { DateTimeClient = (DateTime)row["DateCreated"] };
                entity.DateModified = new ClientDateTime { DateTimeClient = (DateTime)row["DateModified"] };
                entity.Active = (bool)row["Active"];
                entity.PermissionValue = (long)row["Permission"];
                MelteTro.Core.Subsite subsite = entity as MelteTro.Core.Subsite;
                if (subsite != null)
                {
                    subsite.SubsiteID = (int)row["SubsiteID"];
                    subsite.IsProjectSpace = (bool)row["IsProjectSpace"];
                }
                entities.Add(entity);
            }
            return entities;
        }

        internal static Entity SelectOne(string procedure, params object[] parameters)
        {
            List<Entity> entities = Select(procedure, parameters);
            return entities.Count == 0 ? null : entities[0];
        }
    }

    /// <summary>
    /// An entity that holds other entities.
    /// </summary>
    public class Group : Entity
    {
        /// <summary>
        /// Child groups of type t that the actor may read. The stand-in keeps no legacy data.
        /// </summary>
        public GenericCollection Groups(Type t, bool hasLegacyData, IGenericActor actor, ApprovedStatus status)
        {
            return Children(t, actor, status);
        }

        public GenericCollection Documents(Type t, bool hasLegacyData, IGenericActor actor, ApprovedStatus status)
        {
            return Children(t, actor, status);
        }

        private GenericCollection Children(Type t, IGenericActor actor, ApprovedStatus status)
        {
            GenericCollection children = new GenericCollection();
            children.AddRange(Select("iD_FileSystem_EntityChildren", "@ParentID", Id, "@ObjectType", TypeName(t),
                "@Approved", status == ApprovedStatus.Approved, "@ActorID", actor.ActorID));
            return children;
        }
    }

    /// <summary>
    /// A document-manager folder.
    /// </summary>
    public class Folder : Group
    {
    }

    public class Document : Entity
    {
        /// <summary>
        /// The latest revision of each of the document's files.
        /// </summary>
        public FileCollection Files()
        {
            FileCollection files = new FileCollection();
            files.AddRange(File.Select("iD_FileSystem_FilesSelectByDocument", this, 0, 0));
            return files;
        }

        /// <summary>
        /// One revision of a file of this document; revision 0 is the latest.
        /// </summary>
        public File OpenFile(int fileId, int revisionNumber)
        {
            List<File> files = File.Select("iD_FileSystem_FileSelectRevision", this, fileId, revisionNumber);
            return files.Count == 0 ? null : files[0];
        }
    }

    public class File : Entity
    {
        public string FileName { get; set; }
        public int RevisionNumber { get; set; }
        public int FileRevisionID { get; set; }
        public string Tag { get; set; }
        public int VersionedFileId { get; set; }
        public long FileBytes { get; set; }
        public string Extension { get; set; }

        internal static List<File> Select(string procedure, Document document, int versionedFileId, int revisionNumber)
        {
            DataTable table;
            using (MelteTro.Core.Database db = new MelteTro.Core.Database())
            {
                db.AddParameter("@DocumentID", document.Id);
                if (procedure == "iD_FileSystem_FileSelectRevision")
                {
                    db.AddParameter("@VersionedFileID", versionedFileId);
                    db.AddParameter("@RevisionNumber", revisionNumber);
                }
                table = db.ExecuteTable(procedure, "FileRevisionID", typeof(int), "VersionedFileID", typeof(int), "RevisionNumber", typeof(int),
                    "FileName", typeof(string), "Title", typeof(string), "Tag", typeof(string), "Extension", typeof(string), "Icon", typeof(string),
                    "FileBytes", typeof(long));
            }
            List<File> files = new List<File>();
            foreach (DataRow row in table.Rows)
            {
                files.Add(new File
                {
                    Id = (int)row["VersionedFileID"],
                    ParentEntityId = document.Id,
                    FileRevisionID = (int)row["FileRevisionID"],
                    VersionedFileId = (int)row["VersionedFileID"],
                    RevisionNumber = (int)row["RevisionNumber"],
                    FileName = row["FileName"] as string,
                    Title = row["Title"] as string,
                    Tag = row["Tag"] as string,
                    Extension = row["Extension"] as string,
                    Icon = row["Icon"] as string,
                    FileBytes = (long)row["FileBytes"],
                    PermissionValue = document.PermissionValue,
                    Active = true
                });
            }
            return files;
        }

        /// <summary>
        /// Writes the bytes of this revision to the stream.
        /// </summary>
        public void Retrieve(Stream s)
        {
            using (MelteTro.Core.Database db = new MelteTro.Core.Database())
            {
                db.AddParameter("@FileRevisionID", FileRevisionID);
                byte[] data = (byte[])db.ExecuteScalar("iD_FileSystem_FileData");
                s.Write(data, 0, data.Length);
            }
        }
    }

    public class FileCollection : List<File>
    {
    }

    public class GenericCollection : List<Entity>
    {
    }

    public class BaseResult<T> where T : class
    {
        public T Data { get; set; }

        public T GetDataForReadOrEdit()
        {
            return Data;
        }

        public static implicit operator T(BaseResult<T> r)
        {
            return r == null ? null : r.Data;
        }
    }

    public static class ApplicationIDFS
    {
        /// <summary>
        /// The entity, or null when it does not exist or the actor may not read it.
        /// </summary>
        public static Entity GetEntityFromId(int id, IGenericActor actor)
        {
            return Entity.SelectOne("iD_FileSystem_EntitySelectByID", "@EntityID", id, "@ActorID", actor == null ? (int?)null : actor.ActorID);
        }

        public static Entity GetEntityFromUrl(string url, IGenericActor actor)
        {
            return Entity.SelectOne("iD_FileSystem_EntitySelectByUrl", "@Url", url, "@ActorID", actor == null ? (int?)null : actor.ActorID);
        }

        /// <summary>
        /// The group as type t when the actor may read it; the data is null otherwise. The
        /// stand-in keeps no cache, so useCache changes nothing.
        /// </summary>
        public static BaseResult<Group> GetGroupFromId(int id, Type t, bool useCache, IGenericActor actor)
        {
            return new BaseResult<Group> { Data = FromId(id, t, actor) as Group };
        }

        public static BaseResult<Document> GetDocumentFromId(int id, Type t, bool useCache, IGenericActor actor)
        {
            return new BaseResult<Document> { Data = FromId(id, t ?? typeof(Document), actor) as Document };
        }

        private static Entity FromId(int id, Type t, IGenericActor actor)
        {
            Entity entity = GetEntityFromId(id, actor);
            return t.IsInstanceOfType(entity) ? entity : null;
        }

        /// <summary>
        /// Every entity of type t in the hierarchy that the actor may read.
        /// </summary>
        public static GenericCollection GetAllObjectsInHierarchy(Type t, IGenericActor actor)
        {
            GenericCollection all = new GenericCollection();
            all.AddRange(Entity.Select("iD_FileSystem_EntitiesByType", "@ObjectType", Entity.TypeName(t), "@ActorID", actor.ActorID));
            return all;
        }
    }
}
