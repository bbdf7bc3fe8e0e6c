/*
 * Manages revision folders under the mapped revisions path, where each revision is a directory
 * with revision, resources, virtual resources and settings subfolders. Create builds that layout,
 * and Save writes a Revision's item streams and resource bytes into it after clearing the target
 * folder. GetFromDirectory reads a folder back, loads a dependency graph file if one exists and,
 * unless lazy loading is asked for, fills the item and resource collections. Every write path goes
 * through EnsureWithinFolder, so keys holding ".." cannot reach outside the revision folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Umbraco.Courier.Core.Collections.Manifests;
using Umbraco.Courier.Core.ProviderModel;
using Umbraco.Courier.Core.Helpers;

namespace Umbraco.Courier.Core.Storage
{
	public class RevisionStorage
		: IDisposable
	{
		
		private readonly ExecutionContext _ctx;

        public RevisionStorage(ExecutionContext ctx)
        {
            
            _ctx = ctx;

        }

		/// <summary>
		/// Names are trimmed and existing folders are kept, so calling this again on the same name
		/// leaves the folder layout intact.
		/// </summary>
		public void Create(string name)
		{
			var path = Context.Current.MapPath(Settings.revisionsPath).Trim();
			path = Path.Combine(path, name.Trim());
			
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

			// Create Revision folder
			var revisionFolder = Path.Combine(path, Settings.RevisionFolderName);
			if (!Directory.Exists(revisionFolder))
			{
				Directory.CreateDirectory(revisionFolder);
			}

			// Create Resources folder
			var resourceFolder = Path.Combine(path, Settings.ResourcesFolderName);
			if (!Directory.Exists(resourceFolder))
			{
				Directory.CreateDirectory(resourceFolder);
			}

			// Create Virtual Resources folder
			var virtualResourcesFolder = Path.Combine(path, Settings.VirtualResourcesFolderName);
			if (!Directory.Exists(virtualResourcesFolder))
			{
				Directory.CreateDirectory(virtualResourcesFolder);
			}

			// Create Settings folder
			var settingsFolder = Path.Combine(path, Settings.SettingsFolderName);
			if (!Directory.Exists(settingsFolder))
			{
				Directory.CreateDirectory(settingsFolder);
			}

			RevisionManifest.CreateFromRevisionName(name);
		}


        /// <summary>
        /// A revision folder that does not exist is ignored.
        /// </summary>
        public void Delete(string name)
        {
            var path = Context.Current.MapPath(Settings.revisionsPath).Trim();
            path = Path.Combine(path, name.Trim());

            if (Directory.Exists(path))
            {
                // Remove folder.
                DeleteDirectory(path);
            }
        }

		public static void DeleteDirectory(string path)
		{
			IO.DeleteDirectory(path);
		}


		public void Dispose()
		{
			
		}

		/// <summary>
		/// Creates the revisions root if it is absent, so a fresh install gets an empty list
		/// instead of an exception.
		/// </summary>
		public List<string> GetAllLocalRevisions()
		{
			var sortedRevisions = new List<string>();
			var folderpath = Context.Current.MapPath(Settings.revisionsPath);

			if (!Directory.Exists(folderpath))
			{
				Directory.CreateDirectory(folderpath);
			}
			
			foreach(var d in Directory.GetDirectories(Context.Current.MapPath(Settings.revisionsPath)))
			{

				var dirInfo = new DirectoryInfo(d);
				// Folders whose names start with "__" are left out of the listing.
				if (!dirInfo.Name.Trim().StartsWith("__"))
				{
					sortedRevisions.Add(dirInfo.Name.Trim());
				}
			}

			return sortedRevisions;

		}

        
		/// <summary>
		/// Gets a revision from a directory.
		/// </summary>
		public Revision GetFromDirectory(string name, string directory) 
		{
			return GetFromDirectory(name, directory, false);
		}

		/// <summary>
		/// A rooted directory is used as it is, and a bare name such as rev1 resolves to
		/// MapPath(revisionsPath/rev1). A relative path with separators, such as ~/x/rev1, is
		/// mapped directly.
		/// </summary>
		public Revision GetFromDirectory(string name, string directory, bool lazyLoad)
		{
			Revision revision = new Revision
			{
				ResourceCollection = new SerializableDictionary<string, ResourceItem>(),
				RevisionCollection = new SerializableDictionary<string, RevisionItem>(),
				Name = name,
				Directory = directory
			};

			var path = directory.Trim();
			if (!Path.IsPathRooted(path))
			{
				if (path.Contains('/') == false && path.Contains('\\') == false)
					path = Context.Current.MapPath(Path.Combine(Settings.revisionsPath, directory.Trim()));
				else
					path = Context.Current.MapPath(path);
			}
			var dirInfo = new DirectoryInfo(path);
			revision.LastModified = dirInfo.LastWriteTime;

			// The placeholder name "_revision" is replaced by the actual folder name, while the
			// name parameter keeps its value for the graph path.
			if (name == "_revision")
			{
				
				revision.Name = dirInfo.Name;
				
			}

			var revisionFolder = Path.Combine(path.Trim(), Settings.RevisionFolderName.Trim());
			var virtualResourcesFolder = Path.Combine(path.Trim(), Settings.VirtualResourcesFolderName.Trim());
			var resourceFolder = Path.Combine(path.Trim(),Settings.ResourcesFolderName.Trim());

			// This names a file called .couriergraph inside a subfolder named after the name
			// argument, for example C:\r\rev1\rev1\.couriergraph when path is C:\r\rev1 and name
			// is rev1.
			var graphPath = Path.Combine(path.Trim(), name, ".couriergraph");


			// Load Graph
			if(File.Exists(graphPath))
			{
				var doc = new XmlDocument();
				doc.Load(graphPath);
				// revision.Graph is assigned only when the graph file exists.
				var graph = new DependencyGraph(_ctx, ItemProviderCollection.Instance, false);
				graph.Compile(doc, _ctx);

				revision.Graph = graph;
				doc = null;		 

			}
			
			// With lazyLoad set, no file contents are read, and only the name, directory,
			// timestamp and graph are filled.
			if (!lazyLoad)
			{
				
				// Collect any children from the revision, using the manifest

				revision.AddFolderToManifest(_ctx, revisionFolder, "*.courier", SearchOption.AllDirectories );


				// Collect any resources from the resource folder, but this time resources reside in the revision folder so
				// it requires us to be lenient with path structure.

				CollectResourcesFromFolder(Settings.ResourcesFolderName, resourceFolder, false, ref revision);
				// Files from this folder go to VirtualResourceCollection with Virtual set to true.
				CollectResourcesFromFolder(Settings.VirtualResourcesFolderName, virtualResourcesFolder, true, ref revision);


				// Collect other files (e.g. comparisons) that are in the revision folder

				foreach (var f in new DirectoryInfo(path).GetFiles("*.*", SearchOption.TopDirectoryOnly))
				{
					// Top-level files get keys starting with "../", so they cannot clash with the
					// folder-relative keys, which start with "/".
					var r = new ResourceItem();
					r.FilePath = "../" + f.Name;
					r.Virtual = false;
					r.FileContent = File.ReadAllBytes(f.FullName);

					// Add the resource to the collection
					revision.ResourceCollection.Add(r.FilePath, r);
				}

			}
			return revision;
		}

		/// <summary>
		/// The target folder falls back from Directory to Name and then to "Revision" plus the
		/// current ticks, so a revision with neither still gets a unique folder.
		/// </summary>
		public void Save(Revision revision)
		{
			var directory = revision.Directory;

			if (string.IsNullOrEmpty(directory))
			{
				directory = revision.Name;
			}

			if (string.IsNullOrEmpty(directory))
			{
				directory = "Revision" + DateTime.Now.Ticks;
			}

			Save(revision, directory);
		}

        public void SaveRevisionItem(RevisionItem item, string directory)
        {
            // Normalises the stored path; on Windows ~/css/site.css becomes css\site.css, which
            // then combines under the revision folder.
            var itemMd5 = item.FilePath.Replace('/', IO.DirSepChar).Replace("~", "").TrimStart(IO.DirSepChar);

            var revisionDirectory = Path.Combine(Context.Current.MapPath(Settings.revisionsPath), directory);
            var p = Path.Combine(revisionDirectory, Settings.RevisionFolderName, itemMd5);
            // The containment check runs before any folder is created, so a path that escapes
            // leaves nothing behind on disk.
            EnsureWithinFolder(revisionDirectory, p);
            var parent = Path.GetDirectoryName(p);
            EnsureDirectory(parent, false);
            
            using (var sr = item.GetFileStream())
            {
                // When the item has no stream, nothing is written, although the parent folder has
                // already been made.
                if (sr == null)
                    return;

                using (var destination = File.Create(p))
                {
                    sr.CopyTo(destination);	
                }
            }
        }

        /// <summary>
        /// Same normalisation as SaveRevisionItem, but writes the byte content into the resources
        /// folder and overwrites any existing file.
        /// </summary>
        public void SaveResourceItem(ResourceItem item, string directory)
        {
            var itemMd5 = item.FilePath.Replace('/', IO.DirSepChar).Replace("~", "").TrimStart(IO.DirSepChar);

            var revisionDirectory = Path.Combine(Context.Current.MapPath(Settings.revisionsPath), directory);
            var p = Path.Combine(revisionDirectory, Settings.ResourcesFolderName, itemMd5);
            EnsureWithinFolder(revisionDirectory, p);
            var parent = Path.GetDirectoryName(p);
            EnsureDirectory(parent, false);
            File.WriteAllBytes(p, item.FileContent);
        }

		/// <summary>
		/// Passing true to EnsureDirectory deletes an existing folder recursively, so anything on
		/// disk that is not in this revision is lost.
		/// </summary>
		public void Save(Revision revision, string directory)
		{

			var path = directory;
			if (!Path.IsPathRooted(directory))
			{
				path = Path.Combine(Context.Current.MapPath(Settings.revisionsPath), directory);
			}

			// Make sure this directory exits
			EnsureDirectory(path, true);

			// Save each item
			foreach (var kvp in revision.RevisionCollection)
			{
				// Items live under <revision>/revision/, where GetFromDirectory and
				// SaveRevisionItem read and write them.
				var itemMd5 = path.TrimEnd(IO.DirSepChar) + IO.DirSepChar + Settings.RevisionFolderName + IO.DirSepChar + kvp.Key.Trim(IO.DirSepChar);
				EnsureWithinFolder(path, itemMd5);

				// The parent folder is everything before the last separator of the target file
				// path.
				var parent = itemMd5.Substring(0, itemMd5.LastIndexOf(IO.DirSepChar));

				if(!Directory.Exists(parent))
				{
					Directory.CreateDirectory(parent);
				}
				using(var fs = kvp.Value.GetFileStream())
				{
					if(fs == null)
					{
						// A missing item stream skips that item only, not the rest.
						continue;
					}
					using(var destination = File.Create(itemMd5))
					{
						fs.CopyTo(destination);
					}
				}
			}

			// Save resources
			foreach (var kvp in revision.ResourceCollection)
			{
				// Keys are trimmed of separators at both ends so that they combine under the
				// resources folder instead of restarting at a root.
				var path2 = path.TrimEnd(IO.DirSepChar) + IO.DirSepChar + Settings.ResourcesFolderName + IO.DirSepChar + kvp.Key.Trim(IO.DirSepChar);
				EnsureWithinFolder(path, path2);
				SaveFile(path2, kvp.Value.FileContent);
			}

			// Save virtual resources
			foreach (var kvp in revision.VirtualResourceCollection)
			{
				// Virtual resources have their own folder, so they reload as virtual.
				var path2 = path.TrimEnd(IO.DirSepChar) + IO.DirSepChar + Settings.VirtualResourcesFolderName + IO.DirSepChar + kvp.Key.Trim(IO.DirSepChar);
				EnsureWithinFolder(path, path2);
				SaveFile(path2, kvp.Value.FileContent);
			}
		}

		/// <summary>
		/// Both paths are made absolute first, and the trailing separator keeps C:\r\rev1 from
		/// matching C:\r\rev10\x. For example, rev1\resources\..\..\other\x resolves to
		/// C:\r\other\x and throws.
		/// </summary>
		private static void EnsureWithinFolder(string folder, string filePath)
		{
			var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			var full = Path.GetFullPath(filePath);
			if (!full.StartsWith(root, StringComparison.OrdinalIgnoreCase))
			{
				throw new UnauthorizedAccessException("The path '" + filePath + "' is outside of the folder '" + folder + "'.");
			}
		}

		private static void CreateFolder(string path)
		{
			if (!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}

		}

		private static void SaveFile(string path, byte[] contents)
		{
			// The path is already absolute, so the folder is made where the file below is
			// written.
			var directory = path;

			var fileInfo = new FileInfo(directory);
			var fileDirectory = fileInfo.Directory.FullName;
			// Creates the containing folder before writing, because the resource keys can contain
			// subfolders.
			CreateFolder(fileDirectory.TrimEnd('\\'));

			// Null or empty content produces a zero-byte file, so the resource still exists on
			// reload.
			if (contents == null || contents.Length == 0)
			{
				File.Create(path).Close();
				return;
			}
			File.WriteAllBytes(path, contents);
		}

		/// <summary>
		/// Relative names resolve under the revisions path. A missing folder is created, and an
		/// existing one is emptied only when clear is true.
		/// </summary>
		private static void EnsureDirectory(string directory, bool clear)
		{
			var path = directory;
			if (!Path.IsPathRooted(directory))
			{
				path = Path.Combine(Context.Current.MapPath(Settings.revisionsPath), directory);
			}

			if(!Directory.Exists(path))
			{
				Directory.CreateDirectory(path);
			}
			else
			{
				if(clear)
				{
					Directory.Delete(path, true);
					Directory.CreateDirectory(path);
				}
			}
		}
		
		/// <summary>
		/// Walks the folder recursively and keys each file by its path relative to the folder with
		/// '/' separators. On Windows, resources\css\site.css under path resources gives the key
		/// /css/site.css.
		/// </summary>
		private static void CollectResourcesFromFolder(string folderName, string path, bool virtualResources, ref Revision revision)
		{
			if (Directory.Exists(path))
			{
				 // we're gonna use a temp dictionary so that we can de-duplicate as we store resources in the revision
				var res = new SerializableDictionary<string, ResourceItem>();
				res.Clear();
				
				foreach (var f in new DirectoryInfo(path).GetFiles("*.*", SearchOption.AllDirectories))
				{
					var r = new ResourceItem();

					// Skips files directly inside dot-prefixed folders, .md5 files and anything
					// under a __backup path.
					if (!f.Directory.Name.StartsWith(".")
						&& f.Extension != ".md5"
						&& !f.FullName.Contains("__backup"))
					{
						var directory = f.Directory.FullName.Substring(path.Length);
						var relativePath = string.Concat(directory, IO.DirSepChar, f.Name).Replace('\\','/');
						// If a relative path repeats, the first file found is kept.
						if (!res.ContainsKey(relativePath))
						{
							r.FilePath = relativePath;
							r.Virtual = virtualResources;
							
							// Files whose extension matches Settings.fileExt, compared without
							// case or dot, are left out of resources.
							if(f.Extension.Trim('.').ToLower() != Settings.fileExt.ToLower())
							{
								r.FileContent = File.ReadAllBytes(f.FullName);

								res.Add(relativePath, r);
							}
						}
					}
				}

				// Entries are copied into the revision afterwards, and Add throws if the revision
				// collection already holds the same key.
				foreach (var kv in res)
				{
					if (kv.Key != null)
					{
						if (virtualResources)
						{
							revision.VirtualResourceCollection.Add(kv.Key, kv.Value);
						}
						else
						{
							revision.ResourceCollection.Add(kv.Key, kv.Value);
						}
					}
				}
			}
		}

	}
}
