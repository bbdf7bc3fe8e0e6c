using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Umbraco.Courier.Core.Enums;
using Umbraco.Courier.Core.Helpers;

// Unused alias of a type that does not exist (it clashed with class Extensions).
//using LinqExtensions = Umbraco.Courier.Core.Extensions.LinqExtensions;

namespace Umbraco.Courier.Core
{
	/// <summary>
	/// A collection of resources that are assigned to a Workset
	/// </summary>
	
	public class ResourceCollection : List<Resource>
	{
	    /// <summary>
	    /// Holds the TemporaryStoragePath of every resource added here, so duplicates are detected
	    /// by storage path rather than by Name.
	    /// </summary>
	    private readonly HashSet<string> _keys;
		private readonly ItemIdentifier _itemId;

		private ResourceCollection()
		{
            _keys = new HashSet<string>();
		}

		public ResourceCollection(ItemIdentifier itemId)
			: this()
		{
			_itemId = itemId;
		}

		/// <summary>
		/// Add a Resource to the collection
		/// </summary>
		/// <param name="resource"></param>
		public new void Add(Resource resource)
		{
		    // Null resources are ignored, and a resource whose storage path is already held is
		    // dropped without notice.
		    if (resource != null && !Exists(resource))
		    {
		        base.Add(resource);
                _keys.Add(resource.TemporaryStoragePath);
		    }
		}

        /// <summary>
        /// Adds a file path to the collection
        /// </summary>
        /// <param name="filePath"></param>
	    public bool TryAdd(string filePath)
	    {
	        return TryAdd(filePath, string.Empty);
	    }

		[Obsolete("Use TryAdd instead")]
		public void Add(string filePath)
		{
			TryAdd(filePath, string.Empty);
		}

        /// <summary>
        /// Adds a file path to the collection, setting the temporary folder
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="temporaryFolder"></param>
		public bool TryAdd(string filePath, string temporaryFolder)
		{
			// Returns false for a missing file, and nothing is added.
			if (!IO.FileExists(filePath))
				return false;

			string itemRelativeFilePath = filePath.TrimStart('~');
			// Rooted paths are made relative before the ignore check, so ignore rules always see
			// the same form of path.
			if (Path.IsPathRooted(filePath))
				itemRelativeFilePath = IO.MakeRelative(filePath).TrimStart('~');

			// include check
			if (IO.IgnoreFile(itemRelativeFilePath))
			    return false;

			var resource = new Resource{Name = filePath, PackageFromPath = filePath, ExtractToPath = filePath };
            // With no folder, "~\media\a.jpg" is stored as "media\a.jpg". With folder "tmp", only
            // the file name is kept, giving "tmp\a.jpg", so same-named files from different
            // folders collide and the later one is dropped.
            if (string.IsNullOrEmpty(temporaryFolder))
                resource.TemporaryStoragePath = itemRelativeFilePath.TrimStart('~').TrimStart('\\');
            else
                resource.TemporaryStoragePath = temporaryFolder + IO.DirSepChar + new FileInfo(filePath).Name;

            if (!Exists(resource))
            {
                base.Add(resource);
                _keys.Add(resource.TemporaryStoragePath);
            }
		    // True even when a duplicate was skipped; false only for a missing or ignored file.
		    return true;
		}

        /// <summary>
        /// Adds a file path to the collection, setting the temporary folder
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="temporaryFolder"></param>
        [Obsolete("Use TryAdd instead")]
		public void Add(string filePath, string temporaryFolder)
		{
			TryAdd(filePath, temporaryFolder);
		}

		/// <summary>
		/// Compare to another ResourceCollection an return a list of any conflicts that are found
		/// </summary>
		/// <param name="other"></param>
		/// <returns></returns>
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "Umbraco.Courier.Core.Resource.Compare(Umbraco.Courier.Core.Resource)")]
		public List<ItemConflict> Compare(ResourceCollection other)
		{
			var conflicts = new List<ItemConflict>();

			// Both lists are sorted in place, so the caller's order changes too.
			// Resource is not IComparable; sort by the storage path.
			this.Sort((a, b) => string.CompareOrdinal(a.TemporaryStoragePath, b.TemporaryStoragePath));
			other.Sort((a, b) => string.CompareOrdinal(a.TemporaryStoragePath, b.TemporaryStoragePath));

			//check item counts first
			if (other.Count != Count)
			{
				var conflict = new ItemConflict();
				conflict.ConflictDescription = "Item has a different set of resources then the current version";
				conflict.ConflictKey = "resources";
				conflict.ConflictType = ItemConflictType.ClientUpdateServerUpdate;
				conflict.ClientValue = Count;
				conflict.ServerValue = other.Count;

				conflicts.Add(conflict);
				return conflicts;
			}

			return conflicts;
		}

	    public bool Exists(Resource resource)
	    {
	        return _keys.Contains(resource.TemporaryStoragePath);
	    }
	}
}
