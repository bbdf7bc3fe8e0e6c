CREATE TABLE IF NOT EXISTS [UFRecords] (
  [Id] uniqueidentifier NOT NULL PRIMARY KEY,
  [Form] uniqueidentifier NOT NULL,
  [Created] datetime NOT NULL,
  [Updated] datetime NOT NULL,
  [State] int NOT NULL,
  [CurrentPage] uniqueidentifier NULL,
  [UmbracoPageId] int NULL,
  [IP] nvarchar(255) NULL,
  [MemberKey] nvarchar(255) NULL
);
CREATE TABLE IF NOT EXISTS [UFRecordFields] (
  [Key] uniqueidentifier NOT NULL PRIMARY KEY,
  [Field] uniqueidentifier NOT NULL,
  [Record] uniqueidentifier NOT NULL,
  [DataType] nvarchar(50) NULL
);
CREATE TABLE IF NOT EXISTS [UFRecordDataString] (
  [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [Key] uniqueidentifier NOT NULL,
  [Value] ntext NULL
);
CREATE TABLE IF NOT EXISTS [UFrecordsXml] (
  [Id] uniqueidentifier NOT NULL PRIMARY KEY,
  [Form] uniqueidentifier NOT NULL,
  [Xml] ntext NULL,
  [Page] int NULL,
  [Created] datetime NOT NULL
);
CREATE TABLE IF NOT EXISTS [UFUserSecurity] (
  [User] nvarchar(50) NOT NULL PRIMARY KEY,
  [ManageForms] bit NOT NULL,
  [ManageDataSources] bit NOT NULL,
  [ManagePreValueSources] bit NOT NULL,
  [ManageWorkflows] bit NOT NULL
);
CREATE TABLE IF NOT EXISTS [UFUserFormSecurity] (
  [Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [User] nvarchar(50) NOT NULL,
  [Form] uniqueidentifier NOT NULL,
  [HasAccess] bit NOT NULL,
  [SecurityType] int NOT NULL,
  [AllowInEditor] bit NOT NULL
);
