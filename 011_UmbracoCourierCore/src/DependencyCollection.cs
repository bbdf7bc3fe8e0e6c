using System;
using System.Collections.Generic;
using System.Linq;
using Umbraco.Courier.Core.Enums;

namespace Umbraco.Courier.Core
{
	/// <summary>
	/// Duplicates are blocked only by this class's Add. Add hides List.Add rather than overriding
	/// it, so Insert, AddRange, Remove or a call through a List&lt;Dependency&gt; reference leave
	/// _keys out of step with the list.
	/// </summary>
	public class DependencyCollection : List<Dependency>, IDisposable
	{
		/// <summary>
		/// Holds ItemId.UniqueKey() of every added dependency. Exists checks only this set, not the
		/// list.
		/// </summary>
		private readonly HashSet<string> _keys;

		/// <summary>
		/// Creates a new collection of dependencies and associates them with a parent item
		/// </summary>
		/// <param name="itemId"></param>
		[Obsolete("Use the constructor without the item id dependency instead")]
		public DependencyCollection(ItemIdentifier itemId)
		{
			_keys = new HashSet<string>();
		}

		/// <summary>
		/// Creates a new collection of dependencies
		/// </summary>
		public DependencyCollection()
		{
			_keys = new HashSet<string>();
		}

		/// <summary>
		/// A null dependency is ignored. A duplicate by unique key is ignored, keeping the first
		/// one added.
		/// </summary>
		public new void Add(Dependency dependency)
		{
			if (dependency == null) return;
			if (Exists(dependency) == false)
			{
				base.Add(dependency);
				_keys.Add(dependency.ItemId.UniqueKey());
			}
		}

		[Obsolete("Use the method that supplies a full ItemIdentifier instead")]
		public void Add(string id, Guid provider)
		{
			// A null or empty id adds nothing.
			if (string.IsNullOrEmpty(id)) return;
			Add(new Dependency(new ItemIdentifier(id, provider)));
		}

		/// <summary>
		/// Adds a dependency based on hte itemid
		/// </summary>
		/// <param name="itemid"></param>
		public void Add(ItemIdentifier itemid)
		{
			// itemid must not be null.
			Add(new Dependency(itemid.Id, itemid));
		}

		[Obsolete("This is no longer used and will be removed in future versions")]
		public List<ItemConflict> Compare(DependencyCollection other)
		{
			List<ItemConflict> conflicts = new List<ItemConflict>();

			// Sorts both collections in place, so calling Compare reorders this and other.
			this.Sort();
			other.Sort();

			// A count mismatch yields a single conflict holding both counts, for example 3 and 5,
			// with no per-item check.
			if (other.Count != this.Count)
			{
				ItemConflict conflict = new ItemConflict();
				conflict.ConflictDescription = "Item has a different set of dependecies then the current version";
				conflict.ConflictKey = "dependencie";
				conflict.ConflictType = ItemConflictType.ClientUpdateServerUpdate;
				conflict.ClientValue = this.Count;
				conflict.ServerValue = other.Count;
				conflicts.Add(conflict);
				return conflicts;
			}

			var self = this.GetEnumerator();
			var otherSelf = other.GetEnumerator();

			// The counts are equal here, so both enumerators end together. Only the first
			// differing pair is reported, and an empty list means every pair matched.
			while (self.MoveNext() && otherSelf.MoveNext())
			{
				int compareVal = self.Current.CompareTo(otherSelf.Current);

				if (compareVal != 0)
				{
					ItemConflict conflict = new ItemConflict();
					conflict.ConflictDescription = string.Format("Item dependecy '{0}' is not equal to the same dependency on the current version", self.Current.Name);
					conflict.ConflictKey = "dependency." + self.Current.Name;
					conflict.ConflictType = ItemConflictType.ClientUpdateServerUpdate;
					conflict.ClientValue = self.Current.Name;
					conflict.ServerValue = otherSelf.Current.Name;

					conflicts.Add(conflict);

					return conflicts;
				}
			}

			return conflicts;
		}

		/// <summary>
		/// Determines whether the supplied dependency is in the collection
		/// </summary>
		/// <param name="dependency"></param>
		/// <returns></returns>
		public bool Exists(Dependency dependency)
		{
			// dependency must not be null.
			return _keys.Contains(dependency.ItemId.UniqueKey());
		}

		/// <summary>
		/// Determines whether the supplied itemid is in the collection
		/// </summary>
		/// <param name="itemid"></param>
		/// <returns></returns>
		public bool Exists(ItemIdentifier itemid)
		{
			return _keys.Contains(itemid.UniqueKey());
		}

		public void Dispose()
		{
		}
	}
}
