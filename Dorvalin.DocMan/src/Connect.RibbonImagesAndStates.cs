/*
 * Supplies the ribbon callbacks that Office calls to draw and refresh this add-in's buttons. One
 * image callback maps a control id to a picture. Pressed-state callbacks mirror which mode the
 * task pane is showing, and enabled-state callbacks govern the check-in buttons. The image
 * callback reads the Office version from _applicationObject and the theme from _appTheme on every
 * call, so the pictures follow whatever those hold when the ribbon asks. The state callbacks read
 * the shared TaskPaneControl, _appType and _connectionValid, catch any exception, log it through
 * WelralinDebug and fall back to false, and some of them forward to other callbacks of the class
 * so that paired buttons share one state.
 */
using Dorvalin.DocMan.GUI;
using Welralin.Fnd.Base;
using Microsoft.Office.Core;
using System;
using System.Diagnostics;

namespace Dorvalin.DocMan
{
    using System.Windows.Forms;
    using Extensibility;
    using Welralin.Fnd.Library;
    using JaltaRix.ApplicationAPI;
    using JaltaRix;
    using Properties;
    using ImgConverter = Dorvalin.DocMan.GUI.ImgConverter;



    /// <summary>
    /// The object for implementing an Add-in.
    /// </summary>
    /// <seealso class="IDTExtensibility2" />
    public partial class Connect : IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region GET IMAGES
        /// <summary>
        /// Buttons the get image.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        public stdole.IPictureDisp Button_GetImage(IRibbonControl control)
        {
            // Starts as null and stays null for any control id that no case below matches, so an
            // unknown or misspelled id reaches Office as no picture at all rather than as an
            // error.
            stdole.IPictureDisp result = null;

            // Read once per call, and every branch below compares against this one value. Version
            // 16 and up picks a themed O365 picture, exactly 15 picks the O13 set, and anything
            // lower picks the older img_ resources.
            int officeVersion = _applicationObject.OfficeVersion();

            // Stacked case labels share one branch, so several ids map to the same picture. A new
            // button id must be added as a label here, otherwise it falls through every case and
            // the method returns null.
            switch (control.Id)
            {
                // Trace for these three ids: version 16 with the Black theme gives CheckInNewO365,
                // and version 16 with any other theme gives CheckInNewO365W. Version 15 gives
                // CheckInO13 and version 14 gives img_check_in.
                case "btnCheckInNewSpp":
                case "btnCheckInNewIfs":
                case "btnCheckInNewOffice":
                    if (officeVersion >= 16)
                    {
                        // The theme is compared as text with the enum member's name, so only a
                        // value equal to Themes16.Black's name picks the dark picture. Every other
                        // value picks the W variant.
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckInNewO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckInNewO365W);
                    }
                    else
                    {
                        // Below 16 the theme plays no part; all themes share the same picture,
                        // chosen only by whether the version is exactly 15.
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckInO13);
                        else result = ImgConverter.Convert(Resources.img_check_in);
                    }
                    break;
                // These two existing-document ids differ from the new-document group above only in
                // the pictures used on 16 and up. On 15 and lower they land on the same CheckInO13
                // and img_check_in resources.
                case "btnCheckInExisting":

