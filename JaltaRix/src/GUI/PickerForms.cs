using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace JaltaRix.GUI
{
    /// <summary>A drop-down calendar: DateSelected is the day clicked, DateTime.MinValue when closed without one.</summary>
    public class FrmPickDate : Form
    {
        private readonly MonthCalendar _calendar = new MonthCalendar { MaxSelectionCount = 1 };

        public DateTime DateSelected { get; set; } = DateTime.MinValue;

        public FrmPickDate()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            ClientSize = _calendar.Size;
            _calendar.DateSelected += (s, e) => { DateSelected = e.Start.Date; DialogResult = DialogResult.OK; };
            Deactivate += (s, e) => Close();
            Controls.Add(_calendar);
        }
    }

    /// <summary>A drop-down tree of document classes with their formats below them; ClassFormat is the node picked.</summary>
    public class FrmPickClassFormat : Form
    {
        private readonly TreeView _tree = new TreeView { Dock = DockStyle.Fill, HideSelection = false };

        public DocClassFormat ClassFormat { get; private set; }

        public FrmPickClassFormat(List<DocClass> classes, List<DocFormat> formats, DocClassFormat selected)
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            Height = 250;
            foreach (var docClass in classes ?? new List<DocClass>())
            {
                var classNode = new TreeNode(docClass.ToString()) { Tag = new DocClassFormat(docClass, null) };
                foreach (var format in (formats ?? new List<DocFormat>()).Where(f => f.DocClass == docClass.Value))
                    classNode.Nodes.Add(new TreeNode(format.ToString()) { Tag = new DocClassFormat(docClass, format) });
                _tree.Nodes.Add(classNode);
                if (selected?.DocClass?.Value == docClass.Value)
                    _tree.SelectedNode = classNode.Nodes.Cast<TreeNode>().FirstOrDefault(n => ((DocClassFormat)n.Tag).DocFormat?.Value == selected.DocFormat?.Value) ?? classNode;
            }
            _tree.NodeMouseDoubleClick += (s, e) => Pick(e.Node);
            _tree.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) Pick(_tree.SelectedNode); else if (e.KeyCode == Keys.Escape) Close(); };
            Deactivate += (s, e) => Close();
            Controls.Add(_tree);
        }

        private void Pick(TreeNode node)
        {
            if (node == null) return;
            ClassFormat = (DocClassFormat)node.Tag;
            DialogResult = DialogResult.OK;
        }
    }
}
