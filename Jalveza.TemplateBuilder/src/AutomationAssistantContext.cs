/*
 * Keeps the state of the automation task pane for one document so the pane can be rebuilt. The
 * state covers the search and filter settings, the selected tab, the report tree items of both the
 * Windows Forms tree and the WPF tree, and the lists of quick reports, variables and document
 * blocks. The two save methods copy a tree's top-level items into a list that is reused from call
 * to call.
 */
using Jalveza.TemplateBuilder.GUI.AutomationAssistant.Model;
using System.Windows.Forms;

namespace Jalveza.TemplateBuilder.GUI
{
    using System.Collections.Generic;
    using System.Windows.Controls;
    using JaltaRix;
    using Microsoft.Office.Interop.Excel;
    using Microsoft.Office.Interop.Word;
    using Application = Microsoft.Office.Interop.Excel.Application;
    using Label = System.Windows.Forms.Label;

    /// <summary>
    /// Global TaskPane-Context
    /// </summary>
    public class AutomationAssistantContext : ITaskPaneContext
    {
        public string DocumentId { get; set; }

        public bool Visible;

        public string TxtSearchText = string.Empty;
        public bool ChkFilterChecked;
        public bool ChkShowValuesChecked = true;
        public string LblResultText = string.Empty;

        public int SelectedTab;
     
        public List<TreeNode> ReportsNodes;

        public List<Microsoft.Office.Interop.Word.ContentControl> ImageControls;
        public List<GridQueryTreeItem> ReportsNodesWpf { get; set; }


        public List<QuickReport> QuickReportsList = new List<QuickReport>();

        public List<XmlVariable> XmlVars = new List<XmlVariable>();
        public List<DocumentBlock> DocumentBlocks = new List<DocumentBlock>();

        /// <summary>
        /// Stores references to the top-level nodes, not copies of them. An empty collection
        /// returns before the list is touched, so the nodes saved earlier stay as they were.
        /// </summary>
        public void SaveTreeNodes(TreeNodeCollection collection)
        {
            if (collection.Count == 0)
            {
                return;
            }

            if (ReportsNodes == null)
            {
                ReportsNodes = new List<TreeNode>();
            }
            else
            {
                ReportsNodes.Clear();
            }

            foreach (TreeNode node in collection)
            {
                ReportsNodes.Add(node);
            }
        }

        /// <summary>
        /// Works like SaveTreeNodes for the WPF tree items. Empty input keeps the last saved list;
        /// otherwise the list is cleared and refilled in the collection's order.
        /// </summary>
        public void SaveTreeNodesWfp(System.Collections.ObjectModel.ObservableCollection<GridQueryTreeItem> collection)
        {
            if (collection.Count == 0)
            {
                return;
            }

            if (ReportsNodesWpf == null)
            {
                ReportsNodesWpf = new List<GridQueryTreeItem>();
            }
            else
            {
                ReportsNodesWpf.Clear();
            }

            foreach (var node in collection)
            {
                ReportsNodesWpf.Add(node);
            }
        }
    }
}
