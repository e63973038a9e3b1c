/*
 * Exposes to COM a Result holder and a get and set pair for string properties keyed by name, with
 * the same signatures as the pair in IExcel.
 */
using Welralin.Fnd.Base;
using Microsoft.Office.Interop.Excel;
using Microsoft.Office.Interop.Word;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace ZenviVio.WordTools
{
    public interface IWord : IComInterface
    {
        [DispId(0)]
        ResultHolder Result { get; }

        [DispId(1)]
        void SetProperty(string propertyName, string value);

        [DispId(2)]
        string GetProperty(string propertyName);   
    }
}
