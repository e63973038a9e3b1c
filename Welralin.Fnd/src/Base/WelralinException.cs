/*
 * Defines the framework exception, which writes its message to the WelralinDebug trace with
 * Exception status when it is constructed, not when it is thrown; only the parameterless
 * constructor skips the trace.
 */
using System;

namespace Welralin.Fnd.Base
{
    /// <summary>The framework's exception; its message is also traced as an error.</summary>
    [Serializable]
    public class WelralinException : Exception
    {
        public WelralinException() { }

        public WelralinException(string message) : base(message)
        {
            WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
        }

        public WelralinException(string message, Exception innerException) : base(message, innerException)
        {
            WelralinDebug.Instance.WriteLine(message, WELRALINTraceStatus.Exception);
        }
    }
}
