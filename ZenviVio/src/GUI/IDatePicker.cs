/*
 * A date picker exposed to COM as a dual interface, so it can be called through a vtable or
 * through IDispatch, and the Guid fixes its interface identity. Show takes left and top
 * coordinates, and DateSelected carries the chosen date as a string.
 */
using Welralin.Fnd.Base.Globals;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using ZenviVio.Utilities;
using JaltaRix.General;


namespace ZenviVio.GUI
{
    [Guid("58C81448-BD35-4536-81AE-39FA6A3751B4")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    [ComVisible(true)]
    public interface IDatePicker
    {
        void Show(int left, int top);

        string DateSelected { get; set; }
    }
}
