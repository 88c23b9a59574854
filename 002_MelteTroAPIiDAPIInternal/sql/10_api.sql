-- The [API] schema of the add-on application interface: registered applications, their workflow
-- actions, their persistent data store and the entity types the API hands out. Written as
-- PostgreSQL functions for the SQL Server stand-in: [API].[x] runs api.x, @Param is argument param.
CREATE SCHEMA IF NOT EXISTS api;

-- an application folder installed on a server, with the database login made for it
CREATE TABLE api.applications (
    folder       text NOT NULL,
    server_name  text NOT NULL,
    username     text NOT NULL,
    password     text NOT NULL,
    PRIMARY KEY (folder, server_name)
);

CREATE TABLE api.workflow_actions (
    unique_key          text PRIMARY KEY,
    application_folder  text NOT NULL,
    name                text NOT NULL,
    description         text NOT NULL,
    class_name          text NOT NULL,
    assembly_name       text NOT NULL
);

CREATE TABLE api.persistent_data (
    folder      text NOT NULL,
    lookup_key  text NOT NULL,
    data        bytea NOT NULL,
    PRIMARY KEY (folder, lookup_key)
);

-- EntityTypes values and the file-system types behind them
CREATE TABLE api.entity_types (
    enum_value       integer PRIMARY KEY,
    assembly_name    text NOT NULL,
    type_name        text NOT NULL,
    has_legacy_data  boolean NOT NULL DEFAULT false
);

INSERT INTO api.entity_types (enum_value, assembly_name, type_name, has_legacy_data) VALUES
 (0, 'MelteTro.Core', 'MelteTro.Core.Subsite', false),
 (61, 'MelteTro.Core', 'MelteTro.FileSystem.Folder', false),
 (62, 'MelteTro.Core', 'MelteTro.FileSystem.Document', false);

-- ---------------------------------------------------------------- applications

CREATE FUNCTION api.iD_API_Application_List(ServerName text)
RETURNS TABLE (Folder text)
LANGUAGE sql STABLE AS $$
    SELECT a.folder FROM api.applications a WHERE a.server_name = $1 ORDER BY a.folder;
$$;

-- registers the folder on the server (a login is made the first time) and returns the login
CREATE FUNCTION api.iD_API_Application_Save(Folder text, ServerName text)
RETURNS TABLE (Password text, Username text)
LANGUAGE sql AS $$
    INSERT INTO api.applications (folder, server_name, username, password)
    VALUES ($1, $2, 'API_' || $1, replace(gen_random_uuid()::text, '-', ''))
    ON CONFLICT (folder, server_name) DO NOTHING;
    SELECT a.password, a.username FROM api.applications a WHERE a.folder = $1 AND a.server_name = $2;
$$;

CREATE FUNCTION api.iD_API_Application_Delete(Folder text, ServerName text)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM api.applications a WHERE a.folder = $1 AND a.server_name = $2;
$$;

-- a name is valid for a new application when it is 1-50 letters, digits, '_', '-' or '.',
-- starting with a letter, and no application is registered under it
CREATE FUNCTION api.iD_API_ValidateApplicationName(AppName text)
RETURNS boolean
LANGUAGE sql STABLE AS $$
    SELECT coalesce($1 ~ '^[A-Za-z][A-Za-z0-9_.-]{0,49}$', false)
       AND NOT EXISTS (SELECT 1 FROM api.applications a WHERE lower(a.folder) = lower($1));
$$;

-- ---------------------------------------------------------------- workflow actions
-- Actions arrive as concatenated WorkFlowAction data contract elements without a root element.

CREATE FUNCTION api.workflow_action_rows(actions text)
RETURNS TABLE (UniqueKey text, Name text, Description text, ClassName text, AssemblyName text)
LANGUAGE sql IMMUTABLE AS $$
    SELECT x.uniquekey, x.name, coalesce(x.description, ''), x.classname, x.assemblyname
    FROM XMLTABLE('/r/WorkFlowAction' PASSING XMLPARSE(DOCUMENT '<r>' || coalesce($1, '') || '</r>')
                  COLUMNS uniquekey text PATH 'UniqueKey', name text PATH 'Name', description text PATH 'Description',
                          classname text PATH 'ClassName', assemblyname text PATH 'AssemblyName') x;
$$;

