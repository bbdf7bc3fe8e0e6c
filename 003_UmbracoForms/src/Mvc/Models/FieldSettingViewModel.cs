/*
 * Holds one field setting as a key and value pair for views.
 */
using System.Web.Mvc;
using System.ComponentModel.DataAnnotations;

namespace Umbraco.Forms.Mvc.Models
{
	public class FieldSettingViewModel
	{
		public string Key { get; set; }
		public string Value { get; set; }
	}
}
