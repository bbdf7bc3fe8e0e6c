/*
 * Saves the posted values of one form page into a record and then advances the record. Without a
 * record id a new record is opened; with one, the stored record is resumed at that step.
 * FormSaveData returns the form and the record id so that the next post can continue the same
 * record.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Managers;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;

namespace Umbraco.Forms.MVC.Helpers
{
	public class FormSaveData
	{
		public Form Form { get; set; }
		public Guid RecordId{ get; set; }
	}

	public class FormRecordSaver
	{
		/// <summary>
		/// formStep is 1-based. Example: for a three-page form, posting step 3 without
		/// contourPrefClicked submits the record, step 2 moves to the next page, and any step with
		/// contourPrefClicked moves back.
		/// </summary>
		public static FormSaveData HandleContourFormSubmit(Guid FormId, string recordId, int formStep, ControllerContext context)
		{
			var result = new FormSaveData();

			Form f;
			var v = new Dictionary<Guid, List<object>>();

			using (var rs = new RecordStorage())
			{
				using (var fs = new FormStorage())
				{
					f = fs.GetForm(FormId);
					RecordService rec = null;

					if (!string.IsNullOrEmpty(recordId))
					{
						var rss = new RecordStorage();
						Record record = rss.GetRecord(new Guid(recordId));
						rss.Dispose();
						rec = new RecordService(f, record);
					}
					else
					{
						rec = new RecordService(f);	
					}

					try
					{
						if (!string.IsNullOrEmpty(recordId))
						{
							rec.Resume(formStep - 1);	
						}
						else
						{
							rec.Open();
						}

						foreach (FieldSet fieldset in rec.Form.Pages[formStep - 1].FieldSets)
						{
							foreach (Field fld in fieldset.Fields)
							{
								Field field = fld;
								fld.FieldType.AssociatedField = field;
								// AssociatedField is assigned just before ProcessValue so that the
								// field type reads this field's posted value from the request.
								List<object> temp = fld.FieldType.ProcessValue(context.HttpContext);
								
								v.Add(field.Id, temp);
							}
						}
						Record r = rec.Record;
					
						// A new record is inserted, with its IP and page id, before its record
						// fields are written, because each record field refers to r.Id.
						if (string.IsNullOrEmpty(recordId))
						{
							r.IP = context.HttpContext.Request.UserHostAddress;
							r.UmbracoPageId = ProviderManager.Instance.UmbracoContextProvider.CurrentPageId.ToString();
							rs.InsertRecord(r, f);
						}

						foreach (FieldSet fieldset in rec.Form.Pages[formStep - 1].FieldSets)
						{
							foreach (Field fld in fieldset.Fields)
							{
								Field field = fld;
								var values = v[field.Id];
								RecordField rxxf = r.GetRecordField(field.Id);
								// A field not yet in the record gets a new record field with a
								// fresh key. An existing record field has its values replaced and
								// updated.
								if (rxxf == null)
								{
									var id = Guid.NewGuid();
									var recordField = new RecordField
									{
										Field = field,
										Key = id,
										Record = r.Id,
										Values = values
									};
									using (var rfs = new RecordFieldStorage())
									{
										rfs.InsertRecordField(recordField);
									}
									r.RecordFields.Add(id, recordField);
								}
								else
								{
									rxxf.Values = values;
									using (var rfs = new RecordFieldStorage())
									{
										rfs.UpdateRecordField(rxxf);
									}
								}
							}
						}

						if (f.Pages.Count == formStep && string.IsNullOrEmpty(context.HttpContext.Request["contourPrefClicked"]))
						{
							rec.Submit();
						}
						else
						{
							if (string.IsNullOrEmpty(context.HttpContext.Request["contourPrefClicked"]))
							{
								rec.NextPage();
							}
							else
							{
								rec.PreviousPage();
							}
						}

						result.RecordId = r.Id;

					}
					finally
					{
						rec.Dispose();
					}
				}
			}

			result.Form = f;
			return result;
		}
	}
}
