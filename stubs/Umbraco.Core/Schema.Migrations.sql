-- Stand-in for the CMS host: the migration entries per product (umbracoMigration), created on first start.
CREATE TABLE [umbracoMigration] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [name] nvarchar(255) NOT NULL,
  [createDate] datetime NOT NULL DEFAULT GETDATE(),
  [version] nvarchar(50) NOT NULL
);
