/*
 * Holds a form, its id, the current step, whether submission was handled, and its record.
 */
using System;
using Umbraco.Forms.Core;

namespace Umbraco.Forms.MVC.Models
{
	public class FormViewModel
	{
		public Guid FormId { get; set; }

		public Form Form { get; set; }

        public int FormStep { get; set; }

		public bool SubmitHandled { get; set; }

        public string RecordId { get; set; }

        public Record Record { get; set; }
	}
}
