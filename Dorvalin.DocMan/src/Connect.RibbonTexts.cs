/*
 * Supplies the text the Office ribbon shows for the add-in's buttons: the label, the screentip and
 * the supertip. Each callback turns a control id into a resource key stem with a switch, adds a
 * suffix for the kind of text, and reads that key from ResourceManager. Several control ids share
 * one stem, so buttons placed in different ribbon groups show the same text. A few stems depend on
 * state in Globals, such as the active URL group or the loaded config objects. Any exception is
 * written to WelralinDebug as an error, and the callback then returns an empty string.
 */
using System;
using System.Linq;
using JaltaRix;
using Welralin.Fnd.Base;
using Microsoft.Office.Core;

namespace Dorvalin.DocMan
{
    public partial class Connect : Extensibility.IDTExtensibility2, IRibbonExtensibility, ICustomTaskPaneConsumer
    {
        #region Ribbon-properties

        #region label
        /// <summary>
        /// Gets the label from the control id string. For example, "btnCheckInNewIfs" maps to the
        /// stem "btnCheckInNew", and the text comes from "btnCheckInNew_Label".
        /// </summary>
        public string Button_GetLabel(string controlId)
        {
            try
            {
                // Holds the resource key stem. Every switch branch sets it before any lookup.
                string btn;
                switch (controlId)
                {
                    case "btnCheckInNewSpp":
                    case "btnCheckInNewIfs":
                    case "btnCheckInNewOffice":
                        btn = "btnCheckInNew";
                        break;
                    case "btnCheckInExistingOffice":
                    case "btnCheckInExisting_Main":
                    case "btnCheckInExisting_Mnu":
                        btn = "btnCheckInExisting";
                        break;
                    case "btnUndoCheckoutOffice":
                        btn = "btnUndoCheckout";
                        break;
                    case "btnCheckInAsRev":
                        btn = "btnCheckInAsRev";
                        break;
                    case "btnCheckInNewRevOutlook":
                        btn = "btnCheckInAsRev";
                        break;
                    case "btnCreateNewDocument":
                        // In the SPP URL group, the button keeps its own id as the stem. In any
                        // other group, it shows the "btnCreateFromTemplate" text.
                        btn = Globals.IsSppUrlGroup() ? controlId : "btnCreateFromTemplate";
                        break;
                    case "btnRelease":
                        {
                            // A null ConfigObjects keeps the control's own id. Otherwise, if any
                            // config object has the item "WELRALIN_DOCMAN_btnReleaseArchive", the
                            // release button takes the archive wording.
                            btn = Globals.Instance.ConfigObjects == null ? controlId : Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnReleaseArchive")
                                ? "btnReleaseArchive"
                                : controlId;
                            break;
                        }
                    case "btnSearchUrl":
                        btn = "btnSearch";
                        break;
                    case "btnDocumentInfo_Main":
                    case "btnDocumentInfo_Info":
                        btn = "btnDocumentInfo";
                        break;
                    case "btnDocumentInfo_Properties":
                    case "btnDocumentPropertiesOutlook":
                        // Both property buttons take their stem from BtnTaskPaneName, not from a
                        // literal, so their label follows that member.
                        btn = BtnTaskPaneName;
                        break;
                    case "btnCustomPropertyList":
                        btn = "btnCustomPropertyList";
                        break;
                    case "btnOutlookSync":
                        btn = "btnOutlookSync";
                        break;
                    default:
                        // Ids not listed here use their own id as the stem. The
                        // btnDocumentOverview ids checked below reach those checks this way.
                        btn = controlId;
                        break;
                }
                // The overview buttons can use a group-specific key. For example,
                // "btnDocumentOverview_Main" in the IFS web URL group reads
                // "btnDocumentOverview_Main_IFSW_Label". Outside that group, it falls through to
                // the plain "_Label" key.
                if (btn == "btnDocumentOverview_Overview")
                {
                    if (Globals.IsIfsWebUrlGroup())
                    {
                        return ResourceManager.GetString(btn + "_IFSW_Label");
                    }
                }

                if (btn == "btnDocumentOverview_Main")
                {
                    if (Globals.IsIfsWebUrlGroup())
                    {
                        return ResourceManager.GetString(btn + "_IFSW_Label");
                    }
                }

                // The "_Thirty" variant checks a different group, the IFS EE group, and uses the
                // "_IFSEE_Label" suffix instead.
                if (btn == "btnDocumentOverview_Thirty")
                {
                    if (Globals.IsIfsEeGroup())
                    {
                        return ResourceManager.GetString(btn + "_IFSEE_Label");
                    }
                }

                // This is the common path: the stem plus "_Label". Ids without a group-specific
                // match all end here.
                return ResourceManager.GetString(btn + "_Label");
            }
            catch (Exception ex)
            {
                var sOut = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(sOut, WELRALINTraceStatus.Error);
            }
            // This is reached only after an exception was caught and logged, so the ribbon gets an
            // empty label.
            return string.Empty;
        }
        #endregion
        #region tip
        /// <summary>
        /// Gets the screentip from the IRibbonControl's Id. The mapping differs from the label
        /// mapping for the document info buttons. For example, "btnDocumentInfo_Main" reads
        /// "btnDocumentCard_Screentip".
        /// </summary>
        public string Button_GetScreentip(IRibbonControl control)
        {
            try
            {
                string btn;
                switch (control.Id)
                {
                    case "btnCheckInNewSpp":
                    case "btnCheckInNewIfs":
                    case "btnCheckInNewOffice":
                        btn = "btnCheckInNew";
                        break;
                    case "btnCheckInExistingOffice":
                    // The "_Menu" variant of the check-in button is mapped here to the shared
                    // stem.
                    case "btnCheckInExisting_Menu":
                    case "btnCheckInExisting_Main":
                    case "btnCheckInExisting_Mnu":
                        btn = "btnCheckInExisting";
                        break;
                    case "btnUndoCheckoutOffice":
                        btn = "btnUndoCheckout";
                        break;
                    case "btnCheckInAsRev":
                        btn = "btnCheckInAsRev";
                        break;
                    case "btnCheckInNewRevOutlook":
                        btn = "btnCheckInAsRev";
                        break;
                    case "btnRelease":
                        {
                            // ConfigObjects is used here without a null check. If it is null, Any
                            // throws, and the catch below returns an empty screentip.
                            btn = Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnReleaseArchive") ? "btnReleaseArchive" : control.Id;
                            break;
                        }
                    case "btnSearchUrl":
                        btn = "btnSearch";
                        break;
                    case "btnDocumentInfo_Main":
                        btn = "btnDocumentCard";
                        break;
                    // The plain "btnDocumentInfo" id and its menu variant both take the
                    // "btnDocumentMenu" stem. "btnDocumentInfo" is used as a stem only for the
                    // properties button.
                    case "btnDocumentInfo":
                    case "btnDocumentInfo_Menu":
                        btn = "btnDocumentMenu";
                        break;
                    case "btnDocumentInfo_Info":
                        btn = "btnDocumentCard";
                        break;
                    case "btnDocumentInfo_Properties":
                        btn = "btnDocumentInfo";
                        break;
                    case "btnDocumentPropertiesOutlook":
                        // Only the Outlook properties button uses BtnTaskPaneName here.
                        // "btnDocumentInfo_Properties" maps to "btnDocumentInfo" above.
                        btn = BtnTaskPaneName;
                        break;
                    case "btnCustomPropertyList":
                        btn = "btnCustomPropertyList";
                        break;
                    default:
                        btn = control.Id;
                        break;
                }
                // Unlike the label callback, this one has no group-specific override. Every stem
                // gets just the "_Screentip" suffix.
                return ResourceManager.GetString(btn + "_Screentip");
            }
            catch (Exception ex)
            {
                var sOut = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(sOut, WELRALINTraceStatus.Error);
            }
            // This returns an empty screentip after a logged exception.
            return string.Empty;
        }
        #endregion
        #region tip2
        /// <summary>
        /// Gets the supertip, the longer description. It uses the same id-to-stem mapping as the
        /// screentip callback, with the "_Supertip" suffix.
        /// </summary>
        public string Button_GetSupertip(IRibbonControl control)
        {
            try
            {
                string btn;
                switch (control.Id)
                {
                    case "btnCheckInNewSpp":
                    case "btnCheckInNewIfs":
                    case "btnCheckInNewOffice":
                        btn = "btnCheckInNew";
                        break;
                    case "btnCheckInExistingOffice":
                    case "btnCheckInExisting_Main":
                    case "btnCheckInExisting_Menu":
                    case "btnCheckInExisting_Mnu":
                        btn = "btnCheckInExisting";
                        break;
                    case "btnUndoCheckoutOffice":
                        btn = "btnUndoCheckout";
                        break;
                    case "btnCheckInAsRev":
                        btn = "btnCheckInAsRev";
                        break;
                    case "btnCheckInNewRevOutlook":
                        btn = "btnCheckInAsRev";
                        break;
                    case "btnRelease":
                        {
                            // As in the screentip callback, a null ConfigObjects makes Any throw.
                            // That ends in the catch and an empty supertip.
                            btn = Globals.Instance.ConfigObjects.Any(co => co.ConfigItem == "WELRALIN_DOCMAN_btnReleaseArchive") ? "btnReleaseArchive" : control.Id;
                            break;
                        }
                    case "btnSearchUrl":
                        btn = "btnSearch";
                        break;
                    case "btnDocumentInfo_Main":
                        // The main document info button shows the document card description, the
                        // same as the "_Info" variant below.
                        btn = "btnDocumentCard";
                        break;
                    case "btnDocumentInfo":
                    case "btnDocumentInfo_Menu":
                        btn = "btnDocumentMenu";
                        break;
                    case "btnDocumentInfo_Info":
                        btn = "btnDocumentCard";
                        break;
                    case "btnDocumentInfo_Properties":
                        btn = "btnDocumentInfo";
                        break;
                    case "btnDocumentPropertiesOutlook":
                        btn = BtnTaskPaneName;
                        break;
                    case "btnCustomPropertyList":
                        btn = "btnCustomPropertyList";
                        break;
                    default:
                        // Unlisted ids, such as the Outlook sync button, use their own id, so
                        // their key is the id plus "_Supertip".
                        btn = control.Id;
                        break;
                }
                return ResourceManager.GetString(btn + "_Supertip");
            }
            catch (Exception ex)
            {
                var sOut = string.Format("Exception (DocMan) - '{0}' {1}", ex.Message, ex.StackTrace);
                WelralinDebug.Instance.WriteLine(sOut, WELRALINTraceStatus.Error);
            }
            // This returns an empty supertip after a logged exception.
            return string.Empty;
        }
        #endregion
        #endregion
    }
}
