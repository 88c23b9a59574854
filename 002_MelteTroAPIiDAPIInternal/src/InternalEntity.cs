/*
 * Wraps file-system entities in serializable API objects. Each wrapper copies the entity's details
 * and keeps the id of the actor it was built for. It uses that id to load the creator, modifier,
 * files, parent and children on demand, fetching each again from the file system under that
 * actor's access. The static Load overloads, LoadDefault and FindSubsiteInUrl are the entry
 * points: they turn an IntranetUser into an actor, find an entity by id, URL or URL prefix, and
 * wrap it. Child selection reads a static table from EntityTypes to file-system types, which the
 * static constructor fills from the database before any member runs. Nearly every step writes
 * start and finish lines to the API log file.
 */
using System;
using System.Data;
using System.Web;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Linq;

using IG = MelteTro.Core.UtilityFunctions;
using MelteTro.FileSystem;
using dbsyslog = MelteTro.Core.DBSystemLog;

using APIException = MelteTro.API.Exceptions.APIException;
using APIArgumentNullException = MelteTro.API.Exceptions.APIArgumentNullException;


using System.Collections;
using iDAPIInternal;
using MelteTro.Security;
namespace MelteTro.API.iDAPIInternal
{
    /// <summary>
    /// A serializable internal iD Entity.
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Name = "IntranetEntity"
        , Namespace = "IntranetEntity")]
    public class InternalEntity : IntranetEntity
    {
        /// <summary>
        /// Shared by all instances and read only by SelectEntities. It is filled once from the
        /// database by LoadObjectTypes, so it holds exactly the entity types the stored procedure
        /// returns.
        /// </summary>
        private static Dictionary<EntityTypes, APIClassType> _applicationTypeList;
        /// <summary>
        /// Cache behind GetFiles. Null means not yet loaded; an empty dictionary means loaded with
        /// no files, so it is not fetched again.
        /// </summary>
        private Dictionary<string, IntranetFile> _Files;
        /// <summary>
        /// Filled on the first read of CreatedBy or ModifiedBy. Their setters discard values, so
        /// these fields only ever hold what InternalUser.Load returned.
        /// </summary>
        private IntranetUser _createdBy;
        private IntranetUser _modifiedBy;

        #region Private_Propertys
        /// <summary>
        /// Only actor ids are copied from the entity. The CreatedBy and ModifiedBy getters turn
        /// them into users when first read, including when the serializer reads them.
        /// </summary>
        private int CreatedByActorId { get; set; }
        private int ModifiedByActorId { get; set; }
        /// <summary>
        /// The actor whose access governs every later lookup in LoadFiles, GetParent and
        /// GetChildren. Wrappers created by those methods carry the same id, so a whole tree of
        /// wrappers stays under one actor.
        /// </summary>
        private int RequestedByActorId { get; set; }
        #endregion

        #region iD_API_Properties
        /// <summary>
        /// Contains a GUID of the enitty's connexted school which is used for searching
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public override Guid IntranetContextGuid { get; set; }
        /// <summary>
        /// Contains all the default information about the iD entity.  Not including it's Title, Parent Entity, Description, and URL.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(IsRequired = true)]
        public override StateIdentifier Identifier { get; set; }
        /// <summary>
        /// Contains the Title of the iD entity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string Title { get; set; }
        /// <summary>
        /// Contains the Description of the iD entity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string Description { get; set; }
        /// <summary>
        /// Contains the URL of the current iD entity
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string URL { get; set; }
        /// <summary>
        /// Contains the URL of the part after the SubsiteURL of the current iD entity
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string URLPart { get; set; }
        /// <summary>
        /// Contains the ID of the iD entity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override int ID { get; set; }
        /// <summary>
        /// Contains the ID of the Parent iD entity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override int ParentID { get; set; }
        /// <summary>
        /// An alias for the TypeName that is better suited for manipulation in catalogs and designer files.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string TypeAlias { get; set; }
        /// <summary>
        /// Contains the name of the iD Entity Type that the iD entity is based off of.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string TypeName { get; set; }
        /// <summary>
        /// Contains the path to the icon of the iD entity;
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override string Icon { get; set; }
        /// <summary>
        /// Contains the date that the iD entity was created in the iD app.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override DateTime DateCreated { get; set; }
        /// <summary>
        /// Contain the date that the iD entity was modified.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override DateTime DateModified { get; set; }
        /// <summary>
        /// Contains the permission value for the current user, based off of the IntranetUser object used to create the API request.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override long Permission { get; set; }
        /// <summary>
        /// Contains the iD User that created the iD entity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute(EmitDefaultValue = false)]
        public override IntranetUser CreatedBy { get { if (_createdBy == null) _createdBy = InternalUser.Load(this.CreatedByActorId); return _createdBy; } set { } }

        /// <summary>
        /// Contains the iD User that last modified the iD entity.
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override IntranetUser ModifiedBy { get { if (_modifiedBy == null) _modifiedBy = InternalUser.Load(this.ModifiedByActorId); return _modifiedBy; } set { } }

        /// <summary>
        /// The ID of the subsite that this IntranetEntity relates to
        /// </summary>
        [System.Runtime.Serialization.DataMemberAttribute()]
        public override int SubsiteIntranetEntityID
        {
            get
            {
                return 0;
            }
            set { }
        }

        #endregion

        internal InternalEntity(Entity entity, int requestedByActorId)
        {
          
            
            dbsyslog.WriteToLogFile(true, "APILog.log",
                   "Started InternalEntity Constructor entity= " + (entity.Id.ToString() ?? "Null")
               + "requestedByActorId= " + requestedByActorId.ToString() ?? "Null"
               );

            if (entity == null)
            {
                throw new APIArgumentNullException("entity");
            }
            this.RequestedByActorId = requestedByActorId;
            // A fresh StateGuid is made for every wrapper, so two wrappers of the same entity
            // never share an Identifier even when all their other values match.
            this.Identifier = new StateIdentifier();
            this.Identifier.StateGuid = Guid.NewGuid();

            this.Title = entity.Title;
            this.Description = entity.Description;
            this.URL = entity.URL;
            this.URLPart = entity.URLPart;
            this.ID = entity.Id;
            this.ParentID = entity.ParentEntityId;
            this.TypeName = entity.ObjectTypeString;
            // When the entity has no alias of its own, one is looked up from TypeName, so TypeName
            // must be set on the line before this one.
            this.TypeAlias = entity.ObjectTypeAlias ?? TypeAliasLookup.GetAlias(this.TypeName);
           
            this.Icon = entity.Icon;
            this.CreatedByActorId = entity.CreatedByActorId;
            this.ModifiedByActorId = entity.ModifiedByActorId;
            // The dates, like every other value here, are copied once; later changes to the entity
            // are not seen by this wrapper.
            this.DateCreated = entity.DateCreated.DateTimeClient;
            this.DateModified = entity.DateModified.DateTimeClient;
            // Bit set of the actor's rights on this entity, tested bit by bit in IsAllowed.
            this.Permission = entity.PermissionValue;

            dbsyslog.WriteToLogFile(true, "APILog.log",
           "Finished InternalEntity Constructor");
        }

        /// <summary>
        /// Builds a title-keyed dictionary of file wrappers. It works on a freshly fetched entity
        /// because the wrapper holds only copied values, not the entity itself.
        /// </summary>
        public Dictionary<string, IntranetFile> LoadFiles()
        {

            dbsyslog.WriteToLogFile(true, "APILog.log",
          "Started InternalEntity LoadFiles");
           
            IGenericActor requestingActor = IG.GetGenericActorByID(this.RequestedByActorId);
            Entity entity = MelteTro.FileSystem.ApplicationIDFS.GetEntityFromId(this.ID, requestingActor);

            // Only Document entities carry files. A group or other type casts to null,
            // EntityAvailable then fails, and an empty dictionary is returned.
            Document doc = entity as Document;
            Dictionary<string, IntranetFile> fileList = new Dictionary<string, IntranetFile>();

            if (EntityAvailable(doc))
            {

                FileCollection files = doc.Files();
                try
                {
                    foreach (File file in files)
                    {
                        // Each file wrapper gets this entity as its owner and the same requesting
                        // actor id.
                        IntranetFile iFile = new InternalFile(this, file, this.RequestedByActorId);
                        // Files are keyed by title. A second file with the same title makes Add
                        // throw; the catch below logs it and throws it on, so no partial list is
                        // returned.
                        fileList.Add(iFile.Title, iFile);
                    }
                }
                catch (Exception err)
                {
                     // The loop's exceptions are logged and rethrown, so GetFiles keeps no
                     // partial dictionary.
                     dbsyslog.WriteToLogFile(true, "APILog.log",
                   "Started InternalEntity LoadFiles Exception "+err.Message);
                   MelteTro.Core.PageError.LogError(err);
                   throw;
                }

            }
            dbsyslog.WriteToLogFile(true, "APILog.log",
          "Finished InternalEntity LoadFiles");
            return fileList;
        }


        /// <summary>
        /// Returns true if the type is safe to give out from the API. 
        /// </summary>
        static bool TypeIsSafeForExternalApps(Type t)
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
                  "Started InternalEntity TypeIsSafeForExternalApps Type=" + t.GetType().ToString() ?? "Null"
             
              );

            var typeAssemblyPath = t.Assembly.CodeBase;

            var codebase = typeAssemblyPath.Substring(8).Replace("/", "\\");

            // True only when the type's assembly lies outside the application base directory.
            // Types from assemblies under the application folder are therefore excluded from the
            // keys.
            return !codebase.StartsWith(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Retrieve the additional properties and fields that are defined in an entity subclass.
        /// </summary>
        public static List<string> LoadAdditionalPropertyKeys(Entity entity)
        {
            if (entity == null)
            {
                throw new APIArgumentNullException("entity");
            }

            dbsyslog.WriteToLogFile(true, "APILog.log",
                 "Started InternalEntity LoadAdditionalPropertyKeys entity=" + entity.GetType().ToString() ?? "Nullentityid=" + entity.Id ?? "Null"
             
             );
           
            // The runtime type is used rather than Entity, so members declared by the concrete
            // subclass and its base classes are all examined.
            Type type = entity.GetType();
            List<string> additionalPropertyKeys = new List<string>();

            // Get all properties that are connected to the entity.
            // We will ignore properties only if their type is under the iD namespace and not in the iD API.
            foreach (PropertyInfo p in type.GetProperties())
            {
               
                // A property is kept when it is readable and its type passes the assembly-location
                // test. GetProperties with no arguments returns public instance and static
                // properties only.
                if (TypeIsSafeForExternalApps(p.PropertyType) && p.CanRead)
                {
                    additionalPropertyKeys.Add(p.Name);
                }
            }

            // Get all the user-defined fields that are connected to the entity.
            foreach (FieldInfo f in type.GetFields())
            {
                // Fields need only the type test, since there is no read check for fields. All
                // property names come before all field names in the result.
                if (TypeIsSafeForExternalApps(f.FieldType))
                {
                    additionalPropertyKeys.Add(f.Name);
                }
            }
            dbsyslog.WriteToLogFile(true, "APILog.log",
          "Finished InternalEntity LoadAdditionalPropertyKeys entity=" + additionalPropertyKeys.ToString() ?? "Null"
      
      );
           
            return additionalPropertyKeys;
        }

        /// <summary>
        /// Lazy Loading property for the Files relating to this entity
        /// </summary>
        public override Dictionary<string, IntranetFile> GetFiles()
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalEntity GetFiles");
            

            // Loads on the first call only. Later calls return the same dictionary object, even if
            // the entity's files have since changed.
            if (_Files == null)
                {
                    _Files = LoadFiles();
                }
                return _Files;
             
        }

        /// <summary>
        /// Determine if the specified permission is allowed for this entity.
        /// </summary>
        public override bool IsAllowed(IntranetSecurityLevel.IntranetPermission permission)
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalEntity IsAllowed permission=" + permission.ToString() ?? "Null"

           );
            
            // The enum value picks a bit. For example, permission value 3 gives flag 8; a
            // Permission of 13 (binary 1101) ANDed with 8 is 8, so access is allowed, while a
            // Permission of 5 gives 0 and it is denied.
            int permissionFlag = (1 << (int)permission);

            return ((permissionFlag & this.Permission) == permissionFlag);
        }

        /// <summary>
        /// Lazy loader to acquire parent entity.
        /// </summary>
        public override IntranetEntity GetParent()
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalEntity GetParent");
            
            // The parent is fetched again under the requesting actor, so the answer reflects that
            // actor's access.
            IGenericActor currentActor = IG.GetGenericActorByID(this.RequestedByActorId);
            if (currentActor == null)
            {
                // If the actor can no longer be found, the method returns null rather than
                // throwing.
                return null;
            }
            dbsyslog.WriteToLogFile(true, "APILog.log",
              "InternalEntity GetParent parentid=" + this.ParentID.ToString() ?? "Null currentActor="+ currentActor.FullName ?? "Null"
            
          );
            Entity parentEntity = MelteTro.FileSystem.ApplicationIDFS.GetEntityFromId(this.ParentID, currentActor);

            // A null lookup result and an inactive parent are treated alike, and both make this
            // return null.
            if (!EntityAvailable(parentEntity))
            {
                return null;
            }
            // Nothing is cached, so every call builds a new parent wrapper with a new StateGuid.
            return new InternalEntity(parentEntity, RequestedByActorId);

        }

        /// <summary>
        /// Give a list of entities and their types to look in, this function will return a list of  contained entities (if any) 
        /// </summary>
        private static IEnumerable<Entity> SelectEntities(List<EntityTypes> appTypes, Entity parentEntity, IGenericActor currentActor)
        {
            // Collects the direct children of a group. If the parent is not a Group, the list is
            // returned empty.
            List<Entity> children = new List<Entity>();

            Group g = parentEntity as Group;
            if (g != null)
            {
                // A null type list means every type known from the database. The keys are copied
                // into a new local list, so the shared table itself is never changed.
                if (appTypes == null)
                {

                    appTypes = new List<EntityTypes>();

                    appTypes.AddRange(_applicationTypeList.Keys);


                }
               
                APIClassType apiType;
                Type fileSystemType;
                
                    foreach (EntityTypes entityType in appTypes)
                    {
                        // A requested type that was not in the database table makes this indexer
                        // throw KeyNotFoundException.
                        apiType = _applicationTypeList[entityType];

                        fileSystemType = apiType.iDFSType;

                        // Types deriving from Group are fetched as subgroups and all others as
                        // documents. Both calls ask only for approved entries, and the Where
                        // filter then keeps only active ones.
                        if (fileSystemType.IsSubclassOf(typeof(Group)))
                        {
                            children.AddRange(
                                g.Groups(fileSystemType, apiType.HasLegacyData, currentActor, Entity.ApprovedStatus.Approved).Cast<Entity>().Where((Entity entity) =>
                                {

                                    return entity.Active;
                                }
                                )
                                );
                        }
                        else
                        {

                            children.AddRange(
                                 g.Documents(fileSystemType,
                                               apiType.HasLegacyData,
                                               currentActor,
                                               Entity.ApprovedStatus.Approved).Cast<Entity>().Where((Entity entity) =>
                                               {

                                                   return entity.Active;
                                               }
                                               )
                                    );
                        }

                    }
                }

            // Children come back grouped in the order the types were listed, not sorted across
            // types.
            return children;
        }

        /// <summary>
        /// Lazy loads the contained entities for the given entity
        /// </summary>
        public override List<IntranetEntity> GetChildren(List<EntityTypes> applicationTypes)
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalEntity GetChildren");

            // Delegates to the static overload with this wrapper's own id and actor.
            return GetChildren(ID, RequestedByActorId, applicationTypes);
        }
        /// <summary>
        /// Get the child intranet entities of a given Entity 
        /// </summary>
        public static List<IntranetEntity> GetChildren(int parentId, int actorId, List<EntityTypes> applicationTypesToRetrieve)
        {
          
            dbsyslog.WriteToLogFile(true, "APILog.log",
                "Started InternalEntity GetChildren parentId=" + parentId.ToString() ?? "Null"
            +" actorId=" + actorId.ToString() ?? "NullapplicationTypesToRetrieve count=" + applicationTypesToRetrieve.Count
 
            );
            DateTime start = DateTime.Now;
            // The parent is fetched again under the given actor, so children the actor cannot see
            // are not returned.
            IGenericActor currentActor = IG.GetGenericActorByID(actorId);
            Entity parentEntity = MelteTro.FileSystem.ApplicationIDFS.GetEntityFromId(parentId, currentActor);


            if (!EntityAvailable(parentEntity))
            {
                // Null here means the parent is missing or inactive. A parent that is not a group,
                // or has no matching children, gives an empty list instead.
                return null;
            }


            IEnumerable<Entity> children = SelectEntities(applicationTypesToRetrieve, parentEntity, currentActor);

            List<IntranetEntity> result = new List<IntranetEntity>();
            foreach (Entity entity in children)
            {


                // Every child wrapper is built for the same actor id as the request.
                IntranetEntity internalEntity = new InternalEntity(entity, actorId);
                dbsyslog.WriteToLogFile(true, "APILog.log",
               "InternalEntity GetChildren internalEntity=" + internalEntity.ID.ToString() ?? "Null"
             );

                result.Add(internalEntity);
            }

            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Finished InternalEntity GetChildren");
            return result;
        }

        #region APIHelperUtilities
        /// <summary>
        /// A simple helper function to check if the entity retrieved from the FileSystem is not null, or available.
        /// </summary>
        internal static bool EntityAvailable(Entity entityToRetrieve)
        {
            // Used as the gate before files, a parent or children are returned: both a null entity
            // and an inactive one count as unavailable.
            return (entityToRetrieve != null && entityToRetrieve.Active);
        }


        /// <summary>
        /// Provides the selector with a way to check to make sure a type is intended to be captured by the selector
        /// </summary>
        protected static InternalEntity CheckType(InternalEntity entity, List<string> entityTypes)
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalEntity CheckType");
            
            // A null type list means no filtering. Otherwise TypeAlias must exactly match one
            // entry, case included, so ["Folder"] keeps an alias of "Folder" but rejects "folder".
            if (entityTypes == null)
            {
                return entity;
            }

            foreach (string s in entityTypes)
            {
                if (entity.TypeAlias == s)
                {
                    return entity;
                }
            }
            // No match gives null, which a selector treats as "not captured".
            return null;
        }
        #endregion

        #region  IntranetInternalAPI
        /// <summary>
        /// Retrieve an InternalSubsite from it's Intranet
        /// </summary>
        public static InternalEntity Load(int subsiteEntityLocationId, IntranetUser user)
        {

            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalSubsite Load subsiteEntityLocationId= " + subsiteEntityLocationId.ToString() ?? "Null"
           + "user= " + user?.GivenName ?? "Null"
           );
           
            if (user == null)
            {
                throw new APIArgumentNullException("user");
            }

            // The user is turned into an actor first, so the group lookup below runs with that
            // actor's access.
            IGenericActor requestingActor = IG.GetGenericActorByID(user.IntranetActorID);

            if (requestingActor == null)
            {

                dbsyslog.WriteToLogFile(true, "APILog.log",
            "Started InternalSubsite Load Exception Unable to load the iD User associated with user passed in "
  
             );
             

                MelteTro.Core.PageError.LogError(new Exceptions.APIException("Unable to load the iD User associated with user passed in"));
                // The failure is logged and then thrown, so callers see an APIException rather
                // than a null result.
                throw new Exceptions.APIException("Unable to load the iD User associated with user passed in");
            }


            // The group is requested as a Subsite and its data cast with as. Data that is not a
            // Subsite becomes null and leads to the null return below.
            MelteTro.FileSystem.Entity subsiteEntity = ApplicationIDFS.GetGroupFromId(subsiteEntityLocationId,typeof(MelteTro.Core.Subsite), true, requestingActor).GetDataForReadOrEdit() as MelteTro.Core.Subsite;

            if (subsiteEntity != null)
            {
                // The wrapper is built from the Subsite data object and keeps the user's actor id
                // for later lookups.
                return new InternalEntity(subsiteEntity, user.IntranetActorID);
            }
            else
            {
                dbsyslog.WriteToLogFile(true, "APILog.log",
           "Finished InternalSubsite Load returning Null"
        );
                return null;
            }
         
        }

        /// <summary>
        /// Retrieve an InternalSubsite from it's Intranet based off of the given url.
        /// </summary>
        public static InternalEntity Load(string url, IntranetUser user)
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalSubsite Load  user= " + user?.GivenName ?? "Null url= "  + url ?? "Null"
            );

            if (user == null)
            {
                throw new APIArgumentNullException("user");
            }

            // Null and empty URLs both go to the default site, which is why AddSlashes below never
            // sees a zero-length string.
            if (string.IsNullOrEmpty(url))
            {
                //if no URL, return default site
                return LoadDefault(user);
            }

            // The URL is normalised before lookup, so "sites/myworld" becomes "/sites/myworld/".
            url = AddSlashes(url);

            IGenericActor requestingActor = IG.GetGenericActorByID(user.IntranetActorID );

            if (requestingActor == null)
            {
                dbsyslog.WriteToLogFile(true, "APILog.log",
               "InternalSubsite Load Exception. Unable to load the Actor with ActorId: " + user.IntranetActorID +
                    ", from the supplied IntranetUser.  The IntranetUser is invalid." 
                
             );
             
                MelteTro.Core.PageError.LogError(new NullReferenceException("Unable to load the Actor with ActorId: " + user.IntranetActorID + ", from the supplied IntranetUser.  The IntranetUser is invalid."));
                // Unlike the id overload, a missing actor here raises NullReferenceException,
                // after logging the same message.
                throw new NullReferenceException("Unable to load the Actor with ActorId: " + user.IntranetActorID + ", from the supplied IntranetUser.  The IntranetUser is invalid.");
            }
           
            // The lookup runs under the user's actor, so a URL the actor cannot see gives null.
            MelteTro.FileSystem.Entity subsiteEntity =ApplicationIDFS.GetEntityFromUrl(url, requestingActor);
            if (subsiteEntity != null)
            {
                return new InternalEntity(subsiteEntity, user.IntranetActorID);
            }
            else
            {
              
                dbsyslog.WriteToLogFile(true, "APILog.log",
          "Finished InternalSubsite Load returned Null"
       );
                return null;
            }
        }
        /// <summary>
        /// Lazy loader that gets called if the Load function is given an empty string
        /// </summary>
        internal static InternalEntity LoadDefault(IntranetUser user)
        {
            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalSubsite LoadDefault user= " + user?.GivenName ?? "Null"
           );
            

            if (user == null)
            {
                throw new APIArgumentNullException("user");
            }
              
            
            // The subsite with ID 0 is read straight from the database, without any actor.
            MelteTro.Core.Subsite initialSubsite = MelteTro.Core.DBSystem.Current.GetSubsiteByID(0);
            // This lookup serves as the access check: it runs under the user's actor, and a null
            // result means the user cannot see the home site.
            MelteTro.FileSystem.Entity subsiteEntity = ApplicationIDFS.GetEntityFromId(initialSubsite.ID,  IG.GetGenericActorByID(user.IntranetActorID));

            if (subsiteEntity != null)
            {
                // The wrapper is built from the Subsite read from the database, not from the
                // entity returned by the access check.
                return new InternalEntity(initialSubsite, user.IntranetActorID);
            }
            else
            {
                dbsyslog.WriteToLogFile(true, "APILog.log",
               "Finished InternalSubsite LoadDefault returning null as user doesnt have access to the home site"
            
            );
             return null;
            
            } 
            

        }
        /// <summary>
        /// Makes sure the given url part starts and ends with a slash.
        /// </summary>
        private static string AddSlashes(string urlPart)
        {
            if (urlPart == null)
            {
                throw new APIArgumentNullException("urlPart");
            }
           
            // Indexing a zero-length string throws, so callers must pass at least one character.
            // For example, "sites/x" becomes "/sites/x/", and "/" stays as it is.
            if (urlPart[0] != '/')
            {
                urlPart = "/" + urlPart;
            }
            if (urlPart[urlPart.Length - 1] != '/')
            {
                urlPart = urlPart + "/";
            }
            return urlPart;
        }
        /// <summary>
        /// Retrieve an InternalSubsite from a given URL, this function checks to see if the url is a relative URL, that is,
        /// this function checks to see if a subsite is in the url.  So if the world was labled <b>myworld</b>, this function would determine that
        /// /sites/myworld/staff/edu could find an InternalSubsite and return that entity.  This is particularly useful when
        /// an external app is trying to connect to a subsite from a relative URL.
        /// </summary>
        public static InternalEntity FindSubsiteInUrl(string path, IntranetUser user)
        {

            dbsyslog.WriteToLogFile(true, "APILog.log",
               "Started InternalSubsite FindSubsiteInUrl user= " + user?.GivenName ?? "Null path= " + path ?? "Null"
           
           );

            if (user == null)
            {
   
                throw new APIArgumentNullException("user");
            }
            if (path == null)
            {
            
                throw new APIArgumentNullException("path");
            }

            // A query string with an id parameter takes priority over the path.
            int index = path.IndexOf('?');
            
            if (index >= 0)
            {
                // The search for "id=" starts just after the '?', so text before the query is
                // ignored.
                index = path.IndexOf("id=", index + 1);
                if (index >= 0)
                {
                    // The value runs from the end of "id=" to the next '&' or the end of the
                    // string. For example, "?id=42&x=1" gives "42".
                    index = index + 3;
                    int ampIndex = path.IndexOf('&', index);
                    string id;
                    if (ampIndex >= 0)
                    {
                        id = path.Substring(index, ampIndex - index);
                    }
                    else
                    {
                        id = path.Substring(index);
                    }
                    int entityId;
                    // If the id cannot be parsed, entityId is left at 0 and the lookup below runs
                    // with 0.
                    Int32.TryParse(id, out entityId);
                    IGenericActor requestingActor =  IG.GetGenericActorByID(user.IntranetActorID);
                    // Any entity the actor can see is wrapped here, not only subsites. A null
                    // result returns null instead of falling back to the path search.
                    Entity subsiteEntity =ApplicationIDFS.GetEntityFromId(entityId, requestingActor);

                    if (subsiteEntity == null)
                    {
                        dbsyslog.WriteToLogFile(true, "APILog.log",
                      "Finished InternalSubsite FindSubsiteInUrl returned Null"
               );

                        return null;
                    }

                    dbsyslog.WriteToLogFile(true, "APILog.log",
                  "Finished InternalSubsite FindSubsiteInUrl returning a subsite"
           );

                    return new InternalEntity(subsiteEntity, user.IntranetActorID);
                }
            }

            //test the path for API testing.
            string newPath = path;
            // Removes the last "api" segment, so a test URL with "api" inserted into it resolves
            // to the same subsite as the plain URL.
            if (newPath.Contains("/api/"))
            {
                string[] segments = newPath.Split('/');
                int loc = -1;
                for (int i = 0; i < segments.Length; i++)
                {
                    if (segments[i] == "api")
                        loc = i;
                }
                newPath = String.Join("/", segments, 0, loc) + "/" +
                          String.Join("/", segments, loc + 1, segments.Length - (loc + 1));
                
            }
            else if (newPath.StartsWith("/api/"))
            {
                
                //account for root subsite
                string[] segments = newPath.Split('/');
                newPath = "/" + String.Join("/", segments, 2, segments.Length - 2);


                       
            }



            // Dots become separators, so "/sites/myworld/page.aspx" turns into
            // "/sites/myworld/page/aspx" and file extensions become ordinary segments.
            newPath = newPath.Replace(".", "/");

            string[] parts = newPath.Split('/');


            // Tries the longest prefix first. For "/sites/myworld/page/aspx" the parts are "",
            // sites, myworld, page, aspx, and the URLs tried are /sites/myworld/page/aspx,
            // /sites/myworld/page, /sites/myworld and then /sites.
            for (int i = parts.Length - 1; i >= 1; i--)
            {
                string url = "/" + String.Join("/", parts, 1, i);

                // This lookup runs without an actor, so a subsite is matched regardless of the
                // user's access.
                Entity entity = MelteTro.Core.DBSystem.Current.GetSubsiteFromUrl(url);

                if (entity != null)
                {
                    // Loading by the matched subsite's own URL applies the user's actor, and can
                    // return null if the user cannot see that subsite.
                    return Load(entity.URL, user);
                }

            }

            dbsyslog.WriteToLogFile(true, "APILog.log",
                  "Finished InternalSubsite FindSubsiteInUrl returning LoadDeafult"

           );
            // When no prefix matches, the home site is returned, which may itself be null for a
            // user without access to it.
            return LoadDefault(user);
        }
        #endregion

        /// <summary>
        /// Runs once per application domain before any member of the class is used. If the database
        /// read throws, the class cannot be used at all from then on.
        /// </summary>
        static InternalEntity()
        {
            _applicationTypeList = new Dictionary<EntityTypes, APIClassType>();
            LoadObjectTypes();
        }

        /// <summary>
        /// Loads the entity types the API can hand out from the database.
        /// </summary>
        private static void LoadObjectTypes()
        {
            // Loads only while the table is empty, so a second call does nothing.
            if (_applicationTypeList.Count == 0)
            {
                using (MelteTro.Core.Database db = new MelteTro.Core.Database())
                {
                    db.DateTimeConversion = MelteTro.Core.Database.DateTimeConversionOption.NoConversion;
                    SqlDataReader reader = null;
                    Assembly typeAssembly = null;
                    // Each row gives an assembly name, a type name, an enum value and a legacy
                    // flag. A DBNull in any of these columns makes its cast throw.
                    reader = db.Execute("[API].[iD_API_GetEntityTypes]", reader);
                    using (reader)
                    {
                        while (reader.Read())
                        {
                            // The assembly is loaded again only when the name differs from the
                            // previous row's, so consecutive rows from one assembly share a single
                            // load.
                            if (typeAssembly == null || (string)reader["AssemblyName"] != typeAssembly.GetName().Name)
                            {
                                typeAssembly = Assembly.Load((string)reader["AssemblyName"]);
                            }
                            string typeName = (string)reader["TypeName"];
                            int enumValue = (int)reader["EnumValue"];
                            bool hasLegacyData = (bool)reader["HasLegacyData"];
                            // Returns null if the assembly has no type by that name. The null is
                            // stored as is, and SelectEntities later calls IsSubclassOf on it.
                            Type type = typeAssembly.GetType(typeName);
                            APIClassType apiClassType = new APIClassType();
                            apiClassType.iDFSType = type;
                            apiClassType.HasLegacyData = hasLegacyData;
                            // Rows with the same enum value overwrite each other, so the last such
                            // row wins.
                            _applicationTypeList[(EntityTypes)enumValue] = apiClassType;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The file system type behind an entity type and whether it has legacy data.
        /// </summary>
        internal class APIClassType
        {
            /// <summary>
            /// The file-system type to fetch for an entity type; SelectEntities uses it to choose
            /// between groups and documents.
            /// </summary>
            public Type iDFSType { get; set; }
            /// <summary>
            /// Passed unchanged to the Groups and Documents calls in SelectEntities.
            /// </summary>
            public bool HasLegacyData { get; set; }
        }
    }
}
