/*
 * Reads repository definitions from the configuration XML nodes under the repository XPath and
 * builds Repository objects with the execution context given at construction. GetAll keeps only
 * repositories with a non-null Provider, and GetByAlias finds one node by alias and loads the
 * provider settings from that node. Count and GetAllAliases read the same node list without
 * building any repositories.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace Umbraco.Courier.Core.Storage
{
	public class RepositoryStorage
	{

		/// <summary>
		/// Every lookup shares this XPath, and GetByAlias appends an alias predicate to it.
		/// </summary>
		private static string xpathRoot = "/configuration/repositories/repository";

		private readonly ExecutionContext _ctx;

		public RepositoryStorage(ExecutionContext ctx)
		{
			_ctx = ctx;
		}

		public List<Repository> GetAll()
		{
			var repositories = new List<Repository>();

			XmlNodeList nodeList = Context.Current.Settings.GetConfigurationNodeList(xpathRoot);

			foreach (XmlNode node in nodeList)
			{
				var repo = new Repository(node, _ctx);
				// Entries with a null Provider are dropped, so the result can be shorter than
				// Count().
				if (repo.Provider != null)
				{
					repositories.Add(repo);
				}
			}
			return repositories;
		}

		public List<string> GetAllAliases()
		{
			var aliases = new List<string>();

			XmlNodeList nodeList = Context.Current.Settings.GetConfigurationNodeList(xpathRoot);

			foreach (XmlNode n in nodeList)
			{
				var a = n.Attributes.GetNamedItem("alias");
				// Nodes without an alias attribute are skipped rather than added as null.
				if (a != null)
				{
					aliases.Add(a.Value);
				}
			}

			return aliases;
		}

		public Repository GetByAlias(string alias)
		{

			if (string.IsNullOrEmpty(alias))
				return null;


			// The alias goes in as an XPath string literal so that quotes inside it cannot end the
			// expression early.
			XmlNode node = Context.Current.Settings.GetConfigurationNode(xpathRoot + " [@alias = " + ToXPathLiteral(alias) + "]");

			if (node == null)
				return null;

			var repo = new Repository(node, _ctx);
			repo.Provider.LoadSettings(node);

			return repo;
		}

		/// <summary>
		/// Chooses a quoting style the value cannot break: it's becomes "it's", and a value holding
		/// both quote kinds, a'b"c, becomes concat('a',"'",'b"c').
		/// </summary>
		private static string ToXPathLiteral(string value)
		{
			if (!value.Contains("'"))
				return "'" + value + "'";

			if (!value.Contains("\""))
				return "\"" + value + "\"";

			return "concat('" + value.Replace("'", "',\"'\",'") + "')";
		}

		public int Count()
		{
			XmlNodeList nodeList = Context.Current.Settings.GetConfigurationNodeList(xpathRoot);
			return nodeList.Count;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		[Obsolete("This is not used and will be removed in future versions")]
		public void SaveOrUpdate(Repository repo)
		{
		}
	}
}
