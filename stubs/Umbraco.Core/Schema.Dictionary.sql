-- Stand-in for the CMS host's dictionary tables (languages, dictionary keys, texts per language); not the host itself.
CREATE TABLE [umbracoLanguage] (
  [id] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [languageISOCode] nvarchar(10) NULL,
  [languageCultureName] nvarchar(100) NULL
);
CREATE TABLE [cmsDictionary] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [id] uniqueidentifier NOT NULL,
  [parent] uniqueidentifier NULL,
  [key] nvarchar(1000) NOT NULL
);
CREATE TABLE [cmsLanguageText] (
  [pk] int IDENTITY(1,1) NOT NULL PRIMARY KEY,
  [languageId] int NOT NULL,
  [UniqueId] uniqueidentifier NOT NULL,
  [value] nvarchar(1000) NOT NULL
);
INSERT INTO [umbracoLanguage] ([languageISOCode], [languageCultureName]) VALUES ('en-US', 'en-US');
