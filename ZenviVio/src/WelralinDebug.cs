/*
 * Forwards WriteLine and Show calls from COM clients to the library's single debug instance, and
 * does nothing when that instance is absent. WriteLine passes the message and status through, with
 * Info as the default status, and Show asks the instance to initialise with true.
 */
using System;
using System.Runtime.InteropServices;
using Welralin.Fnd.Base;
using JaltaRix;

namespace ZenviVio
{
    /// <summary>
    /// COM-visible wrapper that lets scripts write to the shared debug output. Every failure is
    /// rethrown as a WelralinException that carries only the message.
    /// </summary>
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [Guid("8C27E922-3DCA-420B-8E83-F5A383263280")]
    [ComSourceInterfaces(typeof(IWelralinDebug))]
    public class WelralinDebug : IWelralinDebug
    {
        /// <summary>
        /// Gives .NET callers the library singleton directly; ComVisible(false) keeps it off the
        /// COM interface.
        /// </summary>
        [ComVisible(false)]
        public static global::Welralin.Fnd.Base.WelralinDebug Instance => global::Welralin.Fnd.Base.WelralinDebug.Instance;

        public void WriteLine(string message, WelralinDebugStatus status = WelralinDebugStatus.Info)
        {
            try
            {
                if (global::Welralin.Fnd.Base.WelralinDebug.Instance != null)
                    global::Welralin.Fnd.Base.WelralinDebug.Instance.WriteLine(message, status);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        public void Show()
        {
            try
            {
                if (global::Welralin.Fnd.Base.WelralinDebug.Instance != null)
                    global::Welralin.Fnd.Base.WelralinDebug.Instance.Init(true);
            }
            catch (Exception ex)
            {
                throw new WelralinException(ex.Message);
            }
        }

        [ComVisible(false)]
        public override bool Equals(object obj)
        {
            return base.Equals(obj);
        }

        [ComVisible(false)]
        public override int GetHashCode()
        {
            // The base is object, so ToString returns the type name and all instances share one
            // hash code.
            return ToString().GetHashCode();
        }

        [ComVisible(false)]
        public override string ToString()
        {
            return base.ToString();
        }
    }
}
