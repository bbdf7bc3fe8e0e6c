/*
 * Forms migration step 6.0.0, order 1, that moves data files from the App_Plugins data folder into
 * App_Data. Up returns early, only logging, in three cases: a non-default Forms file system is in
 * use, the old folder is missing, or the new folder already holds files directly inside it. If
 * FilesRemoved has subscribers, the old file paths outside templates folders are gathered before
 * the move. They are then raised through that event after MoveDirectory has relocated everything.
 * Down does nothing, so the move cannot be reversed by a rollback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core.IO;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Data.Storage;
using System.Linq;

namespace Umbraco.Forms.Web.Migrations.TargetVersionSix
{
    [Umbraco.Core.Persistence.Migrations.Migration("6.0.0", 1, "UmbracoForms")]
    public class MoveFilesToAppData : MigrationBase
    {
        private const string OldPath = "~/App_Plugins/UmbracoForms/Data";
        private const string NewPath = "~/App_Data/UmbracoForms/Data";

        /// <summary>
        /// Raised once per successful move with the absolute paths the files had under the old
        /// folder. It fires only when a handler is attached and at least one such path was found.
        /// </summary>
        internal static event EventHandler<FormMigrationFilesEventArgs> FilesRemoved;
        
        public MoveFilesToAppData(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
        }

        public override void Up()
        {

            if (Forms.Data.Storage.FormsFileSystem.Instance.IsDefaultFileSystem == false)
            {
                Logger.Info<MoveFilesToAppData>("Will not attempt to migrate files from App_Plugins/UmbracoForms/Data to App_Data, as a custom Forms IFileSystem Provider is being used.");
                return;
            }

            var oldPath = IOHelper.MapPath(OldPath);
            if (!Directory.Exists(oldPath))
            {
                Logger.Info<MoveFilesToAppData>("There was no pre-existing folder found at /App_Plugins/UmbracoForms/Data to migrate to App_Data.");
                return;
            }

            var path = IOHelper.MapPath(NewPath);
            // GetFiles here is not recursive, so a new folder whose files all sit in subfolders
            // does not block the move.
            if (Directory.Exists(path) && Directory.GetFiles(path).Length != 0)
            {
                Logger.Info<MoveFilesToAppData>("There is already a /Data folder in Forms' file system with files. Will not attempt to move files here.");
                return;
            }

            var removedJsonFilePaths = new List<string>();
            // The path list is built only when someone listens, because the old paths disappear
            // once MoveDirectory runs.
            if (FilesRemoved != null)
            {
                // before were switching this around find all form .json files
                removedJsonFilePaths.AddRange(Directory.GetFiles(oldPath,
                    "*",
                    SearchOption.AllDirectories).Where(path1 => path1.ToLower().Contains(Path.DirectorySeparatorChar + "templates" + Path.DirectorySeparatorChar) == false));
            }

            Directory.CreateDirectory(path);
            MoveDirectory(oldPath, path);

            // the forms json files no longer exist in App_Plugins
            // fire an event to make sure they are remvoed from any mirror folder
            if (FilesRemoved != null && removedJsonFilePaths.Count > 0)
            {
                FilesRemoved(this, new FormMigrationFilesEventArgs(removedJsonFilePaths));
                Logger.Info<MoveFilesToAppData>(string.Format("Invoked 'FilesRemoved' event with {0} Form JSON file/s to cleanup these legacy files in git cloud project repo", removedJsonFilePaths.Count));
            }

            Logger.Info<MoveFilesToAppData>("Successfully moved Umbraco Forms data files from App_Plugins/UmbracoForms/Data to App_Data/UmbracoForms/Data");
        }

        /// <summary>
        /// Files are grouped by their containing folder. Each folder is rebuilt under the target,
        /// and the source folders are left in place after their files move out.
        /// </summary>
        private static void MoveDirectory(string source, string target)
        {
            // Trailing separators (this runtime's) are trimmed so the Replace below matches the prefix of each
            // folder path.
            var sourcePath = source.TrimEnd(Path.DirectorySeparatorChar, ' ');
            var targetPath = target.TrimEnd(Path.DirectorySeparatorChar, ' ');
            var files = Directory.EnumerateFiles(sourcePath, "*", SearchOption.AllDirectories)
                                 .GroupBy(Path.GetDirectoryName);
            foreach (var folder in files)
            {
                
                // dont bother moving the templates folder as we dont use it any more
                if (folder.Key.ToLower().Contains(Path.DirectorySeparatorChar + "templates")) continue;
                
                // Example: with source C:\site\App_Plugins\UmbracoForms\Data, the folder
                // ...\Data\forms maps to C:\site\App_Data\UmbracoForms\Data\forms.
                var targetFolder = folder.Key.Replace(sourcePath, targetPath);
                Directory.CreateDirectory(targetFolder);
                foreach (var file in folder)
                {
                    var targetFile = Path.Combine(targetFolder, Path.GetFileName(file));
                    // File.Move throws when the destination exists, so any existing copy is
                    // deleted first and the moved file wins.
                    if (File.Exists(targetFile)) File.Delete(targetFile);
                    File.Move(file, targetFile);
                }
            }
        }

        public override void Down()
        {

        }
    }

    /// <summary>
    /// Carries the list of absolute file paths given to FilesRemoved handlers.
    /// </summary>
    internal class FormMigrationFilesEventArgs : EventArgs
    {
        public FormMigrationFilesEventArgs(List<string> files)
        {
            Files = files;
        }

        public List<string> Files { get; set; }
    }
}
