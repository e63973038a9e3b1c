/*
 * Handles the document-management ribbon buttons of the Office add-in. Most handlers first log on
 * with a new DataAccess and store the outcome in the shared _connectionValid field; on failure
 * they invalidate _ribbon and return without a message. Most URL buttons build a URL from the
 * active document's properties and open it in one of three ways, chosen by the configured URL
 * group: a ClickOnce launch through rundll32 and dfshim.dll, ProcessTools.LaunchUrl, or
 * Process.Start or an embedded PageRunner window. Undo checkout and document creation instead call
 * DataAccess or SharePointApi, close or reopen the active document, and write template files to a
 * folder chosen from the registry. Exceptions are logged to WelralinDebug and shown in a message
 * box that includes the stack trace.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Extensibility;
using Microsoft.Office.Core;
using Welralin.Fnd.Base;
using Welralin.Fnd.Library;
using ObdeTra;
using ObdeTra.Controls;
using WelralinFndWPF.Controls;
using WelralinFndWPF.Notifications;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;
using Dorvalin.DocMan.GUI.TemplatesList;
using Dorvalin.DocMan.GUI.TemplatesList.ViewModels;
using Size = System.Drawing.Size;


namespace Dorvalin.DocMan
{
	/// <summary>
	/// The object for implementing an Add-in.
	/// </summary>
	public partial class Connect : IDTExtensibility2, IRibbonExtensibility, Microsoft.Office.Core.ICustomTaskPaneConsumer
	{
		/// <summary>
		/// Opens the "documents under work" URL. This handler always uses the ClickOnce launch and
		/// does not look at the URL group, and it does nothing when the URL is null or empty.
		/// </summary>
		public void BtnDocumentUnderWork_OnAction(Microsoft.Office.Core.IRibbonControl control)
		{
			var da = new DataAccess();
			// _connectionValid is shared with the other handlers, so every logon attempt here
			// overwrites the state they read. BtnDocumentInfo_OnAction, for example, checks it
			// before it logs on.
			_connectionValid = da.LogOn();
			if (!_connectionValid)
			{
				_ribbon.Invalidate();
				return;
			}

			try
			{
				var url = UrlConfig.MyDocumentsUnderWork(_applicationObject.Properties());
				WelralinDebug.Instance.WriteLine($"My documents under work URL: {url}", WELRALINTraceStatus.Success);

				if (!String.IsNullOrEmpty(url))
					Process.Start("rundll32.exe", $"dfshim.dll,ShOpenVerbApplication {url}");
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Undoes a checkout in the database-backed flow. It identifies the document from its
		/// custom properties, checks that it is checked out to the current user, and asks for
		/// confirmation. It then closes the document and calls UndoCheckOut. If the undo fails, the
		/// file is reopened from the same local path, so the user keeps the document, and the error
		/// is logged and shown.
		/// </summary>
		public void BtnUndoCheckout_OnAction(IRibbonControl control)
		{
			try
			{
				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				// FileName may return a URI, so it is turned into a local path. That path feeds
				// GetExtension, GetFileName and GetDirectoryName below, and it is used to reopen
				// the document if the undo fails.
				var docName = WelralinRegistry.UriToLocalFilePath(
					_applicationObject.FileName(null, true));
				// The extension keeps its leading dot; Substring(1) below strips it, so ".docx"
				// becomes "DOCX" in FileExt.
				var docExt = Path.GetExtension(docName) ?? string.Empty;
				// Class, number, sheet and revision come from the Welralin_* custom properties of
				// the active document. This identifies the document without a lookup by file name.
				var docInfo = new WelralinDocumentInfo
				{
					Class = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
						.Item("Welralin_DocClass").Value.ToString(),
					No = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
						.Item("Welralin_DocNo").Value.ToString(),
					Sheet = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
						.Item("Welralin_DocSheet").Value.ToString(),
					Rev = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
						.Item("Welralin_DocRevision").Value.ToString(),
					LocalFileName = Path.GetFileName(docName),
					LocalPath = Path.GetDirectoryName(docName),
					FileExt = docExt.Substring(1).ToUpper(),
					Type = "ORIGINAL"
				};

				// When the checkout does not belong to the current user, the handler stops before
				// any question is asked and the document stays open. The ribbon is invalidated so
				// its button states are evaluated again.
				if (!da.IsCheckedOutToMe(docInfo))
				{
					OfficeDialog.ShowMessage(
						Properties.Resources.msgDocumentNotCheckedOutToYou, null,
						MessageBoxButton.OK, null, null, WelralinDialog.MessageBoxIcon.Exclamation);
					_ribbon.Invalidate();
					return;
				}

				if (MessageBoxResult.Yes == OfficeDialog.ShowMessage(
						Properties.Resources.questionUndoCheckOut, null, MessageBoxButton.YesNo,
						null, null, WelralinDialog.MessageBoxIcon.Question))
				{
					// The document is closed before UndoCheckOut runs. The failure branch relies
					// on docName captured above to open it again.
					_applicationObject.Close();

					// docInfo is passed by ref, so UndoCheckOut can change its fields before they
					// are used again.
					if (da.UndoCheckOut(ref docInfo))
					{
						var notification = new Notification(
							Properties.Resources.grpDocumentManagement_Label,
							Properties.Resources.btnUndoCheckout_Label,
							Properties.Resources.msgUndoCheckOutComplete_Text);
						notification.Show(_navShortFadeout);
					}
					else
					{
						WelralinDebug.Instance.WriteLine(
							string.Format("Undo Checkout failed. Reason: {0}", da.GetLastError()),
							WELRALINTraceStatus.Error);
						// The global result's LastMessage2 is logged as a second error line only
						// when it is non-empty; GetLastError is logged in every case.
						if (!string.IsNullOrEmpty(JaltaRix.Globals.AGlobal._gDbAccess.DataAccess
							._result.LastMessage2))
						{
							WelralinDebug.Instance.WriteLine(
								JaltaRix.Globals.AGlobal._gDbAccess.DataAccess._result
									.LastMessage2, WELRALINTraceStatus.Error);
						}

						_applicationObject.OpenDocument(docName);
						OfficeDialog.ShowError(
							$"{Properties.Resources.msgFailed_Text}\n{da.GetLastError()}");
					}
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Undoes a checkout in the SharePoint flow. The user is asked first. The document is then
		/// looked up through SharePointApi, the undo is sent with the open file's name, and the
		/// document is closed only when neither step reports a problem.
		/// </summary>
		public void BtnUndoCheckoutSpp_OnAction(IRibbonControl control)
		{
			try
			{
				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				// The SharePoint variant reads the same four Welralin_* properties but asks the
				// portal for the document instead of checking the checkout owner locally.
				var docClass = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
					.Item("Welralin_DocClass").Value.ToString();
				var docNo = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
					.Item("Welralin_DocNo").Value.ToString();
				var docSheet = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
					.Item("Welralin_DocSheet").Value.ToString();
				var docRevision = JaltaRix.Globals.AGlobal._docProp.PropertyCollection
					.Item("Welralin_DocRevision").Value.ToString();

				if (MessageBoxResult.Yes == OfficeDialog.ShowMessage(
						Properties.Resources.questionUndoCheckOut, null, MessageBoxButton.YesNo,
						null, null, WelralinDialog.MessageBoxIcon.Question))
				{
					var urlResult = SharePointApi.GetSppDocumentUrl(docClass, docNo,
						docSheet, docRevision);
					// The lookup result is a plain string. It counts as found only when it
					// contains both "OBJID" and "OBJVERSION"; otherwise the raw text is logged and
					// the handler returns with the document still open.
					if (!urlResult.Contains("OBJID") || !urlResult.Contains("OBJVERSION"))
					{
						WelralinDebug.Instance.WriteLine(
							"Result does not contain objid or objversion...", WELRALINTraceStatus.Warning);
						WelralinDebug.Instance.WriteLine(urlResult, WELRALINTraceStatus.Error);
						OfficeDialog.ShowMessage(
							"Document not found in SharePoint cache",
							null,
							MessageBoxButton.OK,
							null,
							null,
							WelralinDialog.MessageBoxIcon.Exclamation);
						return;
					}
					else
					{
						var docName = _applicationObject.FileName();
						WelralinDebug.Instance.WriteLine("Docname is " + docName, WELRALINTraceStatus.Success);

						// When FileName returns an empty name, nothing more is done and the
						// document stays open.
						if (!string.IsNullOrEmpty(docName))
						{
							// A random double is appended after "&", so the request string differs
							// on every call, for example "Report.docx&0.4821".
							urlResult = SharePointApi.UndoCheckoutSppDocument((string.Format(
								"{0}&{1}", docName, new Random().NextDouble())));
							// Any result containing "Exception" is treated as a failure. The
							// handler returns before Close, so the document stays open.
							if (urlResult.Contains("Exception"))
							{
								WelralinDebug.Instance.WriteLine(urlResult, WELRALINTraceStatus.Error);
								OfficeDialog.ShowMessage(
									"Exception occured in SharePoint",
									null,
									MessageBoxButton.OK,
									null,
									null,
									WelralinDialog.MessageBoxIcon.Exclamation);
								return;
							}

							_applicationObject.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Forwards to OpenCustomPropertyList and awaits it, so the caller sees its exceptions
		/// through the returned Task.
		/// </summary>
		public async Task BtnCustomPropertyList_OnActiontest(IRibbonControl control)
		{
			await OpenCustomPropertyList();
		}


		/// <summary>
		/// Returns a file name, not a full path, for a template title inside locPath, or
		/// String.Empty when the user declines to overwrite. Callers treat the empty result as
		/// cancel. The title goes through MakeValidFileName, and a name that is not in use is
		/// returned as is. A name that is in use is deleted after the user confirms, unless the
		/// DontShowWarnTemplateFile registry value is "True", in which case no question is asked.
		/// </summary>
		private string SetTempFileName(string locPath, string title, string extension)
		{
			string templateFileName = JaltaRix.Globals.MakeValidFileName(title) +
				"." + extension;
			string good = System.IO.Path.Combine(locPath, templateFileName);

			// The dialog receives the same "DontShowWarnTemplateFile" key as its last argument,
			// which ties its checkbox to this registry value.
			string dontShowWarning = WelralinRegistry.ReadCurrentUser("Configuration",
				"DontShowWarnTemplateFile", "", false);
			if (File.Exists(good))
			{
				if (dontShowWarning != "True")
				{
					if (MessageBoxResult.Yes != OfficeDialog.ShowMessage(
							String.Format(Properties.Resources.questionOverwriteTemplate,
								templateFileName, locPath),
							null, MessageBoxButton.YesNo, null, null,
							WelralinDialog.MessageBoxIcon.Question, "DontShowWarnTemplateFile"))
						return String.Empty;
				}
				// If the existing file cannot be deleted, a numbered variant is chosen instead of
				// failing.
				try
				{
					File.Delete(good);
				}
				catch (Exception)
				{
					// Example: title "Plan", extension "docx". If Plan.docx cannot be deleted,
					// Plan(1).docx, Plan(2).docx and so on are tried, and the first name that does
					// not exist is returned. The loop has no upper bound.
					var i = 1;
					while (true)
					{
						templateFileName = JaltaRix.Globals.MakeValidFileName(title) +
							"(" + i + ")" + "." + extension;
						good = System.IO.Path.Combine(locPath, templateFileName);
						if (File.Exists(good) == false)
							break;
						i++;
					}
				}
			}
			return templateFileName;
		}


		/// <summary>
		/// Lets the user pick a template in the database-backed flow. It decides which panes
		/// TemplatesListWindow shows, shows the window modally, and acts on the button that closed
		/// it. GetTemplate downloads the template, applies template parameters and opens the file.
		/// CreateDocument downloads the file and passes it to MainWindow. This method does not log
		/// on itself; BtnCreateNewDocument_OnAction logs on before calling it.
		/// </summary>
		public void BtnCreateNewDocument_OnActionIfs()
		{
			using (new WelralinSwitchGlobalCursor(false))
			{
				try
				{
					var openDynamicDialog = false;
					var openTemplateList = false;
					string xmlPath = null;

					var da = new DataAccess();
					// The startup conditions are cached in _dynamicConditions and fetched only
					// while the field is null. A null result is therefore fetched again on the
					// next click.
					if (_dynamicConditions == null)
					{
						_dynamicConditions = GetDynamicDialogStartupConditions(da);
					}
					if (_dynamicConditions != null && _dynamicConditions.FLEXIBLE_NUMBERING)
					{
						xmlPath = _dynamicConditions.DYNAMIC_DIALOG_XML;
					}

					// Pane choice. Without an XML path, both panes open. With a path, the dynamic
					// dialog opens only if the btnCreateDocument config item exists. If it does
					// not, only the template list opens. If it does, the template list is added
					// when btnGetTemplate also exists. Example: both items present gives both
					// panes; only btnGetTemplate present gives the template list alone.
					if (string.IsNullOrEmpty(xmlPath))
					{
						openTemplateList = true;
						openDynamicDialog = true;
					}
					else
					{
						if (JaltaRix.Globals.Instance.ConfigObjects.Any(co =>
								co.ConfigItem == "WELRALIN_DOCMAN_TEMP_btnCreateDocument"))
						{
							openDynamicDialog = true;
						}

						if (!openDynamicDialog)
						{
							openTemplateList = true;
						}
						else
						{
							if (JaltaRix.Globals.Instance.ConfigObjects.Any(co =>
									co.ConfigItem == "WELRALIN_DOCMAN_TEMP_btnGetTemplate"))
							{
								openTemplateList = true;
							}
						}
					}

					var templatesListViewModel = new TemplatesListViewModel(
						openDynamicDialog,
						openTemplateList);
					var templatesListWindow = new TemplatesListWindow(templatesListViewModel);
					var result = templatesListWindow.ShowDialog();

					// ShowDialog returns a nullable bool. Only an explicit true with GetTemplate
					// clicked enters this branch; cancelling or closing the window falls through
					// and does nothing.
					if (result.HasValue && result.Value && 
						templatesListViewModel.ClickedButton ==
						TemplatesListViewModel.ClickedButtonEnum.GetTemplate)
					{
						string locPath = null;
						// Folder choice. A non-empty current-user value of
						// UseDocCheckoutPathAlways wins. Otherwise the local-machine value is
						// read, with "False" as its default. Only "true", in any letter case,
						// selects the checkout folder; any other value selects the user's Personal
						// folder.
						string Profile = WelralinRegistry.ReadCurrentUser("Configuration",
							"UseDocCheckoutPathAlways", "", false);
						if (string.IsNullOrEmpty(Profile))
						{
							Profile = WelralinRegistry.ReadLocalMachine("Configuration",
								"UseDocCheckoutPathAlways", "False", false, false);
						}
						if (Profile.ToLower() == "true")
							locPath = WelralinRegistry.IFSCheckOutFolder();
						else
							locPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

						var tempFileName = SetTempFileName(locPath,
							templatesListViewModel.Title, templatesListViewModel.Extension);

						// An empty name means the user declined to overwrite an existing file.
						if (tempFileName == "")
							return;

						var docDescription = new WelralinDocumentInfo
						{
							Class = templatesListViewModel.TemplateClass,
							Rev = templatesListViewModel.Rev,
							No = templatesListViewModel.No,
							Sheet = templatesListViewModel.Sheet,
							LocalPath = locPath,
							LocalFileName = tempFileName,
							FileExt = templatesListViewModel.Extension,
							Type = "ORIGINAL", 
							FormatSize = templatesListViewModel.Format,
							Language = templatesListViewModel.Language
						};

						byte[] templateBuffer = null;
						// GetDocument fills docDescription and templateBuffer by ref. When
						// DataStreamed is false, the bytes are in templateBuffer and are written
						// to FullFileName here. When it is true, this code writes nothing.
						if (da.GetDocument(ref docDescription, ref templateBuffer, true))
						{
							if (!docDescription.DataStreamed)
							{
								// LocalFileName is set back to the name chosen by SetTempFileName
								// before writing, because docDescription passed through
								// GetDocument by ref.
								docDescription.LocalFileName = tempFileName;
								try
								{
									File.WriteAllBytes(docDescription.FullFileName, templateBuffer);
								}
								catch (Exception ex)
								{
									OfficeDialog.ShowMessage(
										ex.Message,
										null,
										MessageBoxButton.OK,
										null,
										null,
										WelralinDialog.MessageBoxIcon.Exclamation);
									return;
								}
							}
							// The template is fetched under TemplateClass. The target Class
							// replaces it only afterwards, and before SetTemplateParameters, so
							// the opened document is given the target class when the two differ.
							if (templatesListViewModel.TemplateClass !=
								templatesListViewModel.Class)
								docDescription.Class = templatesListViewModel.Class;
							// Template parameters are set before OpenDocument, which opens the
							// file that was just written or streamed.
							_applicationObject.SetTemplateParameters(docDescription);
							_applicationObject.OpenDocument(docDescription.FullFileName);
						}
						else
						{
							OfficeDialog.ShowMessage(
								String.Format(Properties.Resources.errorCreateDocument, 
								da.GetLastError()),
								null,
								MessageBoxButton.OK,
								null,
								null,
								WelralinDialog.MessageBoxIcon.Exclamation);
						}

					}

					else if (result.HasValue && result.Value && 
					         templatesListViewModel.ClickedButton ==
					         TemplatesListViewModel.ClickedButtonEnum.CreateDocument)
					{
						string locPath;
						var useCheckOutPath = WelralinRegistry.ReadCurrentUser("Configuration",
							"UseDocCheckoutPathAlways", "", false);
						if (string.IsNullOrEmpty(useCheckOutPath))
						{
							useCheckOutPath = WelralinRegistry.ReadLocalMachine("Configuration",
								"UseDocCheckoutPathAlways", "False", false, false);
						}
						if (useCheckOutPath.ToLower() == "true")
							locPath = WelralinRegistry.IFSCheckOutFolder();
						else
							locPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);

						var tempFileName = SetTempFileName(locPath,
							templatesListViewModel.Title, templatesListViewModel.Extension);

						var ValidDocuments = new List<DocumentViewModel>();

						if (tempFileName == "")
							return;

						// Unlike the GetTemplate branch, the request uses the target Class
						// directly, and GetDocument is called with false instead of true.
						var docDescription = new WelralinDocumentInfo
						{
							Class = templatesListViewModel.Class,
							Rev = templatesListViewModel.Rev,
							No = templatesListViewModel.No,
							Sheet = templatesListViewModel.Sheet,
							LocalPath = locPath,
							LocalFileName = tempFileName,
							FileExt = templatesListViewModel.Extension,
							Type = "ORIGINAL", FormatSize = templatesListViewModel.Format,
							Language = templatesListViewModel.Language
						};

						byte[] templateBuffer = null;
						if (da.GetDocument(ref docDescription, ref templateBuffer, false))
						{
							if (!docDescription.DataStreamed)
							{
								docDescription.LocalFileName = tempFileName;
								try
								{
									File.WriteAllBytes(docDescription.FullFileName, templateBuffer);
								}
								catch (Exception ex)
								{
									OfficeDialog.ShowMessage(
										ex.Message,
										null,
										MessageBoxButton.OK,
										null,
										null,
										WelralinDialog.MessageBoxIcon.Exclamation);
									return;
								}
							}

							// The downloaded file is wrapped as one preselected DocumentViewModel,
							// the only entry in ValidDocuments handed to MainWindow.
							var doc = new DocumentViewModel();

							doc.FileName = docDescription.FullFileName;
							doc.SelectedDocClassText = templatesListViewModel.ClassDescription;
							doc.SelectedClassFormatDescription =
								templatesListViewModel.FormatDescription;
							doc.Selected = true;

							ValidDocuments.Add(doc);
							var onCheckoutWindow = new MainWindow(ValidDocuments,
								_applicationObject.ApplicationType, false, true, false, true,
								_applicationObject);
							onCheckoutWindow.ShowDialog();
						}
						else
						{
							OfficeDialog.ShowMessage(
								String.Format(Properties.Resources.errorCreateDocument, da.GetLastError()),
								null,
								MessageBoxButton.OK,
								null,
								null,
								WelralinDialog.MessageBoxIcon.Exclamation);
						}
					}
				}
				catch (Exception ex)
				{
					var errorMessage = $"Exception (DocMan) - '{ex.Message}' {ex.StackTrace}";
					WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
					OfficeDialog.ShowMessage(
						String.Format(Properties.Resources.msgErrorThrown, errorMessage),
						null,
						MessageBoxButton.OK,
						null,
						null,
						WelralinDialog.MessageBoxIcon.Exclamation);
				}
			}
		}


		/// <summary>
		/// Creates a document in the SharePoint flow. It builds a create URL from the active
		/// document's properties and file format, then launches it according to the URL group. It
		/// does not log on itself; the caller does.
		/// </summary>
		public void BtnCreateNewDocument_OnActionSpp()
		{
			try
			{
				var url = UrlConfig.CreateDocumentUrl(_applicationObject.Properties(), 
					_applicationObject.FileFormat());
				WelralinDebug.Instance.WriteLine($"Create Document URL: {url}",
					WELRALINTraceStatus.Success);
				if (String.IsNullOrEmpty(url))
					return;


				var urlGroup = JaltaRix.Globals.ReadUrlGroup();
				// The first two group values use the ClickOnce launch, the third uses
				// ProcessTools.LaunchUrl with a browser name, and any other group passes the URL
				// to the shell through Process.Start.
				if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
				{
					Process.Start("rundll32.exe",
						$"dfshim.dll,ShOpenVerbApplication {url}");
				}
				else if (urlGroup == "IFS_AURENA")
				{
					ProcessTools.LaunchUrl(url, "chrome");
				}
				else
				{
					Process.Start(url);
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Entry point for document creation. It logs on, then dispatches to the SharePoint or
		/// database-backed handler according to IsSppUrlGroup. Both handlers catch their own
		/// exceptions, so this catch mainly sees logon and dispatch failures.
		/// </summary>
		public void BtnCreateNewDocument_OnAction(Microsoft.Office.Core.IRibbonControl control)
		{
			try
			{
				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				if (JaltaRix.Globals.IsSppUrlGroup())
					BtnCreateNewDocument_OnActionSpp();
				else
					BtnCreateNewDocument_OnActionIfs();
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Opens the document overview URL, using the same logon check, empty-URL return and
		/// URL-group launch as the other URL buttons.
		/// </summary>
		public void BtnDocumentOverview_OnAction(Microsoft.Office.Core.IRibbonControl control)
		{
			try
			{
				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				var url = UrlConfig.DocumentOverviewUrl(_applicationObject.Properties());
				WelralinDebug.Instance.WriteLine($"Document Overview URL: {url}",
					WELRALINTraceStatus.Success);
				if (String.IsNullOrEmpty(url))
					return;


				var urlGroup = JaltaRix.Globals.ReadUrlGroup();
				if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
				{
					Process.Start("rundll32.exe",
						$"dfshim.dll,ShOpenVerbApplication {url}");
				}
				else if (urlGroup == "IFS_AURENA")
				{
					ProcessTools.LaunchUrl(url, "chrome");
				}
				else
				{
					Process.Start(url);
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Opens the URL from DocumentThirtyUrl with the same logon check, empty-URL return and
		/// URL-group launch pattern.
		/// </summary>
		public void BtnDocumentThirty_OnAction(Microsoft.Office.Core.IRibbonControl control)
		{
			try
			{
				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				var url = UrlConfig.DocumentThirtyUrl(_applicationObject.Properties());
				WelralinDebug.Instance.WriteLine($"Document Thirty URL: {url}",
					WELRALINTraceStatus.Success);
				if (String.IsNullOrEmpty(url))
					return;


				var urlGroup = JaltaRix.Globals.ReadUrlGroup();
				if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
				{
					Process.Start("rundll32.exe",
						$"dfshim.dll,ShOpenVerbApplication {url}");
				}
				else if (urlGroup == "IFS_AURENA")
				{
					ProcessTools.LaunchUrl(url, "chrome");
				}
				else
				{
					Process.Start(url);
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Opens the document information page. It returns silently unless an earlier logon
		/// succeeded, at least one document is open, and the document type has the IsChecked flag.
		/// Only then does it log on again.
		/// </summary>
		public void BtnDocumentInfo_OnAction(Microsoft.Office.Core.IRibbonControl control)
		{
			try
			{
				var docType = JaltaRix.Globals.GetDocumentType();
				// Checking the IsChecked bit with a mask lets other flags be set on docType at the
				// same time.
				if (!_connectionValid || _applicationObject.DocumentsCount() == 0 ||
					(docType & DocType.IsChecked) != DocType.IsChecked)
				{
					return;
				}


				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				var url = UrlConfig.DocumentInfoUrl(_applicationObject.Properties(), 
					true);
				WelralinDebug.Instance.WriteLine($"Document Info URL: {url}",
					WELRALINTraceStatus.Success);
				if (String.IsNullOrEmpty(url))
					return;


				var urlGroup = JaltaRix.Globals.ReadUrlGroup();
				if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
				{
					Process.Start(
						"rundll32.exe",
						$"dfshim.dll,ShOpenVerbApplication {url}");
				}
				else if (urlGroup == "IFS_AURENA")
				{
					ProcessTools.LaunchUrl(url, "chrome");
				}
				else
				{
					// For other URL groups the page opens in a PageRunner window of 1200 by 600,
					// owned by the Office window handle. Failures there are only logged, with no
					// dialog.
					try
					{
						var pageRunner = new PageRunner();
						pageRunner.ShowScreen(url, _applicationObject.GetWindowHandle(), 
							new Size(1200, 600), "Dokument Informasjon");
					}
					catch (Exception ex)
					{
						WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
					}
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}


		/// <summary>
		/// Opens the document distribution URL, using the same logon check, empty-URL return and
		/// URL-group launch as the other URL buttons.
		/// </summary>
		public void BtnDocumentDistribution_OnAction(Microsoft.Office.Core.IRibbonControl control)
		{
			try
			{
				var da = new DataAccess();
				_connectionValid = da.LogOn();
				if (!_connectionValid)
				{
					_ribbon.Invalidate();
					return;
				}


				var url = UrlConfig.DocumentDistributionUrl(_applicationObject.Properties());
				WelralinDebug.Instance.WriteLine($"Document Distribution URL: {url}",
					WELRALINTraceStatus.Success);
				if (String.IsNullOrEmpty(url))
					return;


				var urlGroup = JaltaRix.Globals.ReadUrlGroup();
				if (urlGroup == "IFS_C" || urlGroup == "IFS_EE")
				{
					Process.Start("rundll32.exe",
						$"dfshim.dll,ShOpenVerbApplication {url}");
				}
				else if (urlGroup == "IFS_AURENA")
				{
					ProcessTools.LaunchUrl(url, "chrome");
				}
				else
				{
					try
					{
						// The embedded window size depends on the flow: 1130 by 600 when
						// IsSppUrlGroup is true, 805 by 610 otherwise.
						var size = JaltaRix.Globals.IsSppUrlGroup() 
							? new Size(1130, 600)
							: new Size(805, 610);

						var pageRunner = new PageRunner();
						pageRunner.ShowScreen(url, _applicationObject.GetWindowHandle(),
							size, "Dokument distribusjon");
					}
					catch (Exception ex)
					{
						WelralinDebug.Instance.WriteLine(ex.ToString(), WELRALINTraceStatus.Error);
					}
				}
			}
			catch (Exception ex)
			{
				var errorMessage = $"Exception (DocMan)" +
					$" - '{ex.Message}' {ex.StackTrace}";
				WelralinDebug.Instance.WriteLine(errorMessage, WELRALINTraceStatus.Error);
				JaltaRix.OfficeDialog.ShowMessage(
					String.Format(Properties.Resources.msgErrorThrown, errorMessage),
					null,
					MessageBoxButton.OK,
					null,
					null,
					WelralinDialog.MessageBoxIcon.Exclamation);
			}
		}
	}
}
