/*
 * Lets COM callers test one presentation object name with Exists, or read the whole set through
 * the get-only PresentationObjects array.
 */
using Welralin.Fnd.Base;
using System.Runtime.InteropServices;

namespace ZenviVio.DocMan
{
    public interface ISecurityPresentationObjects : IComInterface
    {
        [DispId(0)]
        bool Exists(string presentationObject);
        [DispId(1)]
        string[] PresentationObjects
        {
            get;
        }
    }
}