CREATE FUNCTION api.iD_API_GenericComponent_CurrentlyRegisteredWorkFlowAction(applicationFolder text)
RETURNS TABLE (UniqueKey text, Name text, Description text, ClassName text, AssemblyName text)
LANGUAGE sql STABLE AS $$
    SELECT w.unique_key, w.name, w.description, w.class_name, w.assembly_name
    FROM api.workflow_actions w WHERE w.application_folder = $1 ORDER BY w.unique_key;
$$;

CREATE FUNCTION api.iD_API_GenericComponent_RegisterWorkFlowActions(applicationFolder text, workflowActionsToRegister text)
RETURNS void
LANGUAGE sql AS $$
    INSERT INTO api.workflow_actions (unique_key, application_folder, name, description, class_name, assembly_name)
    SELECT r.uniquekey, $1, r.name, r.description, r.classname, r.assemblyname FROM api.workflow_action_rows($2) r
    ON CONFLICT (unique_key) DO UPDATE SET application_folder = excluded.application_folder, name = excluded.name,
        description = excluded.description, class_name = excluded.class_name, assembly_name = excluded.assembly_name;
$$;

CREATE FUNCTION api.iD_API_GenericComponent_UpdateWorkFlowActions(workflowActionsToUpdate text)
RETURNS void
LANGUAGE sql AS $$
    UPDATE api.workflow_actions w SET name = r.name, description = r.description, class_name = r.classname, assembly_name = r.assemblyname
    FROM api.workflow_action_rows($1) r WHERE w.unique_key = r.uniquekey;
$$;

-- the unique keys, joined with commas
CREATE FUNCTION api.iD_API_GenericComponent_UnregisterWorkFlowActions(workflowActionsToUnregister text)
RETURNS void
LANGUAGE sql AS $$
    DELETE FROM api.workflow_actions w WHERE w.unique_key = ANY (string_to_array($1, ','));
$$;

-- ---------------------------------------------------------------- persistent data

CREATE FUNCTION api.iD_API_PersistentData_Keys(Folder text)
RETURNS TABLE (LookupKey text)
LANGUAGE sql STABLE AS $$
    SELECT d.lookup_key FROM api.persistent_data d WHERE d.folder = $1 ORDER BY d.lookup_key;
$$;

-- code 0 when stored; -1 when no application is registered under the folder
CREATE FUNCTION api.iD_API_PersistentData_Store(Folder text, LookupKey text, Data bytea)
RETURNS TABLE (Code integer, Message text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    IF NOT EXISTS (SELECT 1 FROM api.applications a WHERE a.folder = $1) THEN
        RETURN QUERY SELECT -1, 'No application is registered under the folder ' || $1;
        RETURN;
    END IF;
    INSERT INTO api.persistent_data (folder, lookup_key, data) VALUES ($1, $2, $3)
    ON CONFLICT (folder, lookup_key) DO UPDATE SET data = excluded.data;
    RETURN QUERY SELECT 0, 'Stored';
END $$;

CREATE FUNCTION api.iD_API_PersistentData_Retrieve(Folder text, LookupKey text)
RETURNS TABLE (data bytea)
LANGUAGE sql STABLE AS $$
    SELECT d.data FROM api.persistent_data d WHERE d.folder = $1 AND d.lookup_key = $2;
$$;

-- code 0 when deleted; -1 when nothing is stored under the key
CREATE FUNCTION api.iD_API_PersistentData_Delete(Folder text, LookupKey text)
RETURNS TABLE (Code integer, Message text)
LANGUAGE plpgsql AS $$
#variable_conflict use_column
BEGIN
    DELETE FROM api.persistent_data d WHERE d.folder = $1 AND d.lookup_key = $2;
    IF FOUND THEN
        RETURN QUERY SELECT 0, 'Deleted';
    ELSE
        RETURN QUERY SELECT -1, 'No data is stored under the key ' || $2;
    END IF;
END $$;

-- ---------------------------------------------------------------- entity types

CREATE FUNCTION api.iD_API_GetEntityTypes()
RETURNS TABLE (AssemblyName text, TypeName text, EnumValue integer, HasLegacyData boolean)
LANGUAGE sql STABLE AS $$
    SELECT t.assembly_name, t.type_name, t.enum_value, t.has_legacy_data FROM api.entity_types t ORDER BY t.assembly_name, t.enum_value;
$$;
