/*
 * Provides one shared Forms file system, created lazily under a lock from the provider manager and
 * falling back to a physical folder under App_Data. It also records whether that fallback was
 * used.
 */
using Umbraco.Core;
using Umbraco.Core.IO;

namespace Umbraco.Forms.Data.Storage
{
	[FileSystemProvider("forms")]
	public class FormsFileSystem : FileSystemWrapper
	{
		public const string FormsStoragePath = "~/App_Data/UmbracoForms/Data/";

		public FormsFileSystem(IFileSystem wrapped) : base(wrapped)
		{
		}

		private static readonly object InstanceLock = new object();
		private static FormsFileSystem _instance;

		public bool IsDefaultFileSystem { get; private set; }

		public static FormsFileSystem Instance
		{
			get
			{
				lock (InstanceLock)
				{
					if (_instance != null)
						return _instance;

					var isDefault = false;
					_instance = FileSystemProviderManager.Current.GetFileSystemProvider<FormsFileSystem>(() =>
					{
						// Set only inside the fallback factory, so IsDefaultFileSystem shows
						// whether the factory ran.
						isDefault = true;
						return new PhysicalFileSystem(FormsStoragePath);
					});

					_instance.IsDefaultFileSystem = isDefault;

					return _instance;
				}
			}
		}
	}
}
