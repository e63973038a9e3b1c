/*
 * A combo box cell that lists document classes and their formats as one flat list, and opens a
 * picker dialog below itself when clicked. SetData fills the shared list that SetSelected and the
 * click handler search, so it has to run first; before that, no lookup can match.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using JaltaRix;
using JaltaRix.ApplicationAPI;
using JaltaRix.GUI;

namespace Dorvalin.DocMan.GUI
{
    public class DataGridViewComboTreeCell : DataGridViewComboBoxCell
    {
        private List<DocClass> _classes = new List<DocClass>();

        private List<DocFormat> _formats = new List<DocFormat>();

        /// <summary>
        /// Readonly so that the DataSource set in SetData stays the same list instance whenever
        /// SetData refills it.
        /// </summary>
        private readonly List<DocClassFormat> _source = new List<DocClassFormat>();

        /// <summary>
        ///     Sets the data.
        /// </summary>
        /// <param name="listClasses">The list classes.</param>
        /// <param name="listFormats">The list formats.</param>
        public void SetData(List<DocClass> listClasses, List<DocFormat> listFormats)
        {
            _classes = listClasses;
            _formats = listFormats;
            _source.Clear();

            foreach (DocClass item in listClasses)
            {
                // Each class is added first with a null format, then its formats: class A with
                // formats f1 and f2 gives (A, null), (A, f1), (A, f2). A format whose DocClass
                // matches no class value is not listed.
                _source.Add(new DocClassFormat(item, null));
                DocClass @class = item;
                _source.AddRange(from f in listFormats.Where(f => f.DocClass == @class.Value)
                                 select new DocClassFormat(@class, f));
            }

            DataSource         = _source;
            ValueMember        = DocClassFormat.TitleValue;
            DisplayMember      = DocClassFormat.TitleDescription;
        }

        /// <summary>
        ///     Sets the selected.
        /// </summary>
        /// <param name="item">The item.</param>
        public void SetSelected(DocClassFormat item)
        {
            // The match relies on DocClassFormat.Equals; if nothing matches, Value is left as it
            // was.
            DocClassFormat selected = _source.FirstOrDefault(s => s.Equals(item));
            if (selected != null)
            {
                Value = selected;
            }
        }

        /// <summary>
        ///     Raises the <see cref="E:Click"/> event.
        /// </summary>
        /// <param name="e">A <see cref="T:System.Windows.Forms.DataGridViewCellEventArgs"/> that contains the event data.</param>
        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            base.OnClick(e);
            // The cell's rectangle places the dialog directly below the cell, at the cell's width.
            Rectangle rect = DataGridView.GetCellDisplayRectangle(ColumnIndex, RowIndex, true);

            using (var frm = new FrmPickClassFormat(_classes, _formats, Value as DocClassFormat)
                             {
                                 Width    = Size.Width,
                                 Location = DataGridView.PointToScreen(new Point(rect.X, rect.Y + Size.Height))
                             })
            {
                
                try
                {
                    using (var win32 = new Win32Window(Globals.Instance.ApplicationApi.GetWindowHandle()))
                    {
                        if (frm.ShowDialog(win32) == DialogResult.OK)
                        {
                            // If the picked class and format pair is not in the list, Value
                            // becomes null, while Tag still receives the pair.
                            Value = _source.FirstOrDefault(s => s.DocClass == frm.ClassFormat.DocClass
                                                         && s.DocFormat == frm.ClassFormat.DocFormat);

                            Tag = frm.ClassFormat;
                        }
                    }
                }
                catch( Exception ex)
                {
                    // Errors from showing the dialog are only written to debug output and are not
                    // rethrown.
                    Debug.WriteLine(ex.Message);
                }
            }
        }
    }
}
