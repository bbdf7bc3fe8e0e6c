-- Stand-in for the CMS host (not the host itself): the host's tables that the deployment add-on's NHibernate
-- mappings and SQL read and write (content types, property types and data, data types, templates, macros,
-- media, tags, members types, relations, domains, public access, redirect URLs). SQL CE dialect, run through
-- the SQL CE stand-in. The host's fixed rows (root node, recycle bins) are in Schema.sql with umbracoNode.
CREATE TABLE [cmsPropertyTypeGroup] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [contenttypeNodeId] int NOT NULL,
  [text] nvarchar(255) NULL,
  [sortorder] int NOT NULL DEFAULT 0,
  [uniqueID] uniqueidentifier NULL
);
CREATE TABLE [cmsPropertyType] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [dataTypeId] int NOT NULL,
  [contentTypeId] int NOT NULL,
  [propertyTypeGroupId] int NULL,
  [Alias] nvarchar(255) NULL,
  [Name] nvarchar(255) NULL,
  [sortOrder] int NOT NULL DEFAULT 0,
  [mandatory] bit NOT NULL DEFAULT 0,
  [validationRegExp] nvarchar(255) NULL,
  [Description] nvarchar(2000) NULL,
  [uniqueID] uniqueidentifier NULL
);
CREATE TABLE [cmsContentType2ContentType] (
  [parentContentTypeId] int NOT NULL,
  [childContentTypeId] int NOT NULL,
  PRIMARY KEY ([parentContentTypeId], [childContentTypeId])
);
CREATE TABLE [cmsContentTypeAllowedContentType] (
  [Id] int NOT NULL,
  [AllowedId] int NOT NULL,
  [SortOrder] int NOT NULL DEFAULT 0,
  PRIMARY KEY ([Id], [AllowedId])
);
CREATE TABLE [cmsDocumentType] (
  [contentTypeNodeId] int NOT NULL,
  [templateNodeId] int NOT NULL,
  [IsDefault] bit NOT NULL DEFAULT 0,
  PRIMARY KEY ([contentTypeNodeId], [templateNodeId])
);
CREATE TABLE [cmsDataType] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [nodeId] int NOT NULL,
  [propertyEditorAlias] nvarchar(255) NULL,
  [dbType] nvarchar(50) NULL
);
CREATE TABLE [cmsDataTypePreValues] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [datatypeNodeId] int NOT NULL,
  [value] ntext NULL,
  [sortorder] int NOT NULL DEFAULT 0,
  [alias] nvarchar(50) NULL
);
CREATE TABLE [cmsContentVersion] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [ContentId] int NOT NULL,
  [VersionId] uniqueidentifier NOT NULL,
  [VersionDate] datetime NOT NULL DEFAULT GETDATE()
);
CREATE TABLE [cmsMedia] (
  [versionId] uniqueidentifier NOT NULL PRIMARY KEY,
  [nodeId] int NOT NULL,
  [mediaPath] nvarchar(255) NULL
);
CREATE TABLE [cmsPropertyData] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [contentNodeId] int NOT NULL,
  [versionId] uniqueidentifier NULL,
  [propertytypeid] int NOT NULL,
  [dataInt] int NULL,
  [dataDecimal] decimal(38,6) NULL,
  [dataDate] datetime NULL,
  [dataNvarchar] nvarchar(500) NULL,
  [dataNtext] ntext NULL
);
CREATE TABLE [cmsTags] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [tag] nvarchar(200) NULL,
  [group] nvarchar(100) NULL,
  [parentId] int NULL
);
CREATE TABLE [cmsTagRelationship] (
  [nodeId] int NOT NULL,
  [tagId] int NOT NULL,
  [propertyTypeId] int NOT NULL,
  PRIMARY KEY ([nodeId], [propertyTypeId], [tagId])
);
CREATE TABLE [cmsTemplate] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [nodeId] int NOT NULL,
  [alias] nvarchar(100) NULL,
  [design] ntext NULL
);
CREATE TABLE [cmsMacro] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [uniqueId] uniqueidentifier NULL,
  [macroUseInEditor] bit NOT NULL DEFAULT 0,
  [macroRefreshRate] int NOT NULL DEFAULT 0,
  [macroAlias] nvarchar(255) NULL,
  [macroName] nvarchar(255) NULL,
  [macroScriptType] nvarchar(255) NULL,
  [macroScriptAssembly] nvarchar(255) NULL,
  [macroXSLT] nvarchar(255) NULL,
  [macroCacheByPage] bit NOT NULL DEFAULT 1,
  [macroCachePersonalized] bit NOT NULL DEFAULT 0,
  [macroDontRender] bit NOT NULL DEFAULT 0,
  [macroPython] nvarchar(255) NULL
);
CREATE TABLE [cmsMacroProperty] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [uniquePropertyId] uniqueidentifier NULL,
  [editorAlias] nvarchar(255) NULL,
  [macro] int NOT NULL,
  [macroPropertySortOrder] tinyint NOT NULL DEFAULT 0,
  [macroPropertyAlias] nvarchar(50) NULL,
  [macroPropertyName] nvarchar(255) NULL
);
CREATE TABLE [cmsMemberType] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [NodeId] int NOT NULL,
  [propertytypeId] int NOT NULL,
  [memberCanEdit] bit NOT NULL DEFAULT 0,
  [viewOnProfile] bit NOT NULL DEFAULT 0
);
CREATE TABLE [umbracoDomains] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [domainDefaultLanguage] int NULL,
  [domainRootStructureID] int NULL,
  [domainName] nvarchar(255) NULL
);
CREATE TABLE [umbracoRelationType] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [typeUniqueId] uniqueidentifier NULL,
  [dual] bit NOT NULL DEFAULT 0,
  [parentObjectType] uniqueidentifier NOT NULL,
  [childObjectType] uniqueidentifier NOT NULL,
  [name] nvarchar(255) NULL,
  [alias] nvarchar(100) NULL
);
CREATE TABLE [umbracoRelation] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [parentId] int NOT NULL,
  [childId] int NOT NULL,
  [relType] int NOT NULL,
  [datetime] datetime NOT NULL DEFAULT GETDATE(),
  [comment] nvarchar(1000) NULL
);
CREATE TABLE [umbracoAccess] (
  [id] uniqueidentifier NOT NULL PRIMARY KEY,
  [nodeId] int NOT NULL,
  [loginNodeId] int NOT NULL,
  [noAccessNodeId] int NOT NULL,
  [createDate] datetime NOT NULL DEFAULT GETDATE(),
  [updateDate] datetime NOT NULL DEFAULT GETDATE()
);
CREATE TABLE [umbracoAccessRule] (
  [id] uniqueidentifier NOT NULL PRIMARY KEY,
  [accessId] uniqueidentifier NOT NULL,
  [ruleValue] nvarchar(255) NULL,
  [ruleType] nvarchar(255) NULL,
  [createDate] datetime NOT NULL DEFAULT GETDATE(),
  [updateDate] datetime NOT NULL DEFAULT GETDATE()
);
CREATE TABLE [umbracoRedirectUrl] (
  [id] uniqueidentifier NOT NULL PRIMARY KEY,
  [contentKey] uniqueidentifier NOT NULL,
  [createDateUtc] datetime NOT NULL,
  [url] nvarchar(255) NULL,
  [urlHash] nvarchar(40) NULL
);
