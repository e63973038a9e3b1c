/*
 * A tree view that draws its first two levels normally and paints deeper nodes itself as text
 * only. Among the deeper nodes, those with a Tag are underlined and blue and the others are black,
 * while the selected node is white on dark blue. OnDrawNode is raised only when DrawMode is set to
 * an owner-draw mode.
 */
namespace Jalveza.TemplateBuilder.GUI
{
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public class TreeViewBlocks : TreeView
    {
        #region components

        private IContainer components;

        #endregion                

        public TreeViewBlocks()
        {
            InitializeComponent();
        }

        public TreeViewBlocks(IContainer container)
        {
            // Registers with the container so the control is disposed along with it.
            container.Add(this);

            InitializeComponent();
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            if (e.Node.Level < 2)
            {
                e.DrawDefault = true;
                base.OnDrawNode(e);
                return;
            }
            var imgWidth = ImageList != null ? ImageList.ImageSize.Width : 0;
            // Shifts the rectangle left by the image width, so the text starts where the node
            // image would sit and no image is drawn. With a 16-pixel image list, a node whose
            // bounds start at x=40 is drawn from x=24.
            var r = new Rectangle(e.Node.Bounds.Left - imgWidth, e.Node.Bounds.Top, e.Node.Bounds.Width, e.Node.Bounds.Height);
            // A font is created for each node and disposed after drawing. It uses the node's own
            // font when one is set, otherwise the control's font.
            using (var fnt = new Font(e.Node.NodeFont ?? this.Font, e.Node.Tag != null ? FontStyle.Underline : FontStyle.Regular))
            {
                if (e.Node.IsSelected)
                {
                    using (Brush bg = new SolidBrush(Color.DarkBlue))
                    {
                        e.Graphics.FillRectangle(bg, r);
                    }
                }
                using (Brush fg = new SolidBrush(e.Node.IsSelected
                    ? Color.White
                    : (e.Node.Tag == null
                        ? Color.Black
                        : Color.Blue)))
                {
                    e.Graphics.DrawString(e.Node.Text, fnt, fg, r.Left, r.Top);
                }
            }
        }

        #region components

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion components

    }
}
