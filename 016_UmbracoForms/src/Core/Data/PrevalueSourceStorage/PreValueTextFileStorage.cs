/*
 * Stores, reads and deletes the text files behind prevalue sources in the forms file system.
 * GenerateFilePath puts each file under its own folder, named by the prevalue id, inside the
 * configured root folder, and DeleteTextFile later removes that whole folder. The read and write
 * methods serialize file access on one static lock shared by every instance. The writing and
 * deleting methods do their work inside a scope that they complete only after the file work
 * returns.
 */
namespace Umbraco.Forms.Core.Data.PrevalueSourceStorage
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;
    using Umbraco.Core;
    using Umbraco.Core.IO;
	using Umbraco.Forms.Data.Storage;

    public class PreValueTextFileStorage
    {
        private string _folderName;

        /// <summary>
        /// The lock is static, so instances built with different folder names still exclude one
        /// another.
        /// </summary>
        internal static readonly object FileLock = new object();

        protected virtual FormsFileSystem FileSystem
        {
            get { return FormsFileSystem.Instance; }
        }

        public PreValueTextFileStorage(string folderName = "PreValueTextFiles")
        {
            _folderName = folderName;
        }

        public void DeleteTextFile(string filePath)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                // This keeps everything up to and including the last slash, so
                // "PreValueTextFiles/abc/list.txt" becomes "PreValueTextFiles/abc/", and every
                // file in that folder is deleted.
                filePath = filePath.Substring(0, filePath.LastIndexOf('/') + 1);
                
                foreach (var file in this.FileSystem.GetFiles(filePath))
                {
                    lock (FileLock)
                    {
                        FileSystem.DeleteFile(file);
                    }
                }
                lock (FileLock)
                {
                    FileSystem.DeleteDirectory(filePath, true);
                }

                scope.Complete();
            }
        }
       
        public void SaveTextFile( // public: 017 MovePreValueTextFiles calls it
            Stream fileContentStream, string filename, Guid preValueId)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                lock (FileLock)
                {
                    string path = GenerateFilePath(filename, preValueId);

                    FileSystem.AddFile(path, fileContentStream);

                    // The caller's stream is disposed here, so callers must not use it after this
                    // call.
                    fileContentStream.Dispose();
                }
                scope.Complete();
            }
        }

        public List<PreValue> GetTextFilePreValues(string filePath)
        {
            var result = new List<PreValue>();

            lock (FileLock)
            {
                using (var reader = new StreamReader(FileSystem.OpenFile(filePath)))
                {
                    int i = 0;
                    // Lines are split on '\n', and a trailing '\r' is then stripped, so both
                    // "\r\n" and "\n" endings read back the same.
                    foreach (var value in reader.ReadToEnd().Split('\n'))
                    {
                        // Lines that are blank after trimming are skipped without using up an
                        // index, so "a\r\n\r\nb" gives ids 0 and 1, and the kept values keep any
                        // other spaces.
                        if (!string.IsNullOrEmpty(value.Trim()))
                        {
                            var newValue = value.Replace("\r", "");
                            
                            PreValue preValue = new PreValue() { 
                               Id = i,
                               Value = newValue,
                               SortOrder = i
                            };

                            result.Add(preValue);
                            
                            i++;
                        }
                    }
                }
            }
            return result;
        }

        public void SaveValuesIntoFile(List<string> values, string filePath)
        {
            using (var scope = ApplicationContext.Current.ScopeProvider.CreateScope())
            {
                lock (FileLock)
                {
                    // The values are joined with Environment.NewLine, and GetTextFilePreValues
                    // splits them apart again on '\n' and strips '\r'.
                    var text = string.Join(Environment.NewLine, values);

                    using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(text)))
                    {
                        FileSystem.AddFile(filePath, stream, true);
                    }
                }
                scope.Complete();
            }
        }

        public string GenerateFilePath(string filename, Guid preValueId)
        {
            // The result is folder/guid/filename, which is the layout DeleteTextFile relies on
            // when it trims the path back to the guid folder.
            return string.Concat(_folderName, "/", preValueId, "/", filename);
        }
    }
}
