-- Stand-in for the main intranet site's core database (SQL Server in production): the core's
-- tables and the core procedures that the MelteTro.Core stand-in and 002 call, as PostgreSQL
-- functions in schema dbo (stubs/SqlServer/Program.cs tells the name mapping).

CREATE TABLE dbo.users (
    actor_id     integer PRIMARY KEY,           -- 0 is the anonymous user
    username     text NOT NULL UNIQUE,
    password     text,                          -- encrypted; Cryptography.Decrypt gives it back
    given_name   text NOT NULL DEFAULT '',
    surname      text NOT NULL DEFAULT '',
    email        text NOT NULL DEFAULT '',
    phone        text NOT NULL DEFAULT '',
    department   text NOT NULL DEFAULT '',
    is_admin     boolean NOT NULL DEFAULT false,
    active       boolean NOT NULL DEFAULT true,
    object_guid  uuid NOT NULL DEFAULT gen_random_uuid()
);

CREATE TABLE dbo.user_groups (
    id    integer PRIMARY KEY,
    name  text NOT NULL
);

CREATE TABLE dbo.user_group_members (
    group_id  integer NOT NULL REFERENCES dbo.user_groups,
    actor_id  integer NOT NULL REFERENCES dbo.users,
    PRIMARY KEY (group_id, actor_id)
);

CREATE TABLE dbo.roles (
    role_id     integer PRIMARY KEY,
    label       text NOT NULL,
    permission  bigint NOT NULL               -- bit n = IntranetPermission value n
);

CREATE TABLE dbo.themes (
    id        integer PRIMARY KEY,
    path      text NOT NULL,
    modified  timestamp NOT NULL
);

-- entity types of the file system: the CLR type an ObjectType names, and its alias
CREATE TABLE dbo.entity_types (
    object_type  text PRIMARY KEY,            -- "Namespace.Type, Assembly"
    alias        text NOT NULL
);

CREATE TABLE dbo.entities (
    id                 integer PRIMARY KEY,
    parent_id          integer REFERENCES dbo.entities,
    object_type        text NOT NULL REFERENCES dbo.entity_types,
    object_type_alias  text,                  -- an alias of the entity's own, if any
    title              text NOT NULL,
    description        text NOT NULL DEFAULT '',
    url                text NOT NULL,
    url_part           text NOT NULL DEFAULT '',
    icon               text,
    created_by         integer NOT NULL REFERENCES dbo.users,
    modified_by        integer NOT NULL REFERENCES dbo.users,
    date_created       timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    date_modified      timestamp NOT NULL DEFAULT (now() AT TIME ZONE 'utc'),
    active             boolean NOT NULL DEFAULT true,
    approved           boolean NOT NULL DEFAULT true
);

-- permission bit sets per entity; actor_id NULL applies to everyone. An entity without rows
-- takes the set of its nearest ancestor that has rows.
CREATE TABLE dbo.entity_permissions (
    entity_id   integer NOT NULL REFERENCES dbo.entities,
    actor_id    integer REFERENCES dbo.users,
    permission  bigint NOT NULL
);

CREATE TABLE dbo.subsites (
    entity_id         integer PRIMARY KEY REFERENCES dbo.entities,
    subsite_id        integer NOT NULL UNIQUE,    -- 0 is the home site
    lineage           text NOT NULL UNIQUE,       -- subsite ids from the home site down: /0/1/
    is_project_space  boolean NOT NULL DEFAULT false,
    theme_id          integer NOT NULL REFERENCES dbo.themes
);

CREATE TABLE dbo.files (
    file_revision_id   integer PRIMARY KEY,
    document_id        integer NOT NULL REFERENCES dbo.entities,
    versioned_file_id  integer NOT NULL,
    revision_number    integer NOT NULL,
    file_name          text NOT NULL,
    title              text NOT NULL,
    tag                text NOT NULL DEFAULT '',
    extension          text NOT NULL,
    icon               text,
    data               bytea NOT NULL,
    UNIQUE (versioned_file_id, revision_number)
);

CREATE TABLE dbo.system_values (
    name   text PRIMARY KEY,
    value  text NOT NULL
);

