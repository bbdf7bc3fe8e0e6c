-- Stand-in for the CMS host: the members' login data (cmsMember, one row per member node), created on first start.
CREATE TABLE [cmsMember] (
  [nodeId] int NOT NULL PRIMARY KEY,
  [Email] nvarchar(1000) NOT NULL DEFAULT '',
  [LoginName] nvarchar(1000) NOT NULL DEFAULT '',
  [Password] nvarchar(1000) NOT NULL DEFAULT ''
);
