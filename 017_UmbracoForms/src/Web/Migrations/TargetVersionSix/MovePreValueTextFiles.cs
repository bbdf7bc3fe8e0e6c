using Umbraco.Core.Logging;
using Umbraco.Core.Persistence.Migrations;
using Umbraco.Core.Persistence.SqlSyntax;
using Umbraco.Core;
using Umbraco.Core.IO;
using Umbraco.Core.Models;
using Umbraco.Core.Services;
using System;
using System.Linq;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Data.PrevalueSourceStorage;
using Umbraco.Core.Configuration;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.Web.Migrations.TargetVersionSix
{
    /// <summary>
    /// Order 3 of the 6.0.0 steps; it runs last.
    /// </summary>
    [Umbraco.Core.Persistence.Migrations.Migration("6.0.0", 3, "UmbracoForms")]
    public class MovePreValueTextFiles : MigrationBase
    {
        private readonly IMediaService _mediaService;
        private readonly Umbraco.Core.IO.MediaFileSystem _mediaFileSystem;
        private readonly PreValueTextFileStorage _textFileStorage;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sqlSyntax"></param>
        /// <param name="logger"></param>
        /// <see cref="MigrationBase.MigrationBase(ISqlSyntaxProvider, ILogger)"/>
        public MovePreValueTextFiles(ISqlSyntaxProvider sqlSyntax, ILogger logger)
            : base(sqlSyntax, logger)
        {
            _mediaService = Umbraco.Core.ApplicationContext.Current.Services.MediaService;
            _mediaFileSystem = FileSystemProviderManager.Current.MediaFileSystem;
            // Text files are stored under "PreValueTextFiles" in the Forms storage, in one
            // subfolder per source id.
            _textFileStorage = new PreValueTextFileStorage("PreValueTextFiles");
        }

        public override void Up()
        {
            using (var prevalueStorage = new Forms.Data.Storage.PrevalueSourceStorage())
            {
                // check if we have TextFile datatypes for PreVAlues used in Forms
                // and if these live in our media folder, convert them to our own system instead using IFileSystem
                var sourcesWithTextFiles = prevalueStorage.GetAllPrevalueSources().Where(x => x.FieldPreValueSourceTypeId == new Guid("35C2053E-CBF7-4793-B27C-6E97B7671A2D")).ToList();
                if (sourcesWithTextFiles.Any() == false)
                {
                    return;
                }

                Logger.Info<MovePreValueTextFiles>(string.Format("Found {0} PreValues that use TextFiles as media files that need migrating to Forms Storage", sourcesWithTextFiles.Count));

                // add them to our datastore and copy their files from the wwwroot/media folder to the IFileSystem provider
                // and we need to update the PrevalueSource's Setting > TextFile value from the 'text', to the path returned from saving the file in our storage provider
                // then, after all is updated in the Forms storage, lets delete the media files/item
                foreach (var prevalueSource in sourcesWithTextFiles)
                {
                    // The setting is read as a path in the media file system; a missing key throws
                    // and stops the whole step.
                    var textFilePath = prevalueSource.Settings["TextFile"];
                    
                    // files exists?
                    if (_mediaFileSystem.FileExists(textFilePath) == false)
                    {
                        Logger.Info<MovePreValueTextFiles>(string.Format("Cannot find the textfile '{0}' in the Media IFileSystem for the Forms PreValue '{1}'", textFilePath, prevalueSource.Name));
                        continue;
                    }
                    
                    var oldMedialPath = textFilePath;
                    var newPath = string.Empty;

                    // copy each file to our storage via a path generated based by name of file, and prevalueSource guid id
                    using (var fs = _mediaFileSystem.OpenFile(textFilePath))
                    {
                        // The path the file will be stored at relative to the configured Forms storage root media folder ('/Umbraco/FormUploads')
                        // NOTE: This will create sub folders for each PreValue using their guid, this is specifically because textfiles can have the same name
                        // and might need to be amended in the save method using the same logic as is used for the forms file upload field
                        var filename = _mediaFileSystem.GetFileName(textFilePath);
                        // The file is saved and the source updated before any media is deleted, so
                        // a failure here leaves the media copy in place.
                        _textFileStorage.SaveTextFile(fs, filename, prevalueSource.Id);

                        // The file storage is doing some checks, having a sub folder to store the file in based on guid per prevalue source, also having some 
                        // file path and file name checks (in the generate method), this means the path that is actually stored might not always be the path
                        // that was inputted, so we need to grab the file path after saving it here:
                        newPath = _textFileStorage.GenerateFilePath(filename, prevalueSource.Id);

                        // update the path/prevalue for the data source
                        prevalueSource.Settings["TextFile"] = newPath;

                        //and save
                        prevalueStorage.UpdatePreValueSource(prevalueSource);
                    }

                    //remove the file and item from the media folder
                    // do this outside using of fs otherwise file gets locked
                    var media = _mediaService.GetMediaByPath(textFilePath);
                    // Both the file on disk and the media item are removed; the stream must
                    // already be closed.
                    _mediaService.DeleteMediaFile(textFilePath);
                    // The path may have no media item: only an existing one is deleted.
                    if (media != null) _mediaService.Delete(media);

                    Logger.Info<MovePreValueTextFiles>(string.Format("Succesfully moved the Forms PreValue textfile for PreValue '{0}' from '{1}' to '{2}'", prevalueSource.Name, oldMedialPath, newPath));
                    
                }
            }
        }

        public override void Down()
        {

        }
    }

}
