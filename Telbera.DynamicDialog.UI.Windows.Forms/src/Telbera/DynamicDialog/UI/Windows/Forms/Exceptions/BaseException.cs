using System;

namespace Telbera.DynamicDialog.UI.Windows.Forms.Exceptions
{
    /// <summary>
    /// Common base type so callers can catch all exceptions of this library with one catch clause.
    /// </summary>
    public class BaseException : Exception
    {
    }
}
