/*
 * Pairs an application type with an integer number.
 */
using Welralin.Fnd.Base;

namespace WelveVia.Library.FindDocumentService.Helpers
{
    internal class ApplicationNumber
    {
        public ADDOMSOType Application { get; set; }
        public int Number { get; set; }
    }
}
