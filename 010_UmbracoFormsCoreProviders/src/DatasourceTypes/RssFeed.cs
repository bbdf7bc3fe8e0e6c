/*
 * Defines a form data source type with one setting, Path, and a helper that loads that path as an
 * XML document from the web server's disk. It reports no mapped or available fields, and its
 * validation checks only for an empty Path.
 */
using System.Collections.Generic;
using System.Net.Mail;
using System.Xml;
using System.Web;
using System;
using Umbraco.Forms.Core.Attributes;
using Umbraco.Forms.Core.Enums;

namespace Umbraco.Forms.Core.Providers.DatasourceTypes
{
	public class RssFeed : FormDataSourceType		
	{
		public RssFeed()
		{
			this.Id = new Guid("B4AA509A-2CCA-4fae-A0DB-925184A9ABE4");
			this.Name = "RSS feed";
			this.Description = "Uses an external Rss feed as datastorage";
		}


		private string @path;

		[Setting("Path", description = "Relative path to file eg: '/data/xmldata.xml'", control = "Umbraco.Forms.Core.FieldSetting.TextField")]
		public string Path
		{
			get { return @path; }
			set { @path = value; }

		}


		private XmlDocument doc()
		{
			if (!String.IsNullOrEmpty(Path))
			{
				// MapPath turns the relative setting, such as '/data/xmldata.xml', into a physical
				// path, which needs a current HttpContext.
				var filePath = HttpContext.Current.Server.MapPath(Path);
				var doc = new XmlDocument();
				// Clearing the resolver stops Load from fetching external DTDs or entities named
				// in the file.
				doc.XmlResolver = null;
				doc.Load(filePath);

				return doc;
			}

			return null;

		}


		public override Dictionary<object, FormDataSourceField> GetMappedFields()
		{
			// Each call returns a new empty map.
			return new Dictionary<object, FormDataSourceField>();
		}


		/// <summary>
		///  Implementation of the AvailableFields Method
		/// </summary>
		/// <returns></returns>
		public override Dictionary<object, FormDataSourceField> GetAvailableFields()
		{
			return new Dictionary<object, FormDataSourceField>();
		}


		/// <summary>
		///  Implementation of the ValidateSettings Method
		/// </summary>
		/// <returns></returns>		
		public override List<Exception> ValidateSettings()
		{
			var exceptions = new List<Exception>();


			// A null Path passes this check, because only an exact empty string adds the error.
			if (this.Path == String.Empty)
			{
				var ex = new Exception("'Path' setting has not been set");
				exceptions.Add(ex);
			}

			return exceptions;
		}


		public override void Dispose()
		{

		}

	}


}
