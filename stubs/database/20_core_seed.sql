-- Stand-in for the main intranet site's core database: a small seed of users, groups, roles,
-- subsites with themes, folders, documents and their files.
-- Passwords (encrypted with the MelteTro.Core stand-in's Cryptography): admin admin-pass,
-- alice alice-pass, bob bob-pass, carol carol-pass.

INSERT INTO dbo.users (actor_id, username, password, given_name, surname, email, department, is_admin, object_guid) VALUES
 (0, 'anonymous', NULL, 'Anonymous', 'User', '', '', false, '00000000-0000-0000-0000-000000000000'),
 (1, 'admin', 'D3a4ALMyWqFv+7H3rfvz7MABm3WKjRTFaqGza9Iz3Xw=', 'Site', 'Administrator', 'admin@intranet.test', 'IT', true, '9a1f0c62-6f5e-4a57-9d4b-5d0c8e0f0a01'),
 (2, 'alice', 'W1vVNyMG9Qs0zFHuWfBfHQ29ccQgn3JZeWaFi18x9FY=', 'Alice', 'Archer', 'alice@intranet.test', 'HR', false, '9a1f0c62-6f5e-4a57-9d4b-5d0c8e0f0a02'),
 (3, 'bob', '55vKBmEJoni1Fr0hGkxfOXP6Qvv9yjJ3rMgy4rs47Lg=', 'Bob', 'Baker', 'bob@intranet.test', 'Board', false, '9a1f0c62-6f5e-4a57-9d4b-5d0c8e0f0a03'),
 (4, 'carol', 'RxOvsZp/RL437cV17D6GF0c3kiW4FeApnh16GiJn1lQ=', 'Carol', 'Carter', 'carol@intranet.test', 'Sales', false, '9a1f0c62-6f5e-4a57-9d4b-5d0c8e0f0a04');

INSERT INTO dbo.user_groups (id, name) VALUES (1, 'Staff'), (2, 'Managers');
INSERT INTO dbo.user_group_members (group_id, actor_id) VALUES (1, 2), (1, 3), (1, 4), (2, 3);

-- Read 1, Create 2, Edit 8, Delete 64, Approve 512, everything 2047
INSERT INTO dbo.roles (role_id, label, permission) VALUES (1, 'Reader', 1), (2, 'Contributor', 75), (3, 'Manager', 2047);

INSERT INTO dbo.themes (id, path, modified) VALUES
 (1, '/themes/default', '2026-01-15 08:30:00'),
 (2, '/themes/hr', '2026-02-01 12:00:00');

INSERT INTO dbo.entity_types (object_type, alias) VALUES
 ('MelteTro.Core.Subsite, MelteTro.Core', 'Subsite'),
 ('MelteTro.FileSystem.Folder, MelteTro.Core', 'Folder'),
 ('MelteTro.FileSystem.Document, MelteTro.Core', 'Document');

INSERT INTO dbo.entities (id, parent_id, object_type, object_type_alias, title, description, url, url_part, icon, created_by, modified_by, date_created, date_modified, active, approved) VALUES
 (1, NULL, 'MelteTro.Core.Subsite, MelteTro.Core', NULL, 'Home', 'The home site', '/', '', '/icons/site.png', 1, 1, '2026-01-01 09:00:00', '2026-01-02 09:00:00', true, true),
 (2, 1, 'MelteTro.Core.Subsite, MelteTro.Core', NULL, 'Human Resources', 'HR site', '/sites/hr/', 'sites/hr', '/icons/site.png', 1, 2, '2026-01-03 09:00:00', '2026-01-04 09:00:00', true, true),
 (3, 1, 'MelteTro.Core.Subsite, MelteTro.Core', NULL, 'Project X', 'A project space', '/sites/project-x/', 'sites/project-x', '/icons/site.png', 1, 1, '2026-01-05 09:00:00', '2026-01-05 09:00:00', true, true),
 (4, 2, 'MelteTro.FileSystem.Folder, MelteTro.Core', NULL, 'Policies', 'HR policies', '/sites/hr/policies/', 'policies', '/icons/folder.png', 2, 2, '2026-01-06 09:00:00', '2026-01-06 09:00:00', true, true),
 (5, 2, 'MelteTro.FileSystem.Document, MelteTro.Core', NULL, 'Handbook', 'Staff handbook', '/sites/hr/handbook/', 'handbook', '/icons/doc.png', 2, 3, '2026-01-07 09:00:00', '2026-01-08 09:00:00', true, true),
 (6, 4, 'MelteTro.FileSystem.Document, MelteTro.Core', NULL, 'Leave Policy', 'Annual leave', '/sites/hr/policies/leave/', 'leave', '/icons/doc.png', 2, 2, '2026-01-09 09:00:00', '2026-01-09 09:00:00', true, true),
 (7, 2, 'MelteTro.FileSystem.Document, MelteTro.Core', NULL, 'Draft Memo', 'Not yet approved', '/sites/hr/draft/', 'draft', '/icons/doc.png', 2, 2, '2026-01-10 09:00:00', '2026-01-10 09:00:00', true, false),
 (8, 2, 'MelteTro.FileSystem.Document, MelteTro.Core', NULL, 'Old Forms', 'Retired', '/sites/hr/old/', 'old', '/icons/doc.png', 2, 2, '2026-01-11 09:00:00', '2026-01-11 09:00:00', false, true),
 (9, 1, 'MelteTro.Core.Subsite, MelteTro.Core', NULL, 'Board', 'Board only', '/sites/board/', 'sites/board', '/icons/site.png', 1, 1, '2026-01-12 09:00:00', '2026-01-12 09:00:00', true, true),
 (10, 2, 'MelteTro.FileSystem.Document, MelteTro.Core', 'Form', 'Expense Form', 'Claim expenses', '/sites/hr/expenses/', 'expenses', '/icons/doc.png', 3, 3, '2026-01-13 09:00:00', '2026-01-13 09:00:00', true, true);

INSERT INTO dbo.entity_permissions (entity_id, actor_id, permission) VALUES
 (1, NULL, 1),
 (2, NULL, 1), (2, 2, 75),
 (9, 3, 11);

INSERT INTO dbo.subsites (entity_id, subsite_id, lineage, is_project_space, theme_id) VALUES
 (1, 0, '/0/', false, 1),
 (2, 1, '/0/1/', false, 2),
 (3, 2, '/0/2/', true, 1),
 (9, 3, '/0/3/', false, 1);

INSERT INTO dbo.files (file_revision_id, document_id, versioned_file_id, revision_number, file_name, title, tag, extension, icon, data) VALUES
 (1, 5, 1, 1, 'handbook.txt', 'Handbook text', 'main', '.txt', '/icons/txt.png', convert_to('Handbook, first edition', 'UTF8')),
 (2, 5, 1, 2, 'handbook.txt', 'Handbook text', 'main', '.txt', '/icons/txt.png', convert_to('Handbook, second edition', 'UTF8')),
 (3, 5, 2, 1, 'holidays.csv', 'Holidays', '', '.csv', '/icons/csv.png', convert_to('date,name' || chr(10) || '2026-12-25,Christmas', 'UTF8')),
 (4, 6, 3, 1, 'leave.txt', 'Leave rules', '', '.txt', '/icons/txt.png', convert_to('25 days', 'UTF8'));

INSERT INTO dbo.system_values (name, value) VALUES ('Version', '5.0.0');
