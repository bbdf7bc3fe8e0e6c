CREATE TABLE [UCUserSettings] ([User] nvarchar(50) NOT NULL, [Key] nvarchar(250) NOT NULL, [Value] nvarchar(2500) NULL,
  CONSTRAINT [PK_UCUserSettings] PRIMARY KEY ([User], [Key]))