CREATE TABLE dbo.cacheable_pairs (
    key    text PRIMARY KEY,
    value  text
);

-- ---------------------------------------------------------------- users, groups, roles

CREATE FUNCTION dbo.spDB_FE_ProfileSelectByActorID(ActorID integer)
RETURNS TABLE (FrontEndActorID integer, Username text, Password text, GivenName text, Surname text, Email text, IsAdmin boolean)
LANGUAGE sql STABLE AS $$
    SELECT u.actor_id, u.username, u.password, u.given_name, u.surname, u.email, u.is_admin
    FROM dbo.users u WHERE u.actor_id = $1 AND u.active;
$$;

-- users whose fields equal every non-empty argument, case ignored
CREATE FUNCTION dbo.spDB_FE_UserDBSearch(GivenName text, Surname text, Username text, Email text, Phone text, Department text)
RETURNS TABLE (FrontEndActorID integer, Username text, Password text, ObjectGUIDStr text)
LANGUAGE sql STABLE AS $$
    SELECT u.actor_id, u.username, u.password, u.object_guid::text
    FROM dbo.users u
    WHERE u.active AND u.actor_id <> 0
      AND (coalesce($1, '') = '' OR lower(u.given_name) = lower($1))
      AND (coalesce($2, '') = '' OR lower(u.surname) = lower($2))
      AND (coalesce($3, '') = '' OR lower(u.username) = lower($3))
      AND (coalesce($4, '') = '' OR lower(u.email) = lower($4))
      AND (coalesce($5, '') = '' OR lower(u.phone) = lower($5))
      AND (coalesce($6, '') = '' OR lower(u.department) = lower($6))
    ORDER BY u.actor_id;
$$;

-- the groups of a user; every group when no user is given
CREATE FUNCTION dbo.spDB_FE_UserGroupsSelectByUser(FrontEndUserID integer)
RETURNS TABLE (ID integer, Name text)
LANGUAGE sql STABLE AS $$
    SELECT g.id, g.name FROM dbo.user_groups g
    WHERE $1 IS NULL OR EXISTS (SELECT 1 FROM dbo.user_group_members m WHERE m.group_id = g.id AND m.actor_id = $1)
    ORDER BY g.name;
$$;

CREATE FUNCTION dbo.spDB_FE_UserGroupMembers(UserGroupID integer)
RETURNS TABLE (FrontEndActorID integer)
LANGUAGE sql STABLE AS $$
    SELECT m.actor_id FROM dbo.user_group_members m JOIN dbo.users u ON u.actor_id = m.actor_id
    WHERE m.group_id = $1 AND u.active ORDER BY m.actor_id;
$$;

CREATE FUNCTION dbo.spDB_FE_RolesSelectAll()
RETURNS TABLE (Label text, RoleID integer, Permission bigint)
LANGUAGE sql STABLE AS $$
    SELECT r.label, r.role_id, r.permission FROM dbo.roles r ORDER BY r.role_id;
$$;

-- front-end users a licence counts: active, not anonymous, not admins
CREATE FUNCTION dbo.spDB_FE_UserCount()
RETURNS integer
LANGUAGE sql STABLE AS $$
    SELECT count(*)::integer FROM dbo.users u WHERE u.active AND u.actor_id <> 0 AND NOT u.is_admin;
$$;

