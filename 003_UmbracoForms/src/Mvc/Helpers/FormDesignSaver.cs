/*
 * Writes a form edited in the designer back to storage. Save updates the form-level settings, then
 * hands the designer HTML to SaveWithoutSettings. SaveWithoutSettings parses that HTML and
 * rebuilds the form's pages, fieldsets, fields, settings and prevalues from it. Elements of class
 * page, fieldset and field are matched to stored items by a rel attribute holding a Guid, and
 * elements without rel become new items. Stored items whose ids are missing from the markup are
 * collected before the rebuild and deleted after the rebuilt form is saved. Exceptions raised
 * after the cache is cleared are logged and returned as false.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;
using Fizzler.Systems.HtmlAgilityPack;
using HtmlAgilityPack;
using Umbraco.Forms.Core;
using Umbraco.Forms.Core.Enums;
using Umbraco.Forms.Core.Providers;
using Umbraco.Forms.Core.Services;
using Umbraco.Forms.Data;
using Umbraco.Forms.Data.Storage;
using Umbraco.Framework;

namespace Umbraco.Forms.MVC.Helpers
{
	public class FormDesignSaver
	{
		/// <summary>
		/// Applies the settings arguments to the stored form and saves it, then returns the result
		/// of rebuilding the structure from value. indicationtype must name a FormFieldIndication
		/// member, because Enum.Parse throws otherwise and the method returns false. sendToPage is
		/// stored in its string form.
		/// </summary>
		public static bool Save(string guid, string name, bool manualapproval, string message, HiveId sendToPage, string requiredmessage, string invalidmessage, bool showvalsum, bool hidefieldval, string value, string indicationtype, string indicator, bool disablestylesheet, bool saverecordlocaly)
		{
			// Runs before the try block, so an exception here reaches the caller instead of
			// producing false.
			CacheService.ClearCacheItem(guid);
			try
			{
				Guid fid = new Guid(guid);
				var fs = new FormStorage();
				Form f = fs.GetForm(fid);
				f.Name = name;
				f.ManualApproval = manualapproval;
				f.RequiredErrorMessage = requiredmessage;
				f.InvalidErrorMessage = invalidmessage;
				f.ShowValidationSummary = showvalsum;
				f.HideFieldValidation = hidefieldval;
				f.MessageOnSubmit = message;
				f.Indicator = indicator;
				f.FieldIndicationType = (FormFieldIndication)Enum.Parse(typeof(FormFieldIndication), indicationtype.ToString());
				f.DisableDefaultStylesheet = disablestylesheet;
				f.StoreRecordsLocally = saverecordlocaly;
				f.GoToPageOnSubmit = sendToPage.ToString();
				// The settings are saved and the storage is disposed before SaveWithoutSettings
				// loads the form again. That reload therefore starts from the updated settings,
				// and its own UpdateForm keeps them.
				fs.UpdateForm(f);
				fs.Dispose();
				return SaveWithoutSettings(guid, value);
			}
			catch (Exception e)
			{
				LogHelper.Error(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the form identified by guid from the designer HTML in design and returns true
		/// on success. A rel value that is not a valid Guid makes the method return false.
		/// </summary>
		public static bool SaveWithoutSettings(string guid, string design)
		{
			CacheService.ClearCacheItem(guid);
			try
			{
				Guid fid = new Guid(guid);
				var fs = new FormStorage();
				Form f = fs.GetForm(fid);
				
				var doc = new HtmlDocument();
				doc.LoadHtml(design);
				var root = doc.DocumentNode;

				//check for deleted fields
				var fieldsids = new List<Guid>();
				// The query runs over the whole document, so ids are gathered across all pages. A
				// field moved to another fieldset keeps its id and is not deleted. Example: stored
				// fields A, B and C with markup holding rel A, rel C and one element without rel
				// gives fieldsToDelete = [B], and the element without rel becomes a new field.
				foreach (HtmlNode field in root.QuerySelectorAll(".field"))
				{
					if (field.Attributes["rel"] != null)
					{
						fieldsids.Add(new Guid(field.Attributes["rel"].Value));
					}
				}
				var allf = new List<Field>();
				foreach (Page p in f.Pages)
				{
					foreach (FieldSet fsi in p.FieldSets)
					{
						allf.AddRange(fsi.Fields);
					}
				}

				var fieldsToDelete = new List<Guid>();
				foreach (Field field in allf)
				{
					if (!fieldsids.Contains(field.Id))
					{
						fieldsToDelete.Add(field.Id);
					}
				}

				//check for deleted fieldsets
				var fieldsetids = new List<Guid>();
				// Uses the same matching as for fields, but at fieldset level, comparing against
				// the fieldsets of every stored page.
				foreach (HtmlNode fldset in root.QuerySelectorAll(".fieldset"))
				{
					if (fldset.Attributes["rel"] != null)
					{
						fieldsetids.Add(new Guid(fldset.Attributes["rel"].Value));
					}
				}
				var allfs = new List<FieldSet>();
				foreach (Page p in f.Pages)
				{
					allfs.AddRange(p.FieldSets);
				}

				var fieldsetToDelete = new List<Guid>();
				foreach (FieldSet fs1 in allfs)
				{
					if (!fieldsetids.Contains(fs1.Id))
					{
						fieldsetToDelete.Add(fs1.Id);
					}
				}

				//check for deleted pages
				var pageids = new List<Guid>();
				foreach (HtmlNode page in root.QuerySelectorAll(".page"))
				{
					if (page.Attributes["rel"] != null)
					{
						pageids.Add(new Guid(page.Attributes["rel"].Value));
					}
				}
				// Holds only the ids of stored pages that are absent from the markup; these pages
				// are deleted after the save.
				var allPages = new List<Guid>();
				foreach (Page p in f.Pages)
				{
					if (!pageids.Contains(p.Id))
					{
						allPages.Add(p.Id);
					}
				}

				//clear all the fieldsets
				f.Pages.Clear();

				// Pages, fieldsets, fields and prevalues take SortOrder from counters that start
				// at 0 within each parent and follow document order, so the markup order becomes
				// the stored order.
				int pagesequence = 0;
				foreach (HtmlNode page in root.QuerySelectorAll(".page"))
				{
					Page p = null;
					if (page.Attributes["rel"] != null)
					{
						//fetch page
						var ps = new PageStorage();
						 // Loading the existing page keeps the properties the markup does not set;
						 // only the caption, sort order and fieldsets are overwritten below.
						 p = ps.GetPage(new Guid(page.Attributes["rel"].Value));
						ps.Dispose();
					}
					else
					{
						p = Page.CreatePage();
					}

					var pagename = string.Empty;
					// The placeholder text "Click to edit" is saved as an empty caption. Any other
					// text is stored after stripping, e.g. "\n  Contact\n" becomes "Contact".
					if (StripLineBreaks(page.QuerySelector(".pagename").InnerText) != "Click to edit")
					{
						pagename = StripLineBreaks(page.QuerySelector(".pagename").InnerText);
					}

					p.Caption = pagename;
					p.SortOrder = pagesequence;

					//Remove the fieldsets assosiated with the page
					p.FieldSets.Clear();

					int fieldsetsequence = 0;
					foreach (HtmlNode fieldset in page.QuerySelectorAll(".fieldset"))
					{
						FieldSet fs1 = null;
						if (fieldset.Attributes["rel"] != null)
						{
							//fetch fieldset
							var fss = new FieldSetStorage();
							fs1 = fss.GetFieldSet(new Guid(fieldset.Attributes["rel"].Value));
							fss.Dispose();
						}
						else
						{
							fs1 = FieldSet.Create();
						}
						var fieldsetname = string.Empty;
						if (StripLineBreaks(fieldset.QuerySelector(".fieldsetname").InnerText) != "Click to edit")
						{
							fieldsetname = StripLineBreaks(fieldset.QuerySelector(".fieldsetname").InnerText);
						}
						fs1.Caption = fieldsetname;
						fs1.SortOrder = fieldsetsequence;
						int fieldsequence = 0;
						fs1.Fields.Clear();

						foreach (HtmlNode field in fieldset.QuerySelectorAll(".field"))
						{
							//fetch field
							Field f1 = null;
							if (field.Attributes["rel"] != null)
							{
								var fds = new FieldStorage();
								f1 = fds.GetField(new Guid(field.Attributes["rel"].Value));
								fds.Dispose();
							}
							else
							{
								f1 = Field.Create();
							}
							
							// fieldcaption, fieldtype, fieldmandatory and fieldregex are read
							// without null checks, so a .field element missing any of them throws
							// and the method returns false. The optional attributes below leave
							// the field's current value when they are absent.
							f1.Caption = StripLineBreaks(field.Attributes["fieldcaption"].Value);
							f1.SortOrder = fieldsequence;
								
							
							// fieldtype holds a provider Guid; the resolved provider decides below
							// whether prevalues are processed.
							f1.FieldType = FieldTypeProviderCollection.Instance.GetProvider(new Guid(field.Attributes["fieldtype"].Value));
							// Convert.ToBoolean accepts "true" or "false" in any letter case and
							// throws on other text.
							f1.Mandatory = Convert.ToBoolean(field.Attributes["fieldmandatory"].Value);
							f1.RegEx = field.Attributes["fieldregex"].Value;
							if (field.Attributes["fieldtooltip"] != null)
								f1.ToolTip = field.Attributes["fieldtooltip"].Value;
							//DataSource
							if (field.Attributes["fielddatasourcefield"] != null)
								f1.DataSourceFieldKey = field.Attributes["fielddatasourcefield"].Value;

							if (field.Attributes["fieldrequirederrormessage"] != null)
								f1.RequiredErrorMessage = field.Attributes["fieldrequirederrormessage"].Value;

							if (field.Attributes["fieldinvaliderrormessage"] != null)
								f1.InvalidErrorMessage = field.Attributes["fieldinvaliderrormessage"].Value;
								
							//Field Settings, i.e. aditonal properties
							f1.Settings.Clear();
							// Settings are replaced rather than merged. Each .additionalsetting
							// element with a non-empty rel becomes a key/value pair with its inner
							// text, and elements without rel are dropped.
							foreach (HtmlNode addsetting in field.QuerySelectorAll(".additionalsetting"))
							{
								if (addsetting.Attributes["rel"] != null && !string.IsNullOrEmpty(addsetting.Attributes["rel"].Value))
								{
									var setting = new Setting<string, string>
									              	{
									              		Key = addsetting.Attributes["rel"].Value,
									              		Value = addsetting.InnerText
									              	};

									f1.Settings.Add(setting);
								}
							}

							#region FieldPrevalues for datatype (prevalues)
							if (f1.FieldType.SupportsPrevalues)
							{
								var usecurrentbasedoncaption = true;
								// An empty type attribute means no explicit source, so the default
								// provider is used. A Guid in that attribute selects a stored
								// prevalue source.
								if (field.QuerySelector(".fieldprevalues").Attributes["type"].Value != string.Empty)
								{
									var pvss = new PrevalueSourceStorage();
									FieldPreValueSource pvs = pvss.GetPrevalueSource(new Guid(field.QuerySelector(".fieldprevalues").Attributes["type"].Value));
									pvss.Dispose();
									f1.PreValueSource = pvs;
									usecurrentbasedoncaption = false;
								}
								else
								{
									f1.PreValueSource = FieldPreValueSource.GetDefaultProvider();
									usecurrentbasedoncaption = true;
								}

								// Prevalues are synchronised only when the source type implements
								// IFieldPreValueCrudSupport. For other sources, the markup's
								// .prevalue elements are ignored.
								if (typeof(IFieldPreValueCrudSupport).IsAssignableFrom(f1.PreValueSource.Type.GetType()))
								{
									// Stale values are removed unless the field is new and uses
									// the default source. Removal deletes every current value
									// whose Id is not among the rel attributes of the .prevalue
									// elements.
									if (field.Attributes["rel"] != null || !usecurrentbasedoncaption)
									{
										//remove removed prevalues
										var ids = new List<string>();
										foreach (HtmlNode pv in field.QuerySelectorAll(".prevalue"))
										{
											HtmlAttribute attr = pv.Attributes["rel"];
											if (attr != null && !string.IsNullOrEmpty(attr.Value))
											{
												ids.Add(attr.Value);
											}
										}
									    Field fld = null;
									    if (f1.Id != Guid.Empty)
									    {
									        fld = f1;
									    }
										var currentvalues = f1.PreValueSource.Type.GetPreValues(fld);
										foreach (PreValue v in currentvalues)
										{
											if (!ids.Contains(v.Id.ToString()))
											{
												((IFieldPreValueCrudSupport)f1.PreValueSource.Type).DeleteValue(v);
											}
										}
									}

									int sequence = 0;
									// Each .prevalue element becomes a PreValue in document order,
									// with HTML entities decoded, e.g. "Red &amp; Blue" becomes
									// "Red & Blue". An element with a non-empty rel keeps that id;
									// otherwise the id from PreValue.Create stays.
									foreach (HtmlNode prevalue in field.QuerySelectorAll(".prevalue"))
									{
										HtmlAttribute rel = prevalue.Attributes["rel"];
										string val = HttpUtility.HtmlDecode(prevalue.InnerText);

										var v = PreValue.Create();
										v.Value = StripLineBreaks(val);
										v.SortOrder = sequence;
										if (rel != null && !string.IsNullOrEmpty(rel.Value))
										{
											v.Id = rel.Value;
										}

										f1.PreValues.Add(v);
										sequence++;
									}
								}
							}
							#endregion
							fs1.Fields.Add(f1);
							fieldsequence++;
						}
						
						p.FieldSets.Add(fs1);
						fieldsetsequence++;
					}
					f.Pages.Add(p);
					pagesequence++;
				}
				// The rebuilt form is stored before the deletions below, so stale fields,
				// fieldsets and pages are removed only after the new structure is saved.
				fs.UpdateForm(f);
				fs.Dispose();

				//lets delete all the fields
				var frs = new FieldStorage();
				foreach (Guid g in fieldsToDelete)
				{
					frs.DeleteField(frs.GetField(g));
				}
				frs.Dispose();

				//lets delete all the fieldsets
				var fsts = new FieldSetStorage();
				foreach (Guid g in fieldsetToDelete)
				{
					fsts.DeleteFieldSet(fsts.GetFieldSet(g));
				}
				fsts.Dispose();

				//lets delete all the pages
				var pgs = new PageStorage();
				foreach (Guid g in allPages)
				{
					pgs.DeletePage(pgs.GetPage(g));
				}
				pgs.Dispose();

				//now, lets find cookies and remove the once
				System.Web.HttpCookieCollection coll = System.Web.HttpContext.Current.Request.Cookies;
				// Expires the first request cookie whose name contains the prefix followed by the
				// form id with its dashes removed, by sending that cookie back with yesterday's
				// expiry. This needs a current HTTP request; outside one, the access throws and
				// the method returns false after the form has already been saved.
				for (int i = 0; i < coll.AllKeys.Length; i++)
				{
					string key = coll[i].Name;
					const string smd = "SpryMedia_DataTables_entries";
					var id = f.Id;
					if(key.Contains(smd + id.ToString().Replace("-", "")))
					{
						var co = coll[i];
						co.Expires = DateTime.Now.AddDays(-1);
						System.Web.HttpContext.Current.Response.Cookies.Add(co);
						break;
					}
				}

				return true;
			}
			catch (Exception e)
			{
				LogHelper.Error(e.ToString());
				return false;
			}
		}

		/// <summary>
		/// Removes every "\n" and then trims surrounding whitespace, so an interior "\r" is kept.
		/// </summary>
		private static string StripLineBreaks(string value)
		{
			return value.Replace("\n", "").Trim();
		}
	}
}
