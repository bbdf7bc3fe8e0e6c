-- Stand-in for the CMS host: the host's own tables that the parts read and write, created on the
-- site's first start (SQL CE dialect, run through the SQL CE stand-in). Later parts add theirs here.
CREATE TABLE [umbracoNode] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [trashed] bit NOT NULL DEFAULT 0,
  [parentID] int NOT NULL,
  [nodeUser] int NULL,
  [level] int NOT NULL,
  [path] nvarchar(150) NOT NULL,
  [sortOrder] int NOT NULL,
  [uniqueID] uniqueidentifier NULL,
  [text] nvarchar(255) NULL,
  [nodeObjectType] uniqueidentifier NULL,
  [createDate] datetime NOT NULL DEFAULT GETDATE()
);
CREATE TABLE [cmsContentType] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [nodeId] int NOT NULL,
  [alias] nvarchar(255) NULL,
  [icon] nvarchar(255) NULL,
  [thumbnail] nvarchar(255) NULL DEFAULT 'folder.png',
  [description] nvarchar(1500) NULL,
  [isContainer] bit NOT NULL DEFAULT 0,
  [allowAtRoot] bit NOT NULL DEFAULT 0
);
CREATE TABLE [cmsContent] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [nodeId] int NOT NULL,
  [contentType] int NOT NULL
);
CREATE TABLE [cmsDocument] (
  [nodeId] int NOT NULL,
  [published] bit NOT NULL,
  [documentUser] int NOT NULL,
  [versionId] uniqueidentifier NOT NULL PRIMARY KEY,
  [text] nvarchar(255) NOT NULL,
  [releaseDate] datetime NULL,
  [expireDate] datetime NULL,
  [updateDate] datetime NOT NULL DEFAULT GETDATE(),
  [templateId] int NULL,
  [newest] bit NOT NULL DEFAULT 0
);
CREATE TABLE [cmsContentXml] (
  [nodeId] int NOT NULL PRIMARY KEY,
  [xml] ntext NOT NULL
);
CREATE TABLE [umbracoUserType] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [userTypeAlias] nvarchar(50) NULL,
  [userTypeName] nvarchar(255) NOT NULL,
  [userTypeDefaultPermissions] nvarchar(50) NULL
);
CREATE TABLE [umbracoUser] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [userDisabled] bit NOT NULL DEFAULT 0,
  [userNoConsole] bit NOT NULL DEFAULT 0,
  [userType] int NOT NULL,
  [startStructureID] int NULL,
  [startMediaID] int NULL,
  [userName] nvarchar(255) NOT NULL,
  [userLogin] nvarchar(125) NOT NULL,
  [userPassword] nvarchar(500) NULL,
  [userEmail] nvarchar(255) NOT NULL,
  [userLanguage] nvarchar(10) NULL
);
CREATE TABLE [umbracoUser2app] (
  [user] int NOT NULL,
  [app] nvarchar(50) NOT NULL
);
-- The host's fixed nodes: content root (-1) and the content (-20) and media (-21) recycle bins.
INSERT INTO [umbracoNode] ([id], [trashed], [parentID], [nodeUser], [level], [path], [sortOrder], [uniqueID], [text], [nodeObjectType]) VALUES (-1, 0, -1, 0, 0, '-1', 0, '916724a5-173d-4619-b97e-b9de133dd6f5', 'SYSTEM DATA: umbraco master root', 'ea7d8624-4cfe-4578-a871-24aa946bf34d');
INSERT INTO [umbracoNode] ([id], [trashed], [parentID], [nodeUser], [level], [path], [sortOrder], [uniqueID], [text], [nodeObjectType]) VALUES (-20, 0, -1, 0, 0, '-1,-20', 0, '0f582a79-1e41-4cf0-bfa0-76340651891a', 'Recycle Bin', '01bb7ff2-24dc-4c0c-95a2-c24ef72bbac8');
INSERT INTO [umbracoNode] ([id], [trashed], [parentID], [nodeUser], [level], [path], [sortOrder], [uniqueID], [text], [nodeObjectType]) VALUES (-21, 0, -1, 0, 0, '-1,-21', 0, 'bf7c7cbc-952f-4518-97a2-69e9c7b33842', 'Recycle Bin', 'cf3d8e34-1c1c-41e9-ae56-878b57b32113');
INSERT INTO [umbracoUserType] ([id], [userTypeAlias], [userTypeName], [userTypeDefaultPermissions]) VALUES (1, 'admin', 'Administrators', 'CADMOSKTPIURZ:5F7');
INSERT INTO [umbracoUserType] ([id], [userTypeAlias], [userTypeName], [userTypeDefaultPermissions]) VALUES (2, 'editor', 'Editors', 'CADMOSKTPUZ:5F');
INSERT INTO [umbracoUser] ([id], [userType], [userName], [userLogin], [userPassword], [userEmail], [userLanguage]) VALUES (0, 1, 'Administrator', 'admin', NULL, 'admin@localhost', 'en');
INSERT INTO [umbracoUser] ([id], [userType], [userName], [userLogin], [userPassword], [userEmail], [userLanguage]) VALUES (1, 2, 'Editor', 'editor', NULL, 'editor@localhost', 'en');
INSERT INTO [umbracoUser2app] ([user], [app]) VALUES (0, 'content');
INSERT INTO [umbracoUser2app] ([user], [app]) VALUES (0, 'courier');
INSERT INTO [umbracoUser2app] ([user], [app]) VALUES (0, 'contour');
INSERT INTO [umbracoUser2app] ([user], [app]) VALUES (0, 'settings');
INSERT INTO [umbracoUser2app] ([user], [app]) VALUES (1, 'courier');
INSERT INTO [umbracoUser2app] ([user], [app]) VALUES (1, 'contour');
