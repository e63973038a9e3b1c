/*
 * Turns a group prefix into a localized group name by trying known codes from six characters down
 * to two. Each length block compares the prefix with its codes and, on a miss, cuts one trailing
 * character so the next shorter block can try. A hit leaves the length unchanged, so no shorter
 * block runs. Because the prefix is passed by ref, the caller's string ends as the form that
 * matched or was last tried.
 */
using Jalveza.TemplateBuilder.Properties;

namespace Jalveza.TemplateBuilder.Services
{
    /// <summary>
    /// Stateless; its one method is static.
    /// </summary>
    public class DocumentPropertiesService
    {
        /// <summary>
        /// Return the object name using received prefix
        /// </summary>
        /// <param name="grpPrefix"></param>
        /// <returns></returns>
        public static string GetGroupNameFromPrefix(ref string grpPrefix)
        {
            // Default kept for prefixes outside two to six characters, which pass every block and
            // come back unchanged.
            var result = Resources.nodeOther_Text;
            // A null prefix throws here at the Length read. "DOCAPR" matches at once and stays six
            // long; "DOCXYZ" becomes "DOCXY", misses at five, becomes "DOCX", misses at four and
            // ends as "DOC", the document group.
            if(grpPrefix.Length == 6)
            {
                if (grpPrefix == "DOCAPR")
                    result = Resources.nodeDocumentApproval_Text;
                else
                    grpPrefix = grpPrefix.Substring(0, 5);
            }
            if (grpPrefix.Length == 5)
            {
                if (grpPrefix == "DFOLD")
                    result = Resources.nodeDocumentFolder_Text;
                else
                    grpPrefix = grpPrefix.Substring(0, 4);
            }
            // Reached directly or after trimming a longer prefix, for example "EMPLOY" then
            // "EMPLO" then "EMPL", the employee-person group.
            if (grpPrefix.Length == 4)
            {
                switch (grpPrefix)
                {
                    case "PERS":
                        result = Resources.nodePersonal_Text;
                        break;
                    case "EMPL":
                        result = Resources.nodeEmployeePerson_Text;
                        break;
                    case "SUBJ":
                        result = Resources.nodeDocumentFolder_Text;
                        break;
                    case "SCON":
                        result = Resources.nodeSalesContract_Text;
                        break;
                    case "CUST":
                        result = Resources.nodeCustomerInfo_Text;
                        break;
                    case "Welralin":
                        result = Resources.nodeTelbera_Text;
                        break;
                    case "COMP":
                        result = Resources.nodeCompany_Text;
                        break;
                    case "DPKG":
                        result = Resources.nodePackage_Text;
                        break;
                    default:
                        // A miss trims to three, so "EMPX" falls through to "EMP", the employee
                        // group below.
                        grpPrefix = grpPrefix.Substring(0, 3);
                        break;
                }
            }
            // Several codes share a result with longer ones: "SUB", "SUBJ" and "DFOLD" all give
            // the document-folder name.
            if (grpPrefix.Length == 3)
            {
                switch (grpPrefix)
                {
                    case "EMP":
                        result = Resources.nodeEmployee_Text;
                        break;
                    case "DOC":
                        result = Resources.nodeDocument_Text;
                        break;
                    case "SPR":
                        result = Resources.nodeSubProject_Text;
                        break;
                    case "COL":
                        result = Resources.nodeOrderLine_Text;
                        break;
                    case "PRO":
                        result = Resources.nodeProject_Text;
                        break;
                    case "MSC":
                        result = Resources.nodeMassComHead_Text;
                        break;
                    case "SUP":
                        result = Resources.nodeSupplier_Text;
                        break;
                    case "SUB":
                        result = Resources.nodeDocumentFolder_Text;
                        break;
                    case "RMA":
                        result = Resources.nodeReturnMaterial_Text;
                        break;
                    case "BUD":
                        result = Resources.nodeBudgetVersion_Text;
                        break;
                    case "PCA":
                        result = Resources.nodePartCatalog_Text;
                        break;
                    case "UDA":
                        result = Resources.nodeUserDefinedAttributes_Text;
                        break;
                    case "OTH":
                        result = Resources.nodeOther_Text;
                        break;
                    case "MCH":
                        result = Resources.nodeEquipmentObject_Text;
                        break;
                    case "ACT":
                        result = Resources.nodeActivity_Text;
                        break;
                    case "EPR":
                        result = Resources.nodeEngPartRevision;
                        break;
                    case "WOQ":
                        result = Resources.nodeWorkOrderQuotation_Text;
                        break;
                    default:
                        // Last trim; the two-character block is the final try.
                        grpPrefix = grpPrefix.Substring(0, 2);
                        break;
                }
            }
            // Two-character prefixes arrive here either as passed in or after three trims from a
            // longer one.
            if (grpPrefix.Length == 2)
            {
                switch (grpPrefix)
                {
                    case "WO":
                        result = Resources.nodeWorkOrder_Text;
                        break;
                    case "AS":
                        result = Resources.nodeActiveSeparate_Text;
                        break;
                    case "CO":
                        result = Resources.nodeOrder_Text;
                        break;
                    case "SO":
                        result = Resources.nodeShopOrder_Text;
                        break;
                    case "PO":
                        result = Resources.nodePurchaseOrder_Text;
                        break;
                    case "OQ":
                        result = Resources.nodeSalesQuotation_Text;
                        break;
                    case "SV":
                        result = Resources.nodeSupportVariance_Text;
                        break;
                    case "MR":
                        result = Resources.nodeMaterialRequisition_Text;
                        break;
                    case "AR":
                        result = Resources.nodeActiveRound_Text;
                        break;
                    case "CC":
                        result = Resources.nodeCCCase_Text;
                        break;
                    case "QA":
                        result = Resources.nodeAnalysis;
                        break;
                    case "MO":
                        result = Resources.nodeMaintTask_Text;
                        break;
                    case "PM":
                        result = Resources.nodePmAction_Text;
                        break;
                    case "IC":
                        result = Resources.nodeIncidentCase_Text;
                        break;
                    // A miss at two ends in the other group, the same name "OTH" gives at three.
                    default:
                        result = Resources.nodeOther_Text;
                        break;
                }
            }
            // The result names the longest prefix that matched, since each match stops further
            // trimming.
            return result;
        }
    }
}
