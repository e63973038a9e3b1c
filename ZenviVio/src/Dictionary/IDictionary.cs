/*
 * Exposes to COM an initialiser for application data and a lookup that returns an ApplicProperties
 * object, both keyed by a property name.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.Dictionary
{
    public interface IDictionary : IComInterface
    {
        [DispId(0)]
        void InitApplicationData(string propertyName);
        [DispId(1)]
        ApplicProperties GetApplicProperty(string propertyName);
    }
}
