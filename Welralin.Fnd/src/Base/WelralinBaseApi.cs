using Welralin.Fnd.Globals;

namespace Welralin.Fnd.Base
{
    /// <summary>Base of the Office host adapters (Word, Excel, PowerPoint, PDF, Outlook).</summary>
    public abstract class WelralinBaseApi
    {
        /// <summary>The logical units whose information the hosts read into a document.</summary>
        private static readonly string[] SupportedLuNames =
        {
            "ActiveRound", "ActiveSeparate", "Activity", "Analysis", "BudgetVersion", "CCcMassComObjectHead", "CIncidentCase",
            "CcCase", "Company", "CompanyPerson", "ConCustomerTender", "CustomerInfo", "CustomerOrder", "CustomerOrderLine",
            "DocFolder", "DocPackageId", "DocSubject", "EngPartRevision", "EquipmentObject", "MaintTask", "MaterialRequisition",
            "OrderQuotation", "PartCatalog", "PmAction", "Project", "PurchaseOrder", "ReturnMaterial", "SalesContract", "ShopOrd",
            "SubProject", "SupplierInfo", "SupplierInfoGeneral", "SupportVariance", "WorkOrder", "WorkOrderQuotation",
        };

        /// <summary>True where a file is opened by the system's default program rather than by this host.</summary>
        public virtual bool UseDefaultOpener => false;

        /// <summary>
        /// These are the content-control titles that ToggleFieldCodes shades.
        /// </summary>
        public static readonly System.Collections.Generic.List<string> EditableProperties = new System.Collections.Generic.List<string> { "WelralinPersonLookup" };

        public void GetSupportedIFSObjects()
        {
            var list = WelralinGlobals.Instance().SupportedIFSObjects.IFSObjects;
            list.Clear();
            list.AddRange(SupportedLuNames);
        }
    }
}
