/*
 * Keeps one process-wide list of ConnectedObject entries and answers lookups on it by attribute
 * prefix, logical unit name or view name. The list is created on first read with a fixed set of
 * entries and only grows after that. When a name or view lookup finds nothing, DataAccess supplies
 * the other half of the mapping, a ConnectedView loads the key names, and the new entry is
 * appended. Every read and every append takes the same lock. The database calls run outside the
 * lock, so a second check before the append stops two threads from adding the same entry twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace JaltaRix
{
    /// <summary>
    /// Singleton class for the collection of connected object
    /// Handles only one single connected object, it is possible to exchange it in the future.
    /// Uses the double checked locking pattern
    /// https://en.wikipedia.org/wiki/Double-checked_locking
    /// </summary>
    public class ConnectedObjectCollection
    {
        /// <summary>
        /// One lock guards both the lazy creation of the list and every search and append done by
        /// the lookup methods below.
        /// </summary>
        private static readonly object _lockObject = new object();
        /// <summary>
        /// Stays null until SupportedConnectedObjects is first read. After that the same list
        /// instance is returned and added to, and entries are never removed.
        /// </summary>
        private static List<ConnectedObject> _logicalUnits;

        /// <summary>
        /// singleton private constructor
        /// </summary>
        private ConnectedObjectCollection()//singleton
        {
        }

        /// <summary>
        /// gets the specific
        /// </summary>
        public static List<ConnectedObject> SupportedConnectedObjects
        {
            get
            {
                // This first check skips the lock on every read once the list exists.
                if (_logicalUnits == null)
                {
                    lock (_lockObject)
                    {
                        // The second check is needed because another thread may have created the
                        // list between the first check and taking the lock. Without it
                        // InitializeDefault would run again and replace a list that may already
                        // hold entries added by other lookups.
                        if (_logicalUnits == null)
                        {
                            _logicalUnits = InitializeDefault();
                        }
                    }
                }

                // Callers get the live list, not a copy. Only the methods in this class take
                // _lockObject around their searches and appends.
                return _logicalUnits;
            }
        }

        /// <summary>
        /// The prefix match is tried first; for example "po" matches the seeded PurchaseOrder entry
        /// because prefixes compare case-insensitively. A string that matches no prefix, such as
        /// "PurchaseOrder", is resolved by Lu_Name, which may query the database and add an entry.
        /// The result is null when both lookups fail.
        /// </summary>
        public static ConnectedObject GetConnectedObjectByPrefixOrName(string prefixOrName)
        {
            ConnectedObject co = GetConnectedObjectByPrefix(prefixOrName);
            if (co == null)
            {
                co = GetOrAddConnectedObjectByName(prefixOrName);
            }
            return co;
        }
        public static ConnectedObject GetConnectedObjectByPrefix(string prefix)
        {
            // Monitor locks are re-entrant, so the getter taking _lockObject again on this same
            // thread does not block.
            lock (_lockObject)
            {
                // Entries with an empty prefix are skipped, and the match is exact apart from
                // case, so "CO", "COL" and "CON" each find only their own entry. When several
                // entries match, the first in list order wins, so seeded entries come before ones
                // added later.
                return SupportedConnectedObjects.FirstOrDefault(lu =>
                                                        !string.IsNullOrEmpty(lu.AttributePrefix) &&
                                                        lu.AttributePrefix.Equals(prefix, StringComparison.InvariantCultureIgnoreCase));
            }
        }

        /// <summary>
        /// Gets the connected object. It looksup the connected objects
        /// using the view name (HostObject), if not found, it queries
        /// the database and tries to build a new Connected object.
        /// </summary>
        /// <param name="viewname">The view name.</param>
        /// <returns></returns>
        public static ConnectedObject GetOrAddConnectedObjectByViewName(string viewname)
        {
            ConnectedObject co;
            // Only the search is done under the lock. The database queries below run without
            // holding it.
            lock (_lockObject)
            {
                co = SupportedConnectedObjects.FirstOrDefault(lu =>
                    !string.IsNullOrEmpty(lu.ViewName) && lu.ViewName.Equals(viewname, StringComparison.InvariantCultureIgnoreCase));
            }
            if (co == null)
            {
                var da = new DataAccess();
                // Asks the database which logical unit uses this view. An empty answer returns
                // null, and nothing is cached, so the next call with the same view queries again.
                string luname = da.GetLuNameByViewName(viewname);

                if (string.IsNullOrEmpty(luname)) return co;

                // The logical unit name goes in as the view's value, with an empty description, so
                // that SetLovProperties can fill in the view's properties and key names.
                ConnectedView lov = new ConnectedView(luname, string.Empty, viewname);
                da.SetLovProperties(lov);  //never checked for view exist
                // An entry is built only when the view name is still set and key names were
                // loaded. KeyNames stays null until the ConnectedView's columns have been set.
                // Otherwise null is returned and nothing is added.
                if (!string.IsNullOrEmpty(lov.ViewName) && !string.IsNullOrEmpty(luname) && lov.KeyNames != null)
                {
                    co = new ConnectedObject();
                    co.Lu_Name = luname;
                    // No display text comes from the database, so the logical unit name is reused.
                    // Entries built here have no AttributePrefix, so prefix lookups never find
                    // them.
                    co.DisplayText = luname;
                    co.ViewName = lov.ViewName;
                    co.Keys = lov.KeyNames;
                    lock (_lockObject)
                    {
                        // Searches again under the lock. If another thread added the same view
                        // while the database calls ran, its entry is returned and the one just
                        // built is dropped.
                        var existing = SupportedConnectedObjects.FirstOrDefault(lu =>
                            !string.IsNullOrEmpty(lu.ViewName) && lu.ViewName.Equals(viewname, StringComparison.InvariantCultureIgnoreCase));
                        if (existing != null) co = existing;
                        else SupportedConnectedObjects.Add(co);
                    }
                }
            }

            return co;
        }
        /// <summary>
        /// Works like GetOrAddConnectedObjectByViewName with the roles swapped: it searches by
        /// Lu_Name, and the database supplies the view name. Seeded entries with an empty ViewName,
        /// such as CCcMassComObjectHead, are found here by name and returned without a query.
        /// </summary>
        public static ConnectedObject GetOrAddConnectedObjectByName(string luName)
        {
            ConnectedObject co;
            lock (_lockObject)
            {
                co = SupportedConnectedObjects.FirstOrDefault(lu =>
                    !string.IsNullOrEmpty(lu.Lu_Name) && lu.Lu_Name.Equals(luName, StringComparison.InvariantCultureIgnoreCase));
            }
            if (co == null)
            {
                var da = new DataAccess();
                // An empty view name for this logical unit returns null and adds nothing, so a
                // later call queries again.
                string viewName = da.GetViewName(luName);

                if (string.IsNullOrEmpty(viewName)) return co;

                ConnectedView lov = new ConnectedView(luName, string.Empty, viewName);
                da.SetLovProperties(lov);  //never checked for view exist
                // Needs key names loaded by SetLovProperties, as in the view-name path. Without
                // them the method returns null.
                if (!string.IsNullOrEmpty(lov.ViewName) && !string.IsNullOrEmpty(luName) && lov.KeyNames != null)
                {
                    co = new ConnectedObject();
                    co.Lu_Name = luName;
                    co.DisplayText = luName;
                    co.ViewName = lov.ViewName;
                    co.Keys = lov.KeyNames;
                    lock (_lockObject)
                    {
                        // Searches again by name under the lock, so concurrent resolutions of the
                        // same unit end with a single shared entry.
                        var existing = SupportedConnectedObjects.FirstOrDefault(lu =>
                            !string.IsNullOrEmpty(lu.Lu_Name) && lu.Lu_Name.Equals(luName, StringComparison.InvariantCultureIgnoreCase));
                        if (existing != null) co = existing;
                        else SupportedConnectedObjects.Add(co);
                    }
                }
            }

            return co;
        }

        /// <summary>
        /// Initializes the default implementations that are supported.
        /// </summary>
        /// <returns></returns>
        private static List<ConnectedObject> InitializeDefault()
        {
            // List order matters, because every lookup returns the first match. Keys holds the key
            // column names in the order given, and some entries use composite keys.
            var logicalUnits = new List<ConnectedObject>();

            #region meta-attributes in general things
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "DocFolder",
                DisplayText = "Document folder",
                AttributePrefix = "DFOLD",
                ViewName = "DOC_FOLDER",
                Keys = new string[] { "FOLDER_SEQUENCE" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "PersonInfo",
                DisplayText = "Personal info",
                AttributePrefix = "PERS",
                ViewName = "PERSON_INFO",
                Keys = new string[] { "PERSON_ID" }
            });
            // Composite key: an employee is found by both COMPANY_ID and EMP_NO, in that order.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CompanyPerson",
                DisplayText = "Employee",
                AttributePrefix = "EMPL",
                ViewName = "COMPANY_PERSON",
                Keys = new string[] { "COMPANY_ID", "EMP_NO" }
            });
            
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "SalesContract",
                DisplayText = "Sales contract",
                AttributePrefix = "SCON",
                ViewName = "SALES_CONTRACT",
                Keys = new string[] { "CONTRACT_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CustomerInfo",
                DisplayText = "Customer Info",
                AttributePrefix = "CUST",
                ViewName = "CUSTOMER_INFO",
                Keys = new string[] { "CUSTOMER_ID" }
            });
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "Company",
                DisplayText = "Company",
                AttributePrefix = "COMP",
                ViewName = "COMPANY",
                Keys = new string[] { "COMPANY" }
            });
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "DocPackageId",
                DisplayText = "Package Id",
                AttributePrefix = "DPKG",
                ViewName = "DOC_PACKAGE_ID",
                Keys = new string[] { "PACKAGE_NO" }
            });
          
            // With an empty Lu_Name and ViewName, this entry can be found only through its prefix
            // "EMP". The name and view lookups skip empty values.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "",
                DisplayText = "Personal employee information",
                AttributePrefix = "EMP",
                ViewName = "",
                Keys = new string[] { "" }
            });

            // Keys holds a single empty string rather than being empty, so code that reads Keys
            // sees one blank key name.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "DocumentInfo",
                DisplayText = "Document",
                AttributePrefix = "DOC",
                ViewName = "DOC_ISSUE",
                Keys = new string[] { "" }
            });
            #endregion

            #region add meta-attributes for prefinput variables
            // The entries from here on are additional prefixes used for prefinput variables. They
            // are looked up the same way as the entries above.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "SubProject",
                DisplayText = "Sub project",
                AttributePrefix = "SPR",
                ViewName = "SUB_PROJECT",
                Keys = new string[] { "PROJECT_ID", "SUB_PROJECT_ID" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CustomerOrderLine",
                DisplayText = "Customer Order Line",
                AttributePrefix = "COL",
                ViewName = "CUSTOMER_ORDER_LINE",
                Keys = new string[] { "ORDER_NO", "LINE_NO", "REL_NO", "LINE_ITEM_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "Project",
                DisplayText = "Project",
                AttributePrefix = "PRO",
                ViewName = "PROJECT",
                Keys = new string[] { "PROJECT_ID" }
            });

            // With an empty ViewName, this entry is never returned by view lookups, only by prefix
            // or by name.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CCcMassComObjectHead",
                DisplayText = "Mass Communication Head",
                AttributePrefix = "MSC",
                ViewName = "",
                Keys = new string[] { "MASS_COM_ID" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "SupplierInfo",
                DisplayText = "Supplier info",
                AttributePrefix = "SUP",
                ViewName = "SUPPLIER_INFO",
                Keys = new string[] { "SUPPLIER_ID" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "ReturnMaterial",
                DisplayText = "Return material",
                AttributePrefix = "RMA",
                ViewName = "RETURN_MATERIAL",
                Keys = new string[] { "RMA_NO" }
            });

            // Four-part key; the values must be supplied in this order: company, ledger, year,
            // version.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "BudgetVersion",
                DisplayText = "BudgetVersion",
                AttributePrefix = "BUD",
                ViewName = "BUDGET_VERSION",
                Keys = new string[] { "COMPANY", "LEDGER_ID", "BUDGET_YEAR", "BUDGET_VERSION" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "PartCatalog",
                DisplayText = "Part Catalog",
                AttributePrefix = "PCA",
                ViewName = "PART_CATALOG",
                Keys = new string[] { "PART_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "EquipmentObject",
                DisplayText = "EquipmentObject",
                AttributePrefix = "MCH",
                ViewName = "EQUIPMENT_OBJECT",
                Keys = new string[] { "CONTRACT", "MCH_CODE" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "Activity",
                DisplayText = "Activity",
                AttributePrefix = "ACT",
                ViewName = "ACTIVITY",
                Keys = new string[] { "ACTIVITY_SEQ" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "ConCustomerTender",
                DisplayText = "Con Customer Tender",
                AttributePrefix = "CON",
                ViewName = "CON_CUSTOMER_TENDER",
                Keys = new string[] { "CONTRACT_NO", "CUSTOMER_LINE_NO", "SEQUENCE_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "EngPartRevision",
                DisplayText = "Engineering Part Revision",
                AttributePrefix = "EPR",
                ViewName = "ENG_PART_REVISION",
                Keys = new string[] { "PART_NO", "PART_REV" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "WorkOrder",
                DisplayText = "Work order",
                AttributePrefix = "WO",
                ViewName = "WORK_ORDER",
                Keys = new string[] { "WO_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "ActiveSeparate",
                DisplayText = "Active Separate",
                AttributePrefix = "AS",
                ViewName = "ACTIVE_SEPARATE",
                Keys = new string[] { "WO_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CustomerOrder",
                DisplayText = "Customer order",
                AttributePrefix = "CO",
                ViewName = "CUSTOMER_ORDER",
                Keys = new string[] { "ORDER_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "ShopOrd",
                DisplayText = "Shop order",
                AttributePrefix = "SO",
                ViewName = "SHOP_ORD",
                Keys = new string[] { "ORDER_NO", "RELEASE_NO", "SEQUENCE_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "PurchaseOrder",
                DisplayText = "Purchase Order",
                AttributePrefix = "PO",
                ViewName = "PURCHASE_ORDER",
                Keys = new string[] { "ORDER_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "OrderQuotation",
                DisplayText = "Sales Quotation",
                AttributePrefix = "OQ",
                ViewName = "ORDER_QUOTATION",
                Keys = new string[] { "QUOTATION_NO" }
            });

            // Like the mass communication entry, it has no view name, so it is reachable only by
            // prefix or by name.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "SupportVariance",
                DisplayText = "Support Variance",
                AttributePrefix = "SV",
                ViewName = "",
                Keys = new string[] { "ISSUE_ID" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "MaterialRequisition",
                DisplayText = "Material Requisition",
                AttributePrefix = "MR",
                ViewName = "MATERIAL_REQUISITION",
                Keys = new string[] { "ORDER_CLASS", "ORDER_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "ActiveRound",
                DisplayText = "Active round",
                AttributePrefix = "AR",
                ViewName = "ACTIVE_ROUND",
                Keys = new string[] { "WO_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CcCase",
                DisplayText = "Cc Case",
                AttributePrefix = "CC",
                ViewName = "CC_CASE",
                Keys = new string[] { "CASE_ID" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "Analysis",
                DisplayText = "Analysis",
                AttributePrefix = "QA",
                ViewName = "ANALYSIS",
                Keys = new string[] { "ANALYSIS_NO" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "PmAction",
                DisplayText = "PmAction",
                AttributePrefix = "PM",
                ViewName = "PM_ACTION",
                Keys = new string[] { "PM_NO", "PM_REVISION" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "MaintTask",
                DisplayText = "Maintenance Order Task",
                AttributePrefix = "MO",
                ViewName = "MAINT_TASK",
                Keys = new string[] { "TASK_NO" }
            });

            // It has both an empty view and a single blank key name, so it gives no key column to
            // look up.
            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "CIncidentCase",
                DisplayText = "Incident Case",
                AttributePrefix = "IC",
                ViewName = "",
                Keys = new string[] { "" }
            });

            logicalUnits.Add(new ConnectedObject()
            {
                Lu_Name = "WorkOrderQuotation",
                DisplayText = "Work Order Quotation",
                AttributePrefix = "QU",
                ViewName = "WORK_ORDER_QUOTATION",
                Keys = new string[] { "QUOTATION_NO" }
            });
            #endregion
            // The returned list becomes the shared _logicalUnits, and later lookups append to it.
            return logicalUnits;
        }
    }
}
