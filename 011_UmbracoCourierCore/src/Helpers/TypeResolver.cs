using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Compilation;
using Umbraco.Courier.Core.Logging;

namespace Umbraco.Courier.Core.Helpers
{
	[Obsolete("DO NOT USE THIS!")]
	[Serializable]
	public class TypeResolver : MarshalByRefObject
	{
		/// <summary>
		/// Loads all assemblies from the specified path into the AppDomain
		/// </summary>
		/// <param name="path"></param>
		/// <param name="filePattern"></param>
		public static void LoadAssembliesIntoAppDomain(string path, string filePattern)
		{
			// Searches for *.dll in path and all its subfolders. A file that fails to load is
			// logged and skipped, but a missing folder throws to the caller.
			PreLoadAssembliesFromPath(path);
		}

		/// <summary>
		/// Loads a single assembly (*.dll) into the AppDomain
		/// </summary>
		/// <param name="path"></param>
		public static void LoadAssemblyIntoAppDomain(string path)
		{
			PreloadAssemblyfromPath(path);
		}

		private static IEnumerable<string> GetBinFolders()
		{
			var binFolders = new List<string>();
			// HttpContext.Current is set only while serving an ASP.NET request; otherwise the
			// application base directory is used instead of the web bin folder.
			if (HttpContext.Current != null)
			{
				//This also includes the primary bin dir
				binFolders.Add(HttpRuntime.BinDirectory);
			}
			else
			{
				binFolders.Add(AppDomain.CurrentDomain.BaseDirectory);
			}

			return binFolders;
		}

		private static void PreLoadDeployedAssemblies()
		{
			foreach (string directory in GetBinFolders())
			{
				PreLoadAssembliesFromPath(directory);
			}
		}

		private static void PreLoadAssembliesFromPath(string p)
		{
			FileInfo[] fileInfoArray = null;
			fileInfoArray = new DirectoryInfo(p).GetFiles("*.dll", SearchOption.AllDirectories);

			foreach (var fi in fileInfoArray)
			{
				// Each file has its own try, so one unreadable or non-.NET file does not stop the
				// remaining files from loading.
				try
				{
					PreloadAssemblyfromPath(fi.FullName);
				}
				catch (Exception e)
				{
					CourierLogHelper.Error<TypeResolver>("Error in PreLoadAssembliesFromPath", e);
				}

			}
		}

		private static void PreloadAssemblyfromPath(string p)
		{
			//now we need to make sure it's not already loaded, so first we'll get all assemblies referenced by the current app domain.
			//then we need to see if the assembly reference name that we want to load already is in the AppDomain, if so we won't do it.
			if (!File.Exists(p))
				throw new IOException("File: " + p + " not found");

			// Reads only the assembly name without loading the file, so the already-loaded check
			// below can run first.
			var thisAsse = AssemblyName.GetAssemblyName(p);

			if (thisAsse == null)
				throw new IOException("Assembly could not loaded from: " + p);

			//if it's not loaded then load it into this domain
			if (!AppDomain.CurrentDomain.GetAssemblies().Any(assembly => AssemblyName.ReferenceMatchesDefinition(thisAsse, assembly.GetName())))
				{
					// Reached only when no assembly in the AppDomain matches this name, so a
					// matching assembly is not loaded twice.
					Assembly.Load(thisAsse);
				}
		}
	}
}