                case "btnCheckInExisting_Main":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckInO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckInO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckInO13);
                        else result = ImgConverter.Convert(Resources.img_check_in);
                    }
                    break;

                // The Outlook check-in button yields exactly the same four pictures as the
                // new-document group at the top of the switch. It sits in its own case, so its
                // pictures can be changed without touching that group.
                case "btnCheckInOutlook":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckInNewO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckInNewO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckInO13);
                        else result = ImgConverter.Convert(Resources.img_check_in);
                    }
                    break;
                // The resources ending in s form a separate picture set from the unsuffixed ones
                // used above. Which set a control gets is fixed by the case it sits in, not by
                // anything decided at run time.
                case "btnCheckInNewMailItem":
                case "btnCheckInNewMailItems":
                case "btnCheckInExistingOffice":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckInNewO365s);
                        else
                            result = ImgConverter.Convert(Resources.CheckInNewO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckInO13);
                        else result = ImgConverter.Convert(Resources.img_check_in);
                    }

                    break;
                // For these revision ids, both branches below version 16 return CheckInNewRevO13.
                // Version 15 and older therefore show the same picture, and no img_ resource is
                // used on this path.
                case "btnCheckInNewRevOutlook":
                case "btnCheckInAsRev":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckInNewRevO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckInNewRevO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckInNewRevO13);
                        else result = ImgConverter.Convert(Resources.CheckInNewRevO13);
                    }
                    break;

                // Check-out follows the same three-way choice: 16 and up by theme, exactly 15 to
                // CheckOutO13, and lower versions to img_check_out.
                case "btnCheckOut":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckOutO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckOutO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckOutO13);
                        else result = ImgConverter.Convert(Resources.img_check_out);
                    }

                    break;
                // All three undo-checkout ids share one picture set, so a change made here alters
                // all three buttons at once.
                case "btnUndoCheckoutSpp":
                case "btnUndoCheckoutOffice":
                case "btnUndoCheckout":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.UndoCheckOutO365);
                        else
                            result = ImgConverter.Convert(Resources.UndoCheckOutO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.UndoCheckOutO13);
                        else result = ImgConverter.Convert(Resources.img_check_out_undo);
                    }
                    break;
                // On 16 and up this id uses the unsuffixed template pictures, while the two Office
                // ids in the next case use the s variants. Below 16 both cases share
                // CreateFromTemplateO13 and img_document_add.
                case "btnCreateNewDocument":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CreateFromTemplateO365);
                        else
                            result = ImgConverter.Convert(Resources.CreateFromTemplateO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CreateFromTemplateO13);
                        else result = ImgConverter.Convert(Resources.img_document_add);
                    }
                    break;
                case "btnCreateNewDocumentOfficeMain":
                case "btnCreateNewDocumentOffice":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CreateFromTemplateO365s);
                        else
                            result = ImgConverter.Convert(Resources.CreateFromTemplateO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CreateFromTemplateO13);
                        else result = ImgConverter.Convert(Resources.img_document_add);
                    }
                    break;
                // Example: version 16 with the Black theme gives ReleaseO365, version 15 gives
                // ReleaseO13, and version 14 gives img_document_lock.
                case "btnRelease":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.ReleaseO365);
                        else
                            result = ImgConverter.Convert(Resources.ReleaseO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.ReleaseO13);
                        else result = ImgConverter.Convert(Resources.img_document_lock);
                    }
                    break;
                // The overview button's older fallback is document_popup_blue rather than an img_
                // resource, but it is chosen by the same version rules.
                case "btnDocumentOverview_Main":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocumentOverviewO365);
                        else
                            result = ImgConverter.Convert(Resources.DocumentOverviewO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.DocumentOverviewO13);
                        else result = ImgConverter.Convert(Resources.document_popup_blue);
                    }

                    break;
                // This id ignores both the version and the theme and returns img_documents in
                // every case.
                case "btnDocumentInfoOverviewOffice":
                    result = ImgConverter.Convert(Resources.img_documents);
                    break;
                case "btnDocumentActions_Main":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocumentActionsO365);
                        else
                            result = ImgConverter.Convert(Resources.DocumentActionsO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.DocumentActionsO13);
                        else result = ImgConverter.Convert(Resources.Document_gearwheel3);
                    }
                    break;
                // Distribution, approval, access, e-mail and revision actions all take the s
                // picture set on 16 and up, each with its own O13 and older fallback.
                case "btnDocumentActions_Distribution":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DistributionO365s);
                        else
                            result = ImgConverter.Convert(Resources.DistributionO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.DistributionO13);
                        else result = ImgConverter.Convert(Resources.img_document_distribute);
                    }
                    break;
                case "btnDocumentActions_Approval":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.AddToApproversO365s);
                        else
                            result = ImgConverter.Convert(Resources.AddToApproversO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.ApprovalO13);
                        else result = ImgConverter.Convert(Resources.img_document_certificate);
                    }
                    break;
                // Below 16 both branches return img_document_certificate, which is also the
                // picture the approval button above shows on versions lower than 15.
                case "btnDocumentActions_StartApproval":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.StartDocumentApprovalO365s);
                        else
                            result = ImgConverter.Convert(Resources.StartDocumentApprovalO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.img_document_certificate);
                        else result = ImgConverter.Convert(Resources.img_document_certificate);
                    }
                    break;
                case "btnDocumentActions_Access":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.AccessO365s);
                        else
                            result = ImgConverter.Convert(Resources.AccessO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.AccessO13);
                        else result = ImgConverter.Convert(Resources.img_document_forbidden);
                    }
                    break;
                case "btnDocumentActions_Email":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.SendDocLinkO365s);
                        else
                            result = ImgConverter.Convert(Resources.SendDocLinkO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.SendDocLinkO13);
                        else result = ImgConverter.Convert(Resources.img_icon_mailitem);
                    }
                    break;
                // The revision action reuses the CheckInNewRevO365s pictures on 16 and up, but
                // unlike the revision check-in case it has distinct fallbacks: NewRevisionO13 for
                // 15 and img_document_revision for lower versions.
                case "btnDocumentActions_Revision":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckInNewRevO365s);
                        else
                            result = ImgConverter.Convert(Resources.CheckInNewRevO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.NewRevisionO13);
                        else result = ImgConverter.Convert(Resources.img_document_revision);
                    }
                    break;
                case "btnConnectionObjects":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.ObjectConnectionO365);
                        else
                            result = ImgConverter.Convert(Resources.ObjectConnectionO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.ObjectConnectionO13);
                        else result = ImgConverter.Convert(Resources.img_document_link);
                    }
                    break;
                // The three document-info ids differ only on 16 and up, where they use
                // DocumentCardO365, DocumentCardO365s and DocumentInfoO365s with their W forms.
                // Below 16 all three show DocumentInfoO13 or img_document_information.
                case "btnDocumentInfo_Main":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocumentCardO365);
                        else
                            result = ImgConverter.Convert(Resources.DocumentCardO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.DocumentInfoO13);
                        else result = ImgConverter.Convert(Resources.img_document_information);
                    }
                    break;
                case "btnDocumentInfo_Info":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocumentCardO365s);
                        else
                            result = ImgConverter.Convert(Resources.DocumentCardO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.DocumentInfoO13);
                        else result = ImgConverter.Convert(Resources.img_document_information);
                    }
                    break;
                case "btnDocumentInfo_Properties":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocumentInfoO365s);
                        else
                            result = ImgConverter.Convert(Resources.DocumentInfoO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.DocumentInfoO13);
                        else result = ImgConverter.Convert(Resources.img_document_information);
                    }
                    break;
                // Below 16 both branches yield document_properties, so version 15 and older
                // versions show the same picture.
                case "btnCustomPropertyList":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocPropertiesO365s);
                        else
                            result = ImgConverter.Convert(Resources.DocPropertiesO365Ws);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.document_properties);
                        else
                            result = ImgConverter.Convert(Resources.document_properties);
                    }
                    break;
                // Fixed picture regardless of the version and theme.
                case "btnSwirl":
                    result = ImgConverter.Convert(Resources.img_cabinet);
                    break;
                // The main and unread mail-check buttons share the pictures for 16 and up and for
                // version 15. Below 15 they differ: the main button shows img_check_mail, while
                // the unread one shows img_check_unread_16.
                case "btnCheckMail_Main":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckUnreadMailO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckUnreadMailO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckUnreadMailO13);
                        else result = ImgConverter.Convert(Resources.img_check_mail);
                    }
                    break;


                // Each mail-check filter (all, unread, read, incoming) has its own picture on
                // every version; only the main button shares pictures with another id.
                case "btnCheckMail_All":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckAllMailO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckAllMailO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckAllMailO13);
                        else result = ImgConverter.Convert(Resources.img_check_mail_16);
                    }
                    break;

                case "btnCheckMail_Unread":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckUnreadMailO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckUnreadMailO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckUnreadMailO13);
                        else result = ImgConverter.Convert(Resources.img_check_unread_16);
                    }
                    break;

                case "btnCheckMail_Read":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckReadMailO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckReadMailO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckReadMailO13);
                        else result = ImgConverter.Convert(Resources.img_check_read_16);
                    }
                    break;

                case "btnCheckMail_Incoming":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.CheckIncomingMailO365);
                        else
                            result = ImgConverter.Convert(Resources.CheckIncomingMailO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.CheckIncomingMailO13);
                        else result = ImgConverter.Convert(Resources.img_check_incoming_16);
                    }
                    break;
                // Both search ids share one picture set, so the plain and URL search buttons
                // always look the same.
                case "btnSearch":
                case "btnSearchUrl":
                    if (officeVersion >= 16)
                    {
                        if (_appTheme.Value == Themes16.Black.ToString())
                            result = ImgConverter.Convert(Resources.DocumentSearchO365);
                        else
                            result = ImgConverter.Convert(Resources.DocumentSearchO365W);
                    }
                    else
                    {
                        if (officeVersion == 15) result = ImgConverter.Convert(Resources.FindDocumentO13);
                        else result = ImgConverter.Convert(Resources.document_view);
                    }
                    break;
                // Fixed picture independent of the version and theme, like btnSwirl above.
                case "btnOutlookSync":
                    result = ImgConverter.Convert(Resources.img_newlogoicon);
                    break;
                // These last two ids test only the theme and never the version. Even when
                // OfficeVersion is 15 or lower they return an O365 picture; for example, version
                // 14 with a non-Black theme gives CheckInPDFO365Ws.
                case "btnCheckInExisting_CreatePdf":
                    if (_appTheme.Value == Themes16.Black.ToString())
                        result = ImgConverter.Convert(Resources.CheckInPDFO365s);
                    else
                        result = ImgConverter.Convert(Resources.CheckInPDFO365Ws);
                    break;
                // Same theme-only choice as the case above: a Black theme gives CheckInO365s and
                // any other theme gives CheckInO365Ws.
                case "btnCheckInExisting_Mnu":
                    if (_appTheme.Value == Themes16.Black.ToString())
                        result = ImgConverter.Convert(Resources.CheckInO365s);
                    else
                        result = ImgConverter.Convert(Resources.CheckInO365Ws);
                    break;
            }
            // This method keeps no cache of its own. Each ribbon request runs ImgConverter.Convert
            // again on the chosen resource.
            return result;
        }
        #endregion

        #region GET PRESSED VALUES

        /// <summary>
        /// Returns true only while the task pane exists, is visible and is in DocumentProperties
        /// mode. Closing the pane or switching it to another mode makes the next refresh show the
        /// button unpressed.
        /// </summary>
        public bool BtnDocumentProperties_GetPressed(IRibbonControl control)
        {
            bool result = false;

            try
            {
                // The null test comes first so that short-circuit evaluation never reads Visible
                // or Mode on a missing pane. When the pane is hidden, its Mode is not read at all.
                result = (TaskPaneControl != null && TaskPaneControl.Visible &&

                          TaskPaneControl.Mode == TaskPaneMode.DocumentProperties);
            }
            catch (Exception e)
            {
                // Any exception thrown while reading the pane is logged with its message and stack
                // trace. The method then returns the initial false, so Office only ever receives a
                // boolean from this callback.
                string msg = string.Format("Exception (DocMan) - '{0}' {1}", e.Message, e.StackTrace);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Exception);
            }
            return result;
        }

        /// <summary>
        /// Forwards to the new-check-in callback, so this button and that one report pressed
        /// together whenever the visible pane is in CheckInNew mode.
        /// </summary>
        public bool BtnCheckInAsRev_GetPressed(IRibbonControl control)
        {
            return BtnCheckInNewIfs_GetPressed(control);
        }

        /// <summary>
        /// Pressed only while the visible pane is in CheckInNew mode. The revision button's pressed
        /// callback above returns exactly this value as well.
        /// </summary>
        public bool BtnCheckInNewIfs_GetPressed(IRibbonControl control)
        {
            bool result = false;

            try
            {
                result = (TaskPaneControl != null && TaskPaneControl.Visible &&

                          TaskPaneControl.Mode == TaskPaneMode.CheckInNew);
            }
            catch (Exception e)
            {
                // The failure path mirrors the other pressed callbacks: the exception is written
                // to the trace with the Exception status and false is returned.
                string msg = string.Format("Exception (DocMan) - '{0}' {1}", e.Message, e.StackTrace);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Exception);
            }
            return result;
        }


        /// <summary>
        /// Same pattern for the Outlook new-revision button, keyed to MailCheckInNewRevision mode.
        /// A hidden pane, a missing pane or a pane in any other mode gives false.
        /// </summary>
        public bool BtnCheckInNewRevOutlook_GetPressed(IRibbonControl control)
        {
            bool result = false;

            try
            {
                result = (TaskPaneControl != null && TaskPaneControl.Visible &&

                          TaskPaneControl.Mode == TaskPaneMode.MailCheckInNewRevision);
            }
            catch (Exception e)
            {
                string msg = string.Format("Exception (DocMan) - '{0}' {1}", e.Message, e.StackTrace);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Exception);
            }
            return result;
        }
        #endregion

        #region C_MTHS - GET ENABLE

        /// <summary>
        /// Enables the button only in Outlook, only when a mail item is available, only while
        /// _connectionValid is set and only if that item has not been sent. Every other case,
        /// including a thrown exception, leaves the button disabled.
        /// </summary>
        public bool BtnSendCheckIn_GetEnabled(IRibbonControl control)
        {
            bool result = false;

            try
            {
                // The cast to OutlookApi is reached only inside this test, so hosts other than
                // Outlook never attempt it and simply return false.
                if (_appType == ADDOMSOType.Outlook)
                {
                    var mailItem = ((OutlookApi)_applicationObject).GetMailItem();

                    // A null mail item leaves result false instead of throwing when Sent is read.
                    if (mailItem != null)
                    {
                        // Example: a valid connection and an unsent draft give true. The same item
                        // after sending, or any item while _connectionValid is false, gives false.
                        result = _connectionValid && (!mailItem.Sent);
                    }
                }
            }
            catch (Exception e)
            {
                // Errors from fetching the mail item or reading Sent end up here. They are logged
                // and the button stays disabled.
                string msg = string.Format("Exception (DocMan) - '{0}' {1}", e.Message, e.StackTrace);
                WelralinDebug.Instance.WriteLine(msg, WELRALINTraceStatus.Exception);
            }

            return result;
        }

        /// <summary>
        /// Uses the same enabled rule as the new check-in button, so the two are enabled and
        /// disabled together on every ribbon refresh.
        /// </summary>
        public bool BtnCheckInAsRev_GetEnabled(IRibbonControl control)
        {
            return BtnCheckInNew_GetEnabled(control);
        }

        /// <summary>
        /// Returns whatever BtnCheckInOutlook_GetEnabled returns, so any change to that rule also
        /// applies to this button.
        /// </summary>
        public bool BtnCheckInNewRevOutlook_GetEnabled(IRibbonControl control)
        {
            return BtnCheckInOutlook_GetEnabled(control);
        }

        #endregion
    }
}