-- User search. searchStr is a SQL Server LIKE pattern ([%] is a literal %, quotes doubled);
-- searchOptions flags: 1 given name, 2 surname, 4 username, 8 "given name surname" together.
CREATE FUNCTION dbo.spDB_AD_SearchUserByCriteria(searchStr text, searchOptions integer)
RETURNS TABLE (FrontEndActorID integer)
LANGUAGE sql STABLE AS $$
    WITH p AS (
        SELECT replace(replace(replace($1, '\', '\\'), '[%]', '\%'), '''''', '''') AS pattern
    )
    SELECT u.actor_id FROM dbo.users u, p
    WHERE u.active AND u.actor_id <> 0
      AND (   ($2 & 1 <> 0 AND u.given_name ILIKE p.pattern)
           OR ($2 & 2 <> 0 AND u.surname ILIKE p.pattern)
           OR ($2 & 4 <> 0 AND u.username ILIKE p.pattern)
           OR ($2 & 8 <> 0 AND (u.given_name || ' ' || u.surname) ILIKE p.pattern))
    ORDER BY u.surname, u.given_name;
$$;

-- ---------------------------------------------------------------- entities

-- the actor's permission bit set on an entity: all bits for admins, otherwise the rows of the
-- entity or of its nearest ancestor with rows, for the actor and for everyone
CREATE FUNCTION dbo.entity_permission(p_entity integer, p_actor integer)
RETURNS bigint
LANGUAGE plpgsql STABLE AS $$
DECLARE
    current integer := p_entity;
    result bigint;
BEGIN
    IF EXISTS (SELECT 1 FROM dbo.users u WHERE u.actor_id = p_actor AND u.is_admin) THEN
        RETURN 2047;
    END IF;
    WHILE current IS NOT NULL LOOP
        IF EXISTS (SELECT 1 FROM dbo.entity_permissions ep WHERE ep.entity_id = current) THEN
            SELECT coalesce(bit_or(ep.permission), 0) INTO result FROM dbo.entity_permissions ep
            WHERE ep.entity_id = current AND (ep.actor_id IS NULL OR ep.actor_id = p_actor);
            RETURN result;
        END IF;
        SELECT e.parent_id INTO current FROM dbo.entities e WHERE e.id = current;
    END LOOP;
    RETURN 0;
END $$;

-- every entity with the actor's permission on it
CREATE TYPE dbo.entity_row AS (ID integer, ParentID integer, ObjectType text, ObjectTypeAlias text, Title text, Description text,
               URL text, URLPart text, Icon text, CreatedBy integer, ModifiedBy integer,
               DateCreated timestamp, DateModified timestamp, Active boolean, Approved boolean,
               Permission bigint, SubsiteID integer, IsProjectSpace boolean);

CREATE FUNCTION dbo.entity_rows(p_actor integer)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT e.id, e.parent_id, e.object_type, e.object_type_alias, e.title, e.description,
           e.url, e.url_part, e.icon, e.created_by, e.modified_by,
           e.date_created, e.date_modified, e.active, e.approved,
           dbo.entity_permission(e.id, $1), s.subsite_id, s.is_project_space
    FROM dbo.entities e LEFT JOIN dbo.subsites s ON s.entity_id = e.id;
$$;

-- an entity the actor may read (bit 1)
CREATE FUNCTION dbo.iD_FileSystem_EntitySelectByID(EntityID integer, ActorID integer)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.entity_rows($2) r WHERE r.id = $1 AND r.permission & 1 = 1;
$$;

CREATE FUNCTION dbo.iD_FileSystem_EntitySelectByUrl(Url text, ActorID integer)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.entity_rows($2) r WHERE lower(r.url) = lower($1) AND r.permission & 1 = 1;
$$;

-- the children of one type that the actor may read
CREATE FUNCTION dbo.iD_FileSystem_EntityChildren(ParentID integer, ObjectType text, Approved boolean, ActorID integer)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.entity_rows($4) r
    WHERE r.parentid = $1 AND r.objecttype = $2 AND r.approved = $3 AND r.permission & 1 = 1
    ORDER BY r.title;
$$;

CREATE FUNCTION dbo.iD_FileSystem_EntitiesByType(ObjectType text, ActorID integer)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.entity_rows($2) r WHERE r.objecttype = $1 AND r.permission & 1 = 1 ORDER BY r.id;
$$;

CREATE FUNCTION dbo.iD_FileSystem_EntityTypes()
RETURNS TABLE (ObjectType text, Alias text)
LANGUAGE sql STABLE AS $$
    SELECT t.object_type, t.alias FROM dbo.entity_types t ORDER BY t.object_type;
$$;

-- the latest revision of each file of a document
CREATE FUNCTION dbo.iD_FileSystem_FilesSelectByDocument(DocumentID integer)
RETURNS TABLE (FileRevisionID integer, VersionedFileID integer, RevisionNumber integer, FileName text, Title text,
               Tag text, Extension text, Icon text, FileBytes bigint)
LANGUAGE sql STABLE AS $$
    SELECT DISTINCT ON (f.versioned_file_id) f.file_revision_id, f.versioned_file_id, f.revision_number, f.file_name,
           f.title, f.tag, f.extension, f.icon, length(f.data)::bigint
    FROM dbo.files f WHERE f.document_id = $1
    ORDER BY f.versioned_file_id, f.revision_number DESC;
$$;

-- one revision of a document's file; revision 0 is the latest
CREATE FUNCTION dbo.iD_FileSystem_FileSelectRevision(DocumentID integer, VersionedFileID integer, RevisionNumber integer)
RETURNS TABLE (FileRevisionID integer, VersionedFileID integer, RevisionNumber integer, FileName text, Title text,
               Tag text, Extension text, Icon text, FileBytes bigint)
LANGUAGE sql STABLE AS $$
    SELECT f.file_revision_id, f.versioned_file_id, f.revision_number, f.file_name,
           f.title, f.tag, f.extension, f.icon, length(f.data)::bigint
    FROM dbo.files f
    WHERE f.document_id = $1 AND f.versioned_file_id = $2 AND ($3 = 0 OR f.revision_number = $3)
    ORDER BY f.revision_number DESC LIMIT 1;
$$;

CREATE FUNCTION dbo.iD_FileSystem_FileData(FileRevisionID integer)
RETURNS bytea
LANGUAGE sql STABLE AS $$
    SELECT f.data FROM dbo.files f WHERE f.file_revision_id = $1;
$$;

-- ---------------------------------------------------------------- subsites and system

-- a subsite read without an actor
CREATE FUNCTION dbo.spDB_AD_SubsiteSelectByID(SubsiteID integer)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.entity_rows(NULL) r WHERE r.subsiteid = $1;
$$;

-- the subsite whose URL is the longest leading path of Url (Home's "/" fits every path);
-- the query, trailing slashes and case ignored
CREATE FUNCTION dbo.spDB_AD_SubsiteSelectByUrl(Url text)
RETURNS SETOF dbo.entity_row
LANGUAGE sql STABLE AS $$
    SELECT * FROM dbo.entity_rows(NULL) r
    WHERE r.subsiteid IS NOT NULL
      AND starts_with(rtrim(lower(split_part($1, '?', 1)), '/') || '/', rtrim(lower(r.url), '/') || '/')
    ORDER BY length(rtrim(r.url, '/')) DESC LIMIT 1;
$$;

-- one row when a subsite has the lineage, none otherwise
CREATE FUNCTION dbo.spDB_AD_SubsiteSelectByLineage(Lineage text)
RETURNS SETOF boolean
LANGUAGE sql STABLE AS $$
    SELECT true FROM dbo.subsites s WHERE s.lineage = $1;
$$;

CREATE FUNCTION dbo.spDB_AD_ThemeSelectBySubsite(SubsiteID integer)
RETURNS TABLE (Path text, Modified timestamp)
LANGUAGE sql STABLE AS $$
    SELECT t.path, t.modified FROM dbo.subsites s JOIN dbo.themes t ON t.id = s.theme_id WHERE s.subsite_id = $1;
$$;

CREATE FUNCTION dbo.spDB_SystemValueSelect(Name text)
RETURNS SETOF text
LANGUAGE sql STABLE AS $$
    SELECT v.value FROM dbo.system_values v WHERE v.name = $1;
$$;

CREATE FUNCTION dbo.spDB_CacheablePairSelect(Key text)
RETURNS TABLE (Value text)
LANGUAGE sql STABLE AS $$
    SELECT p.value FROM dbo.cacheable_pairs p WHERE p.key = $1;
$$;

CREATE FUNCTION dbo.spDB_CacheablePairSave(Key text, Value text)
RETURNS void
LANGUAGE sql AS $$
    INSERT INTO dbo.cacheable_pairs (key, value) VALUES ($1, $2)
    ON CONFLICT (key) DO UPDATE SET value = excluded.value;
$$;
