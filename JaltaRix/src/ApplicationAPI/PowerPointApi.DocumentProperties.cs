/*
 * Fills a PowerPoint presentation with data from the database. Most query methods pick an SQL
 * template from resources by server version, escape the key values and run the query through
 * _aData. The resulting columns are merged into the document's custom properties and the shared
 * Globals.AGlobal._docProp collection, and CheckResult records the row count or the error text.
 * Separate passes replace shapes whose names contain ";ADDOMEDIA" with media library pictures and
 * turn shapes named "WELRALIN_LINK" into hyperlinks; each pass first scans the slides and returns
 * early when nothing matches. Most built-in properties are copied from values already in the
 * shared collection, so they depend on earlier queries having filled it.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using WelralinFndWPF.Notifications;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.PowerPoint;
using Welralin.Fnd.Base;
using Welralin.Fnd.Office;
using Welralin.Fnd.Logic.Properties;
using Shape = Microsoft.Office.Interop.PowerPoint.Shape;
using Application = Microsoft.Office.Interop.PowerPoint.Application;
using Welralin.Fnd.Library.ReportLibrary.Models;
using Welralin.Fnd.Library.ReportLibrary.Services;
using Welralin.Fnd.DataAccess;

namespace JaltaRix.ApplicationAPI
{
	public partial class PowerPointApi : WelralinBaseApi, IApplicationApi
	{
		#region UdaInfo
		/// <summary>
		/// Reports whether any row's ATTRIBUTE names a property "UDA_&lt;attribute&gt;" whose value
		/// in the shared collection gives a non-empty string. A null or empty table returns false
		/// at once. A row whose lookup or ToString throws is logged and counts as empty, so one bad
		/// row does not stop the rows after it from being checked.
		/// </summary>
		private bool HasAnyUdaPropertyWithValue(DataTable udaTable)
		{
			if (null == udaTable || udaTable.Rows.Count == 0)
			{
				return false;
			}

			var hasAnyValue = false;
		 
			foreach (DataRow row in udaTable.Rows)
			{
				try
				{
					var attribute = row.Field<string>("ATTRIBUTE");
					var valueAsString = Globals.AGlobal._docProp.PropertyCollection.Value($"UDA_{attribute}").ToString();
					// The |= keeps the flag true once it is set, but the loop still visits every
					// remaining row instead of stopping at the first hit.
					hasAnyValue |= !string.IsNullOrEmpty(valueAsString);
				}
				catch (Exception exc)
				{
					WelralinDebug.Instance.WriteLine(exc.Message);
				}
			}

			return hasAnyValue;
		}
		#endregion

		#region media
		/// <summary>
		/// Replaces each shape whose name contains ";ADDOMEDIA" with a picture from the media item
		/// named by the shape name minus that suffix. The picture takes the old position and size.
		/// The new picture keeps the old name, so a later run finds it again with the same name
		/// test.
		/// </summary>
		private void FillShapeControls()
		{
			if (HasAnyShapeControlsToFill() == false)
			{
				return;
			}

			var pres = (Presentation) CurrentDocument();

			// Appends to the message already shown, and reopens the notification for 3000 ms only
			// when it has been closed.
			_notification.Message += "\n" + JaltaRix.Properties.Resources.msgFillingMediaItems;
			if (_notification.IsClosed)
			{
				_notification.Show(3000);
			}

			Cursor.Current = Cursors.WaitCursor;

			try
			{
				foreach (Slide slide in pres.Slides)
				{
					// Matching shapes are copied into a list first, so the deletions and additions
					// below do not change the collection being enumerated.
					var shapesToReplace = slide.Shapes.Cast<Shape>().Where(c => c.Name.Contains(";ADDOMEDIA")).ToList();
					foreach (var shape in shapesToReplace)
					{
						try
						{
							string fullConObjectName = shape.Name;
							string shapeTitle = shape.Title;

							// Cuts the suffix length from the end, e.g. "LOGO;ADDOMEDIA" gives
							// "LOGO"; the cut always removes the last ten characters, wherever the
							// suffix sits in the name.
							string conObjName = fullConObjectName.Substring(0, fullConObjectName.Length - ";ADDOMEDIA".Length);
							MediaLibraryItem mediaLibraryItem =  GetMediaLibraryItem(conObjName);
							if (mediaLibraryItem == null)
							{
								continue;
							}

							System.Drawing.Image image = mediaLibraryItem.GetImage();
							if (image == null)
							{
								continue;
							}
							// AddPicture takes a file path, so the image is first saved to a
							// temporary file.
							string fileName = mediaLibraryItem.GetTempFileName()  ;
							image.Save(fileName);

							// Geometry is read before Delete, because the shape object cannot be
							// used after it is removed.
							float left = shape.Left;
							float top = shape.Top;
							float width = shape.Width;
							float height = shape.Height;
							shape.Delete();
							// LinkToFile false and SaveWithDocument true embed the picture in the
							// presentation instead of linking to the temporary file.
							Shape picShape = slide.Shapes.AddPicture(fileName, MsoTriState.msoFalse, MsoTriState.msoTrue, left, top, width, height);
							picShape.Name = fullConObjectName;
							picShape.Title = shapeTitle;
							picShape.AlternativeText = fullConObjectName;

						}
						catch (Exception exc)
						{
							WelralinDebug.Instance.WriteLine("Impossible to add image to content control.\n " + exc.Message , WELRALINTraceStatus.MESSAGE);
						}
					}
				}
			}
			catch (Exception)
			{ 
			}

			Cursor.Current = Cursors.Default;
			// Media items registered by GetMediaLibraryItem during this pass are discarded once it
			// ends.
			_infoCurrent.ConnectedObjectsMediaLibraryItems.Clear();
		}

		private bool HasAnyShapeControlsToFill()
		{
			bool result = false;

			var pres = (Presentation)CurrentDocument();

			foreach (Slide slide in pres.Slides)
			{
				// Uses the same name test as FillShapeControls, so both agree on which shapes
				// count.
				result |= slide.Shapes.Cast<Shape>().Any(c => c.Name.Contains(";ADDOMEDIA"));
			}

			return result;
		}
		
		/// <summary>
		/// Fetches the media item for a name, then registers it with its connected object in
		/// _infoCurrent and returns it as fetched. If no connected object results, it returns null
		/// without registering anything. The item itself may also be null, and the caller then
		/// skips the shape.
		/// </summary>
		private MediaLibraryItem GetMediaLibraryItem(string conObjName)
		{
			var dataAccess = new DataAccess();
			MediaLibraryItem mediaLibraryItem = null;
			mediaLibraryItem = dataAccess.GetMediaLibraryItem(conObjName, this, true);
			ConnectedObject conObject;
			// The default company media name is handled outside the collection, with a new
			// connected object whose name and display text are that same string.
			if (conObjName.Equals("Pers_Default_Company_Media_Id", StringComparison.OrdinalIgnoreCase))
			{
				conObject = new ConnectedObject()
				{
					Lu_Name = "Pers_Default_Company_Media_Id",
					DisplayText = "Pers_Default_Company_Media_Id"
				};
			}
			else
			{
				conObject = ConnectedObjectCollection.GetOrAddConnectedObjectByName(conObjName);
			}


			if (conObject == null)
			{
				return null;
			}

			_infoCurrent.AddImageToConnectedObjectMediaLibList(conObject, mediaLibraryItem);
			return mediaLibraryItem;
		}
		#endregion

		#region Hyperlink
		/// <summary>
		/// For each supported link shape, this turns the tag WelralinLinkValue into an
		/// external-view URL and stores the URL back in that tag. When field codes are shown, the
		/// shape's text becomes the URL itself; otherwise it shows WelralinLinkText with a click
		/// hyperlink and tooltip pointing to the URL. Any exception ends the rest of the pass and
		/// is logged as an error.
		/// </summary>
		private void FillAllHyperlinks()
		{
			if (HasAnyHyperlinksToFill() == false)
			{
				return;
			} 
			
			try
			{
				foreach (Slide slide in _appPowerPoint.ActivePresentation.Slides)
				{
					foreach (Shape shape in slide.Shapes)
					{
						// Only shapes named exactly "WELRALIN_LINK" and tagged as a supported
						// hyperlink are filled.
						if (shape.Name != "WELRALIN_LINK")
						{
							continue;
						}

						if (shape.Tags["WelralinIsSupported"] == null || shape.Tags["WelralinIsSupported"] != "WELRALIN_SUPPORTED_HYPERLINK")
						{
							continue;
						}

						// Shapes for which no URL can be built keep their tags and text unchanged.
						var hyper = UrlConfig.GetUrlToExternalView(shape.Tags["WelralinLinkValue"], _infoCurrent);
						if (string.IsNullOrEmpty(hyper))
						{
							continue;
						}

						// Tags are replaced by deleting and re-adding them, so both branches below
						// read the built URL from the tag.
						shape.Tags.Delete("WelralinLinkValue");
						shape.Tags.Add("WelralinLinkValue", hyper);

						if (_showFieldCodes)
						{
							shape.TextFrame.TextRange.Text = shape.Tags["WelralinLinkValue"];
						}
						else
						{
							shape.TextFrame.TextRange.Text = shape.Tags["WelralinLinkText"];
						    shape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick].Hyperlink.Address = shape.Tags["WelralinLinkValue"];
						    shape.TextFrame.TextRange.ActionSettings[PpMouseActivation.ppMouseClick].Hyperlink.ScreenTip = JaltaRix.Properties.Resources.lnkToolTips;
						}
					}
				}
			}
			catch (Exception ex)
			{
				WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.ERROR);
			}
		}

		/// <summary>
		/// Only the name is checked, not the support tag, so this can return true even when
		/// FillAllHyperlinks then changes no shape.
		/// </summary>
		private bool HasAnyHyperlinksToFill()
		{
			bool result = false;

			foreach (Slide slide in _appPowerPoint.ActivePresentation.Slides)
			{
				foreach (Shape shape in slide.Shapes)
				{
					result |= shape.Name == "WELRALIN_LINK";
				}
			}

			return result;
		}
		#endregion

		#region CustomProperties
		/// <summary>
		/// Rebuilds the custom property list from empty. It first adds regular and then custom
		/// properties for every connected object that is unsupported or has a custom query. It then
		/// does the same for the PERS and DOC objects, but only when they have a custom query.
		/// </summary>
		private void AddUnSupportedAndCustomProperties()
		{
			_infoCurrent.CustomPropertiesList.Clear();

			foreach (WelralinConnectedObjects loCon in _infoCurrent.ConnectedObjectsList.Where(o => !o.IsSupported || unSupportedObjectsService.HasCustomQuery(o.Lu_Name)))
			{
				unSupportedObjectsService.AddRegularProperties(loCon, _appPowerPoint.ActivePresentation, _aDoc);
				unSupportedObjectsService.AddCustomProperties(loCon, _appPowerPoint.ActivePresentation, _aDoc);
			}

			var objPers = ConnectedObjectCollection.GetConnectedObjectByPrefix("PERS");
			if (unSupportedObjectsService.HasCustomQuery(objPers.Lu_Name))
			{
				unSupportedObjectsService.AddRegularProperties(objPers, _appPowerPoint.ActivePresentation, _aDoc); 
				unSupportedObjectsService.AddCustomProperties(objPers, _appPowerPoint.ActivePresentation, _aDoc);
			}


			var objDoc = ConnectedObjectCollection.GetConnectedObjectByPrefix("DOC");
			if (unSupportedObjectsService.HasCustomQuery(objDoc.Lu_Name))
			{
				unSupportedObjectsService.AddRegularProperties(objDoc, _appPowerPoint.ActivePresentation, _aDoc); 
				unSupportedObjectsService.AddCustomProperties(objDoc, _appPowerPoint.ActivePresentation, _aDoc);
			}

		}
		#endregion

		/// <summary>
		/// Ends an info fetch: it sets a 5000 ms notification timeout, pumps pending window
		/// messages and restores the given cursor. When a data connection exists, it refreshes
		/// mapped properties and, unless silent, hands the message and error text to Globals. The
		/// silent flag is reset on every call, so silence lasts for one fetch only.
		/// </summary>
		private void TerminateGetInfo(Cursor cur, Presentation doc, Application app, string msg)
		{
			_notification.Timeout = 5000;
			System.Windows.Forms.Application.DoEvents();
			Cursor.Current = cur;
			if (_aData != null)
			{
				RefreshMappedProperties();

				if (!_silent)
				{
					Globals.Msg = msg;
					Globals.ErrorMessage = _displayErrorMessage;
				}
			}

			_silent = false;
		}

		/// <summary>
		/// Stamps the custom property Welralin_Today with today's date; a failure is logged and not
		/// rethrown.
		/// </summary>
		private void SetGeneralDocProperties(object doc)
		{
			try
			{
				_aDoc.SetCustomProperty(ref doc, "Welralin_Today", DateTime.Today, ref Globals.AGlobal._docProp);
			}
			catch (Exception ex)
			{
				WelralinDebug.Instance.WriteLine("Error setting Custom Property: " + ex.Message, WELRALINTraceStatus.MESSAGE);
			}
		}

		/// <summary>
		/// Updates the notification text unless running silent; DoEvents lets the window repaint
		/// while work continues on the UI thread.
		/// </summary>
		private void NotificationProgress(string msg, int pct)
		{
			if (_silent)
			{
				return;
			}

			System.Windows.Forms.Application.DoEvents();
			_notification.Message = msg;

		}

		/// <summary>
		/// Reads the status of the last query run through _aData. On success, it stores the table's
		/// row count and clears the error text. On failure, _rowCount keeps its previous value and
		/// the error text is logged.
		/// </summary>
		private void CheckResult(DataTable tbl)
		{
			if (_aData.DataAccess._result.Success)
			{
				_rowCount = tbl.Rows.Count;
				_displayErrorMessage = string.Empty;
			}
			else
			{
				// LastMessage2 is preferred; e.g. with LastMessage2 empty and LastErrorMessage
				// "timeout", the displayed text is "timeout".
				_displayErrorMessage = _aData.DataAccess._result.LastMessage2 == string.Empty ? _aData.DataAccess._result.LastErrorMessage : _aData.DataAccess._result.LastMessage2;
				WelralinDebug.Instance.WriteLine(_displayErrorMessage, WELRALINTraceStatus.MESSAGE);
			}
		}

		/// <summary>
		/// Sets Company from the configuration and Title, Author, Category and Comments from
		/// DOC_TITLE, DOC_CREATED_BY, DOC_CLASS_DESCRIPTION and DOC_TITLE_INFO in the shared
		/// collection. Null or empty values are skipped, so the existing built-in value is left as
		/// it was.
		/// </summary>
		private void SetBuiltInProperties(object doc)
		{
			var company = Globals.AGlobal.Configuration.Company ;
			if (!string.IsNullOrEmpty(company))
			{
				_aDoc.SetBuiltInProperty(ref doc, "Company", company );
			}

			var docTitle = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_TITLE");
			if (!string.IsNullOrEmpty(docTitle))
			{
				_aDoc.SetBuiltInProperty(ref doc, "Title", docTitle);
			}

			var CreatedBy = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CREATED_BY");
			if (!string.IsNullOrEmpty(CreatedBy))
			{
				_aDoc.SetBuiltInProperty(ref doc, "Author", CreatedBy);
			}

			var docClass = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_CLASS_DESCRIPTION");
			if (!string.IsNullOrEmpty(docClass))
			{
				_aDoc.SetBuiltInProperty(ref doc, "Category", docClass);
			}

			var docInfo = (string)Globals.AGlobal._docProp.PropertyCollection.Value("DOC_TITLE_INFO");
			if (!string.IsNullOrEmpty(docInfo))
			{
				_aDoc.SetBuiltInProperty(ref doc, "Comments", docInfo);
			}
		}
		/// <summary>
		/// Writes a string custom property by deleting any existing one and then adding it again. A
		/// failing delete is only logged, and the add sits in finally so it runs either way. The
		/// property is also added to the shared collection, marked as updated.
		/// </summary>
		private void InsertDocProperty(string value, string propName)
		{
			var docProp = new WelralinDocProperty
			{
				Name = propName,
				Type = WELRALINDocPropType.STRING,
				Updated = true,
				Value = value
			};
			try
			{
				object doc = _appPowerPoint.ActivePresentation;
				_aDoc.DeleteCustomProperty(ref doc, docProp.Name);
			}
			catch (Exception ex)
			{
				WelralinDebug.Instance.WriteLine("No action needed, we just trapped a failing attempt to delete a non-existing property: " + ex.Message, WELRALINTraceStatus.MESSAGE);
			}
			finally
			{
				object aTarget = _appPowerPoint.ActivePresentation;
				_aDoc.AddCustomProperty(ref aTarget, docProp.Name, docProp.Value);
				Globals.AGlobal._docProp.PropertyCollection.Add(docProp);
			}
		}

		/// <summary>
		/// Picks one company person template for versions 7 and 8 and another for the rest, then
		/// fills the owner, company and employee placeholders. It merges the result columns into
		/// custom properties. Errors are logged and not rethrown.
		/// </summary>
		private void GetEmployeePerson(object doc, string companyId, string empNo)
		{
			try
			{
				// Parameters are cleared first so values bound for an earlier query are not sent
				// with this one.
				_aData.Parameters.Clear();
				var loUser = Globals.AGlobal._gConnection.AppOwner;
				string sql;
                // Key values pass through EscapeSqlLiteral so their single quotes are doubled and
                // they stay inside their quoted literals.
                sql = Globals.AGlobal.Connection.IFSVersion is ADDOIFSVersion.IFS7 or ADDOIFSVersion.IFS8 ? Resources.SelectCompanyPerson.Replace("{APPOWNER}", loUser).Replace("{COMP_ID}", EscapeSqlLiteral(companyId)).Replace("{EMP_NO}", EscapeSqlLiteral(empNo)) : Resources.SelectCompanyPersonIfs9.Replace("{APPOWNER}", loUser).Replace("{COMP_ID}", EscapeSqlLiteral(companyId)).Replace("{EMP_NO}", EscapeSqlLiteral(empNo));
                using (var tbl = _aData.RunSQLQuery(sql))
				{
					// Columns are merged into the document and the shared collection before
					// CheckResult, which only records the status.
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Versions 7, 8 and 9 each have their own customer order template; every other version
		/// uses the version 10 template.
		/// </summary>
		private void GetCustomerOrderInfo(object doc, string orderNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				var sql = string.Empty;

				if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS7)
				{
					sql = Resources.SelectCustomerOrderInfoIFS7.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}
				else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS8)
				{
					sql = Resources.SelectCustomerOrderInfoIFS8.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}
				else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9)
				{
					sql = Resources.SelectCustomerOrderInfoIFS9.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}
				else
				{
					sql = Resources.SelectCustomerOrderInfoIFS10.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}

				using (var tbl = _aData.RunSQLQuery(sql))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Uses one shop order template for versions 7 and 8 and another for all other versions,
		/// keyed by order, release and sequence number.
		/// </summary>
		private void GetShopOrderInfo(object doc, string orderNo, string releaseNo, string sequenceNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				var sql = Globals.AGlobal.Connection.IFSVersion  is ADDOIFSVersion.IFS7 or ADDOIFSVersion.IFS8
					? Resources.SelectShopOrderInfo.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)).Replace("{RELEASE_NO}", EscapeSqlLiteral(releaseNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo))
					: Resources.SelectShopOrderInfoIfs9.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)).Replace("{RELEASE_NO}", EscapeSqlLiteral(releaseNo)).Replace("{SEQUENCE_NO}", EscapeSqlLiteral(sequenceNo));
				using (var tbl = _aData.RunSQLQuery(sql))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Only version 9 has its own analysis template; every other version, earlier or later,
		/// uses the general one.
		/// </summary>
		private void GetAnalysisResult(object doc, string id)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				string sql = string.Empty;
				if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9)
				{
					sql = Resources.SelectAnalysisResultIfs9.Replace("{APPOWNER}", loUser).Replace("{ID}", EscapeSqlLiteral(id));
				}
				else
				{
					sql = Resources.SelectAnalysisResult.Replace("{APPOWNER}", loUser).Replace("{ID}", EscapeSqlLiteral(id));
				}
				
				using (var tbl = _aData.RunSQLQuery(sql))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Versions 7 and 8 share a template, version 9 has its own, and any other version uses the
		/// version 10 template.
		/// </summary>
		private void GetWorkOrderInfo(object doc, string woNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				var sql = string.Empty;

                if (Globals.AGlobal.Connection.IFSVersion is ADDOIFSVersion.IFS7 or ADDOIFSVersion.IFS8)
				{
					sql = Resources.SelectWorkOrder.Replace("{APPOWNER}", loUser).Replace("{WO_NO}", EscapeSqlLiteral(woNo));
				}
				else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9)
				{
					sql = Resources.SelectWorkOrderIFS9.Replace("{APPOWNER}", loUser).Replace("{WO_NO}", EscapeSqlLiteral(woNo));
				}
				else
				{
					sql = Resources.SelectWorkOrderIFS10.Replace("{APPOWNER}", loUser).Replace("{WO_NO}", EscapeSqlLiteral(woNo)); 
				}

				using (var tbl = _aData.RunSQLQuery(sql))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}
		/// <summary>
		/// Active separate objects are filled by the work order query, using the same number.
		/// </summary>
		private void GetActiveSeparateInfo(object doc, string woNo)
		{
			GetWorkOrderInfo(doc, woNo);
		}

		/// <summary>
		/// Follows the same version split as GetWorkOrderInfo: 7 and 8 together, 9 alone, the rest
		/// on the version 10 template.
		/// </summary>
		private void GetSalesQuotationInfo(object doc, string quotationNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				var sql = string.Empty;

                if (Globals.AGlobal.Connection.IFSVersion is ADDOIFSVersion.IFS7 or ADDOIFSVersion.IFS8)
				{
					sql = Resources.SelectSalesQuotation.Replace("{APPOWNER}", loUser).Replace("{QUOTATION_NO}", EscapeSqlLiteral(quotationNo));
				}
				else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9)
				{
					sql = Resources.SelectSalesQuotationIfs9.Replace("{APPOWNER}", loUser).Replace("{QUOTATION_NO}", EscapeSqlLiteral(quotationNo));
				}
				else
				{
					sql = Resources.SelectSalesQuotationIfs10.Replace("{APPOWNER}", loUser).Replace("{QUOTATION_NO}", EscapeSqlLiteral(quotationNo)); 
				}
				using (var tbl = _aData.RunSQLQuery(sql))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Has no try block, so a query exception reaches the caller. The owner placeholder in this
		/// template is {IFSAPP}.
		/// </summary>
		private void GetCustomerOrderLineInfo(object doc, string orderNo, string lineNo, string lineItemNo, string relNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			using (var tbl = _aData.RunSQLQuery(Resources.SelectCustomerOrderLine.Replace("{IFSAPP}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo)).Replace("{REL_NO}", EscapeSqlLiteral(relNo)).Replace("{LINE_NO}", EscapeSqlLiteral(lineNo)).Replace("{LINE_ITEM_NO}", EscapeSqlLiteral(lineItemNo))))
			{
				_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
				CheckResult(tbl);
			}
		}

		/// <summary>
		/// Versions 7, 8 and 9 each have their own purchase order template; any other version uses
		/// the version 10 template.
		/// </summary>
		private void GetPurchaseOrderInfo(object doc, string orderNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				var sql = string.Empty;

				if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS7)
				{
					sql = Resources.SelectPurchaseOrderInfoIFS7.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}
				else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS8)
				{
					sql = Resources.SelectPurchaseOrderInfoIFS8.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}
				else if (Globals.AGlobal.Connection.IFSVersion == ADDOIFSVersion.IFS9)
				{
					sql = Resources.SelectPurchaseOrderInfoIFS9.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}
				else
				{
					sql = Resources.SelectPurchaseOrderInfoIFS10.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo));
				}


				using (var tbl = _aData.RunSQLQuery(sql))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Has no try block, so a query exception reaches the caller.
		/// </summary>
		private void GetMaterialRequisitionInfo(object doc, string orderNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;
			using (var tbl = _aData.RunSQLQuery(Resources.SelectMaterialRequisition.Replace("{APPOWNER}", loUser).Replace("{ORDER_NO}", EscapeSqlLiteral(orderNo))))
			{
				_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
				CheckResult(tbl);
			}
		}

		/// <summary>
		/// Has no try block, so a query exception reaches the caller.
		/// </summary>
		private void GetMassCommunicationHead(object doc, string masscomId)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			using (var tbl = _aData.RunSQLQuery(Resources.SelectMassCommunicationHead.Replace("{APPOWNER}", loUser).Replace("{MASSCOM_ID}", EscapeSqlLiteral(masscomId))))
			{
				_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
				CheckResult(tbl);
			}
		}

		/// <summary>
		/// Reads the edm_file rows for the document number. On success, SetMetadataExt updates the
		/// shared property collection through a local passed by ref, which is then assigned back so
		/// any replacement instance reaches the global. On failure, the error is only logged.
		/// </summary>
		private void GetExtendedMetadata(string docNo)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			// Quotes are doubled inline, e.g. A'B becomes A''B; a null number concatenates as
			// empty, giving doc_no = ''.
			var sql = "Select * from " + loUser + ".edm_file where doc_no = '" + docNo?.Replace("'", "''") + "'";
			using (var tbl = _aData.RunSQLQuery(sql))
			{

				if (_aData.DataAccess._result.Success)
				{
					var docProp = Globals.AGlobal._docProp.PropertyCollection;
					_aDoc.SetMetadataExt(ref docProp, tbl);
					Globals.AGlobal._docProp.PropertyCollection = docProp;
				}
				else
				{
					WelralinDebug.Instance.WriteLine("Getting extended metadata failed. Reason: " + _aData.DataAccess._result.LastErrorMessage);
				}
			}
		}

		/// <summary>
		/// Keyed by budget version, year, ledger and company; it has no try block, so a query
		/// exception reaches the caller.
		/// </summary>
		private void GetBudgetVersion(object doc, string budgetVersion, string budgetYear, string ledgerId, string company)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;
			using (var tbl = _aData.RunSQLQuery(Resources.SelectBudgetVersion.Replace("{APPOWNER}", loUser).Replace("{BUDGET_VERSION}", EscapeSqlLiteral(budgetVersion)).Replace("{BUDGET_YEAR}", EscapeSqlLiteral(budgetYear)).Replace("{LEDGER_ID}", EscapeSqlLiteral(ledgerId)).Replace("{COMPANY}", EscapeSqlLiteral(company))))
			{
				_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
				CheckResult(tbl);
			}
		}

		/// <summary>
		/// Unlike the other single-template queries, this one catches and logs exceptions.
		/// </summary>
		private void GetSupportVariance(object doc, string issueId)
		{
			_aData.Parameters.Clear();
			var loUser = Globals.AGlobal._gConnection.AppOwner;

			try
			{
				using (var tbl = _aData.RunSQLQuery(Resources.SelectSupportVariance.Replace("{APPOWNER}", loUser).Replace("{ISSUE_ID}", EscapeSqlLiteral(issueId))))
				{
					_aDoc.AddCustomPropertyColl(ref doc, tbl, ref Globals.AGlobal._docProp);
					CheckResult(tbl);
				}
			}
			catch (Exception exc)
			{
				WelralinDebug.Instance.WriteLine(exc.Message);
			}
		}

		/// <summary>
		/// Doubles each single quote so the value can sit inside a quoted SQL literal, e.g. it's
		/// becomes it''s. Null returns null, and when callers pass that to Replace, the placeholder
		/// is removed.
		/// </summary>
		private static string EscapeSqlLiteral(string value)
		{
			return value?.Replace("'", "''");
		}
	}
}
